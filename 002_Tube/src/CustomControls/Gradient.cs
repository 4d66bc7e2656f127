/*
 * A content view that paints a two-colour linear gradient with SkiaSharp. The colour and direction
 * properties are backed by plain fields and raise change notifications. The constructor sets both
 * colours to transparent and installs a canvas view as the content. The canvas view's paint
 * handler reads the current property values each time it draws.
 */
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace Tube.CustomControls
{
    public class Gradient : ContentView
    {
        Color _startColor;
        Color _endColor;
        bool horizontal;

        public Color StartColor
        {
            get => _startColor;
            set
            {
                if (_startColor == value)
                {
                    return;
                }

                _startColor = value;
                OnPropertyChanged(nameof(StartColor));
            }
        }

        public Color EndColor
        {
            get => _endColor;
            set
            {
                if (_endColor == value)
                {
                    return;
                }

                _endColor = value;
                OnPropertyChanged(nameof(EndColor));
            }
        }

        public bool Horizontal
        {
            get => horizontal;
            set
            {
                if (horizontal == value)
                {
                    return;
                }

                horizontal = value;
                OnPropertyChanged(nameof(Horizontal));
            }
        }

        public Gradient()
        {
            StartColor = Color.Transparent;
            EndColor = Color.Transparent;

            var canvasView = new SKCanvasView();
            canvasView.PaintSurface += OnCanvasViewPaintSurface;

            Content = canvasView;
        }

        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            // Width and height here are the surface size in pixels.
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;

            // The previous frame is wiped to transparent before the rectangle is filled.
            canvas.Clear();

            SKColor[] colors = { StartColor.ToSKColor(), EndColor.ToSKColor() };
            SKPoint start = new SKPoint(0, 0);
            // A horizontal gradient runs along y = 0 from the left edge to the right; otherwise it
            // runs down x = 0. On a 200×100 surface it ends at (200, 0) or (0, 100).
            SKPoint end = Horizontal ? new SKPoint(info.Width, 0) : new SKPoint(0, info.Height);
            // The null positions array spaces the two colours evenly from 0 to 1, and Clamp holds
            // the end colours past the line. The using blocks dispose the shader and paint after
            // drawing.
            using (SKShader shader = SKShader.CreateLinearGradient(start, end, colors, null, SKShaderTileMode.Clamp))
            using (var paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Shader = shader
            })
            {
                // The rectangle covers the whole surface, so every pixel takes the gradient.
                canvas.DrawRect(new SKRect(0, 0, info.Width, info.Height), paint);
            }
        }
    }
}
