// Stand-in for the TfL Open Data (unified API) server: its data, and the arrivals and journeys computed from it.
using System.Text.Json;

namespace TflApi;

internal sealed record Station(string Naptan, string Ics, string Name)
{
    // "Ealing Broadway Underground Station" -> "Ealing Broadway"; "Hammersmith (H&C Line) ..." -> "Hammersmith".
    public string ShortName
    {
        get
        {
            var name = Name;
            foreach (var suffix in new[] { " Underground Station", " DLR Station", " Rail Station", " Tram Stop" })
                if (name.EndsWith(suffix)) name = name[..^suffix.Length];
            var bracket = name.IndexOf(" (");
            return bracket > 0 ? name[..bracket] : name;
        }
    }
}

// Directions[0] is the platform direction towards the last station of Stations, Directions[1] towards the first.
internal sealed record Line(string Id, string Name, string ModeName, string Status, string? Reason,
    string WeekendStatus, string? WeekendMessage, string Colour, string BgColour,
    int MinutesBetweenStops, int IntervalSeconds, string[] Directions, string[] Stations)
{
    public bool IsTube => ModeName == "tube";
}

internal sealed class TflData
{
    public const int ChangeMinutes = 5;
    public List<Station> Stations { get; init; } = [];
    public List<Line> Lines { get; init; } = [];
    public Dictionary<string, Station> ByNaptan { get; private set; } = [];
    public Dictionary<string, Station> ByIcs { get; private set; } = [];

