// Stand-in for SkiaSharp.Views.Forms: a canvas view that paints into an in-memory (raster)
// SkiaSharp surface of its own size whenever it is given a size, plus the colour conversion.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        /// <summary>
        /// Raised with a fresh surface of the view's size in pixels. The surface is disposed when
        /// the handlers return, so a handler that needs the pixels later takes a Snapshot().
        /// </summary>
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            var info = new SKImageInfo(ToPixels(width), ToPixels(height));
            using (SKSurface surface = SKSurface.Create(info))
            {
                // Create gives null when the surface cannot be allocated (e.g. far too large).
                if (surface != null)
                {
                    OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                }
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        /// <summary>
        /// Rounds a size to whole pixels, at least one.
        /// </summary>
        private static int ToPixels(double size)
        {
            if (double.IsNaN(size) || size < 1)
            {
                return 1;
            }

            return size >= int.MaxValue ? int.MaxValue : (int)Math.Round(size);
        }
    }

    public static class SKColorExtensions
    {
        /// <summary>
        /// Converts each 0..1 component to a 0..255 byte. Color.Default (all components -1) comes
        /// out transparent black.
        /// </summary>
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor(ToByte(color.R), ToByte(color.G), ToByte(color.B), ToByte(color.A));
        }

        private static byte ToByte(double component)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Round(component * 255)));
        }
    }
}
