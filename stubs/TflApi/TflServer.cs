// Stand-in for the TfL Open Data (unified API) server: a loopback Kestrel server answering from tfl-data.json.
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace TflApi;

public sealed class TflServer : IDisposable
{
    private const string WeekendFeedPath = "/tfl/syndication/feeds/TubeThisWeekend_v2.xml";
    private readonly WebApplication app;
    private bool disposed;

    private TflServer(WebApplication app, int port)
    {
        this.app = app;
        Port = port;
    }

    public string BaseUrl => $"http://127.0.0.1:{Port}";
    public int Port { get; }
    public string WeekendFeedUrl => BaseUrl + WeekendFeedPath;

    /// <summary>Binds http://127.0.0.1:{port} (0 = a free port) and returns once listening.</summary>
    public static TflServer Start(int port = 0)
    {
        var data = TflData.Load();
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseKestrel(options => options.Listen(IPAddress.Loopback, port));
        var app = builder.Build();
        MapRoutes(app, data);
        Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
        var address = app.Services.GetRequiredService<IServer>().Features
            .Get<IServerAddressesFeature>()!.Addresses.First();
        return new TflServer(app, new Uri(address).Port);
    }

    public void Dispose()
    {
        if (disposed) return;
        disposed = true;
        Task.Run(async () =>
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }).GetAwaiter().GetResult();
    }

    private static void MapRoutes(WebApplication app, TflData data)
    {
        // Query parameters such as app_id, app_key, mode and maxWalkingMinutes are accepted and ignored.
        app.MapGet("/Line/Mode/{modes}/Status", (string modes) =>
        {
            var wanted = modes.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            // Each line gets exactly one status here, whereas TfL can list several for a line.
            return Results.Json(data.Lines
                .Where(l => wanted.Contains(l.ModeName, StringComparer.OrdinalIgnoreCase))
                .Select(l => new
                {
                    id = l.Id,
                    name = l.Name,
                    modeName = l.ModeName,
                    lineStatuses = new[] { new { statusSeverityDescription = l.Status, reason = l.Reason } },
                }));
        });

        app.MapGet("/StopPoint/{naptan}/Arrivals", (string naptan) =>
            data.ByNaptan.TryGetValue(naptan, out var station)
                ? Results.Json(data.Arrivals(station, DateTimeOffset.UtcNow.ToUnixTimeSeconds()))
                : NotFound($"The following stop point is not recognised: {naptan}"));

        app.MapGet("/Line/{lineId}/Arrivals/{naptan}", (string lineId, string naptan) =>
        {
            if (!data.ByNaptan.TryGetValue(naptan, out var station))
                return NotFound($"The following stop point is not recognised: {naptan}");
            if (!data.Lines.Any(l => l.Id.Equals(lineId, StringComparison.OrdinalIgnoreCase)))
                return NotFound($"The following line id is not recognised: {lineId}");
            return Results.Json(data.Arrivals(station, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), lineId));
        });

        app.MapGet("/Journey/JourneyResults/{fromIcs}/to/{toIcs}", (string fromIcs, string toIcs, string? journeyPreference) =>
        {
            if (!data.ByIcs.TryGetValue(fromIcs, out var from) || !data.ByIcs.TryGetValue(toIcs, out var to) || from == to)
                return NotFound($"No journey could be planned from {fromIcs} to {toIcs}");
            // TfL also accepts LeastWalking; here any value other than LeastInterchange, including
            // none, plans for least time.
            var leastTime = !"LeastInterchange".Equals(journeyPreference, StringComparison.OrdinalIgnoreCase);
            return Results.Json(data.Journeys(from, to, leastTime, DateTime.UtcNow));
        });

        app.MapGet(WeekendFeedPath, () =>
        {
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><TubeThisWeekend><Lines>");
            foreach (var line in data.Lines)
            {
                var name = line.Id == "hammersmith-city" ? "H'smith & City" : line.Name;
                xml.Append($"<Line><Name>{Escape(name)}</Name><Colour>{line.Colour}</Colour><BgColour>{line.BgColour}</BgColour>");
                xml.Append($"<Status><Text><![CDATA[{line.WeekendStatus}]]></Text>");
                if (line.WeekendMessage != null) xml.Append($"<Message><Text><![CDATA[{line.WeekendMessage}]]></Text></Message>");
                xml.Append("</Status></Line>");
            }
            xml.Append("</Lines></TubeThisWeekend>");
            return Results.Text(xml.ToString(), "text/xml", Encoding.UTF8);
        });
    }

    private static IResult NotFound(string message) => Results.Json(new { message }, statusCode: 404);

    private static string Escape(string text) => text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
}
