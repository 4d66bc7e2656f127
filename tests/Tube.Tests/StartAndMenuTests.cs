/*
 * Checks the app's start page, its drawer menu and the drawer header gradient through AppRun. The
 * start test turns on the settings switch and calls Restart, after which My Favourites loads
 * instead of Line Status. The gradient test hooks PaintSurface before forcing a layout, so the
 * pixels come from the surface that layout paints.
 */
using System.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Tube.CustomControls;
using Tube.Views;
using Tube.Views.DepartureViews;
using Tube.Views.FavouritesViews;
using Tube.Views.RoutePlannerViews;
using Tube.Views.SettingViews;
using Tube.Views.StatusViews;
using Xamarin.Forms;
using Xunit;

namespace Tube.Tests
{
    public class StartAndMenuTests
    {
        [Fact]
        public void StartShowsLineStatusOrMyFavouritesOnceThatIsSet()
        {
            using (var run = new AppRun())
            {
                run.Loaded<LineStatusView, LineStatusViewModel>();
                Assert.Equal("Current Status", run.Shown.Title);

                run.Open("Settings");
                run.Shown.Descendants().OfType<Switch>().Single().IsToggled = true;

                run.Restart();
                run.Loaded<FavouritesView, FavouritesViewModel>();
                Assert.Equal("My Favourites", run.Shown.Title);
            }
        }

        [Fact]
        public void EachMenuItemOpensItsPage()
        {
            using (var run = new AppRun())
            {
                run.Open("Line Status");
                Assert.IsType<LineStatusView>(run.Shown);
                run.Open("Live Departure");
                Assert.IsType<StationListView>(run.Shown);
                run.Open("Route Planner");
                Assert.IsType<RoutePlannerView>(run.Shown);
                run.Open("TfL Alerts");
                // TfL Alerts is checked only by its text, while Map is checked by its view type as
                // well.
                Assert.Contains("Coming soon", run.Text);
                run.Open("Favourites");
                Assert.IsType<FavouritesView>(run.Shown);
                run.Open("Map");
                Assert.IsType<PlaceholderView>(run.Shown);
                Assert.Contains("Coming soon", run.Text);
                run.Open("Settings");
                Assert.IsType<SettingsView>(run.Shown);
            }
        }

        [Fact]
        public void DrawerHeaderGradientPaintsItsTwoColours()
        {
            using (var run = new AppRun())
            {
                // The drawer holds a single Gradient, and its content is the SkiaSharp canvas it
                // paints on.
                var gradient = run.Main.Master.Descendants().OfType<Gradient>().Single();
                var canvas = (SKCanvasView)gradient.Content;
                SKColor left = default, right = default;
                // The handler copies two pixels from a snapshot of the painted surface into the
                // locals asserted below.
                canvas.PaintSurface += (sender, e) =>
                {
                    using (var image = e.Surface.Snapshot())
                    using (var bitmap = SKBitmap.FromImage(image))
                    {
                        // On a 300 by 100 surface, x 0 and x 299 at y 50 are the left and right
                        // edges at mid-height.
                        left = bitmap.GetPixel(0, 50);
                        right = bitmap.GetPixel(299, 50);
                    }
                };

                // What the renderer does when the drawer is laid out.
                canvas.Layout(new Rectangle(0, 0, 300, 100));

                Assert.Equal(new SKColor(0x18, 0xB0, 0xFE), left);
                Assert.Equal(new SKColor(0x19, 0x76, 0xD2), right, new ColourNear());
            }
        }

        /// <summary>
        /// The last pixel sits just before the gradient's end.
        /// </summary>
        class ColourNear : System.Collections.Generic.IEqualityComparer<SKColor>
        {
            /// <summary>
            /// Two colours match when red, green and blue each differ by less than 3, while alpha
            /// is ignored; for example, 0x19,0x76,0xD2 and 0x1A,0x75,0xD0 differ by 1, 1 and 2 and
            /// count as equal.
            /// </summary>
            public bool Equals(SKColor a, SKColor b) => System.Math.Abs(a.Red - b.Red) < 3 && System.Math.Abs(a.Green - b.Green) < 3 && System.Math.Abs(a.Blue - b.Blue) < 3;

            /// <summary>
            /// A constant hash sends every pair on to Equals, since near colours would not hash
            /// alike.
            /// </summary>
            public int GetHashCode(SKColor c) => 0;
        }
    }
}
