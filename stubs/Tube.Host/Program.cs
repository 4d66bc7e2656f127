// The start example: the app on the stand-in host, against the TfL stand-in server unless the
// address of a TfL server is given.
//   dotnet run --project stubs/Tube.Host [-- http://127.0.0.1:5000]
using System;
using Tube;
using Tube.AppConfig;
using Tube.Host;

var server = args.Length == 0 ? TflApi.TflServer.Start() : null;
var tfl = server?.BaseUrl ?? args[0].TrimEnd('/');
TflConfig.UnifiedApi = tfl;
TflConfig.WeekendFeed = tfl + "/tfl/syndication/feeds/TubeThisWeekend_v2.xml";

StandInPlatform.Start();
StandInPlatform.LoadApplication(new App());
StandInPlatform.Pump(() => StandInPlatform.ShownPage.BindingContext is BaseViewModel page && !page.IsBusy);
Console.Write(PageText.Render(StandInPlatform.ShownPage));

server?.Dispose();
