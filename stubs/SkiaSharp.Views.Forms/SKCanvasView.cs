// Stand-in for SkiaSharp.Views.Forms: SKCanvasView paints through SkiaSharp on InvalidateSurface
// (a raster surface of the view's size, else 400x600), keeps the last picture for the host to save,
// and raises Touch when the host taps a point.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) { Surface = surface; Info = info; }
        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(SKPoint location) { Location = location; }
        public SKPoint Location { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;
        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents { get; set; }
        public SKImage LastImage { get; private set; }
        public SKSize CanvasSize => new SKSize(Size(Width, WidthRequest, 400), Size(Height, HeightRequest, 600));

        static int Size(double actual, double request, int fallback) => actual > 0 ? (int)actual : request > 0 ? (int)request : fallback;

        public void InvalidateSurface()
        {
            var info = new SKImageInfo((int)CanvasSize.Width, (int)CanvasSize.Height);
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                LastImage?.Dispose();
                LastImage = surface.Snapshot();
            }
        }

        public void SendTap(SKPoint location)
        {
            if (EnableTouchEvents) Touch?.Invoke(this, new SKTouchEventArgs(location));
        }
    }
}