    public static TflData Load()
    {
        using var stream = typeof(TflData).Assembly.GetManifestResourceStream("TflApi.tfl-data.json")
            ?? throw new InvalidOperationException("tfl-data.json is not embedded");
        var data = JsonSerializer.Deserialize<TflData>(stream, new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
        data.ByNaptan = data.Stations.ToDictionary(s => s.Naptan, StringComparer.OrdinalIgnoreCase);
        data.ByIcs = data.Stations.ToDictionary(s => s.Ics);
        foreach (var line in data.Lines)
            if (line.Stations.Length < 2 || line.Stations.Any(n => !data.ByNaptan.ContainsKey(n)))
                throw new InvalidOperationException($"line {line.Id} has an unknown station or fewer than two");
        return data;
    }

    // Trains leave each end of a line every IntervalSeconds (with a per-line phase) and take
    // MinutesBetweenStops per stop; this lists the next 10 per direction at the station (of one line if lineId is given).
    public List<object> Arrivals(Station station, long nowSeconds, string? lineId = null)
    {
        // Unlike TfL's live predictions, arrivals here follow a fixed timetable. Train k reaches
        // the station at k·IntervalSeconds + offset, where offset is the line's phase plus
        // hops·MinutesBetweenStops·60. The variable first is the earliest k that has not yet
        // passed, so each timeToStation is 0 or more. Example: with interval 120, offset 400 and
        // now 1000, first = ceil(600/120) = 5, which gives times 0, 120, 240 and so on.
        var result = new List<object>();
        var platform = 0;
        foreach (var line in Lines)
        {
            var index = Array.IndexOf(line.Stations, station.Naptan);
            if (index < 0) continue;
            var last = line.Stations.Length - 1;
            for (var dir = 0; dir < 2; dir++)
            {
                var terminusIndex = dir == 0 ? last : 0;
                if (index == terminusIndex) continue;
                var terminus = ByNaptan[line.Stations[terminusIndex]];
                var hops = dir == 0 ? index : last - index;
                var phase = (line.Id.Sum(c => c) * 7 + dir * line.IntervalSeconds / 2) % line.IntervalSeconds;
                var offset = phase + hops * line.MinutesBetweenStops * 60L;
                var first = (long)Math.Ceiling((nowSeconds - offset) / (double)line.IntervalSeconds);
                var platformName = $"{line.Directions[dir]} - Platform {++platform}";
                if (lineId != null && !line.Id.Equals(lineId, StringComparison.OrdinalIgnoreCase)) continue;
                for (var k = first; k < first + 10; k++)
                    result.Add(new
                    {
                        id = $"{line.Id}-{station.Naptan}-{dir}-{k}",
                        naptanId = station.Naptan,
                        stationName = station.Name,
                        lineId = line.Id,
                        lineName = line.Name,
                        platformName,
                        direction = dir == 0 ? "outbound" : "inbound",
                        destinationName = terminus.Name,
                        towards = terminus.ShortName,
                        timeToStation = k * line.IntervalSeconds + offset - nowSeconds,
                        modeName = line.ModeName,
                    });
            }
        }
        return result;
    }

    private sealed record Leg(Line Line, int From, int To);

    // Search over states (line, index of station on it). LeastTime orders by (minutes, changes),
    // LeastInterchange by (changes, minutes). One search per first line gives the alternatives.
    public object Journeys(Station from, Station to, bool leastTime, DateTime now)
    {
        // TfL's planner also covers walking and other modes. This one rides only the lines in its
        // data, costing MinutesBetweenStops per stop plus ChangeMinutes per change. It returns at
        // most three journeys, cheapest first, each starting on a different line.
        var candidates = new List<(long Cost, List<Leg> Legs)>();
        foreach (var line in Lines.Where(l => l.Stations.Contains(from.Naptan)))
        {
            var found = Search(Lines.IndexOf(line), Array.IndexOf(line.Stations, from.Naptan), from, to, leastTime);
            if (found is { } f) candidates.Add(f);
        }
        var chosen = new List<List<Leg>>();
        foreach (var (_, legs) in candidates.OrderBy(c => c.Cost))
            if (chosen.Count < 3 && !chosen.Any(c => c.SequenceEqual(legs))) chosen.Add(legs);

        var start = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
        var journeys = chosen.Select(legs =>
        {
            var duration = legs.Sum(Minutes) + (legs.Count - 1) * ChangeMinutes;
            return new
            {
                startDateTime = Format(start),
                arrivalDateTime = Format(start.AddMinutes(duration)),
                duration,
                legs = legs.Select(LegJson).ToList(),
            };
        }).ToList();
        var stopMessages = chosen.SelectMany(legs => legs).Select(l => l.Line.Reason)
            .OfType<string>().Distinct().ToList();
        return new { journeys, stopMessages };
    }

    private static int Minutes(Leg leg) => Math.Abs(leg.To - leg.From) * leg.Line.MinutesBetweenStops;

    private static string Format(DateTime time) => time.ToString("yyyy-MM-dd'T'HH:mm:ss");

    private object LegJson(Leg leg)
    {
        var line = leg.Line;
        var step = leg.To > leg.From ? 1 : -1;
        var departure = ByNaptan[line.Stations[leg.From]];
        var arrival = ByNaptan[line.Stations[leg.To]];
        var terminus = ByNaptan[line.Stations[step > 0 ? line.Stations.Length - 1 : 0]];
        var label = line.IsTube ? $"{line.Name} line" : line.Name;
        var stops = new List<object>();
        for (var i = leg.From + step; i != leg.To + step; i += step)
            stops.Add(new { id = line.Stations[i], name = ByNaptan[line.Stations[i]].Name });
        return new
        {
            duration = Minutes(leg),
            instruction = new { summary = $"{label} to {arrival.ShortName}", detailed = $"{label} towards {terminus.ShortName}" },
            departurePoint = new { commonName = departure.Name, icsCode = departure.Ics },
            arrivalPoint = new { commonName = arrival.Name, icsCode = arrival.Ics },
            path = new { stopPoints = stops },
            routeOptions = new[] { new { name = line.Name } },
            mode = new { id = line.ModeName, name = line.ModeName },
        };
    }

    private (long Cost, List<Leg> Legs)? Search(int firstLine, int firstIndex, Station from, Station to, bool leastTime)
    {
        long Cost(int minutes, int changes) => leastTime ? minutes * 1000L + changes : changes * 1_000_000L + minutes;
        var best = new Dictionary<(int L, int I), (int Minutes, int Changes)>();
        var previous = new Dictionary<(int L, int I), (int L, int I)>();
        var queue = new PriorityQueue<(int L, int I), long>();
        var origin = (firstLine, firstIndex);
        best[origin] = (0, 0);
        queue.Enqueue(origin, 0);
        while (queue.TryDequeue(out var state, out var cost))
        {
            var (minutes, changes) = best[state];
            if (cost > Cost(minutes, changes)) continue; // stale queue entry
            var line = Lines[state.L];
            var naptan = line.Stations[state.I];
            if (naptan == to.Naptan) return (cost, BuildLegs(state, previous));
            var moves = new List<((int, int) Next, int Minutes, int Changes)>();
            foreach (var i in new[] { state.I - 1, state.I + 1 })
                if (i >= 0 && i < line.Stations.Length) moves.Add(((state.L, i), minutes + line.MinutesBetweenStops, changes));
            if (naptan != from.Naptan) // no change at the origin: the first line is fixed
                for (var l = 0; l < Lines.Count; l++)
                {
                    var i = Array.IndexOf(Lines[l].Stations, naptan);
                    if (l != state.L && i >= 0) moves.Add(((l, i), minutes + ChangeMinutes, changes + 1));
                }
            foreach (var (next, m, c) in moves)
                if (!best.TryGetValue(next, out var known) || Cost(m, c) < Cost(known.Minutes, known.Changes))
                {
                    best[next] = (m, c);
                    previous[next] = state;
                    queue.Enqueue(next, Cost(m, c));
                }
        }
        return null;
    }

    private List<Leg> BuildLegs((int L, int I) end, Dictionary<(int L, int I), (int L, int I)> previous)
    {
        var states = new List<(int L, int I)> { end };
        while (previous.TryGetValue(states[^1], out var p)) states.Add(p);
        states.Reverse();
        var legs = new List<Leg>();
        var legStart = states[0];
        for (var k = 1; k <= states.Count; k++)
            if (k == states.Count || states[k].L != legStart.L)
            {
                legs.Add(new Leg(Lines[legStart.L], legStart.I, states[k - 1].I));
                if (k < states.Count) legStart = states[k];
            }
        return legs;
    }
}
