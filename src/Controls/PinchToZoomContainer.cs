/*
 * At the start of a pinch, records the content's scale and moves its anchor to the pinch origin.
 * Each running update then adjusts the scale, which is clamped so it never goes below 1.
 */
using System;
using Xamarin.Forms;

namespace GarroVia.Core.Controls
{
    /// <summary>
    /// Zooms its content with a pinch, about the pinch point, never below full size.
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        private double _startScale = 1;

        public PinchToZoomContainer()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (Content == null)
                return;
            if (e.Status == GestureStatus.Started)
            {
                _startScale = Content.Scale;
                Content.AnchorX = e.ScaleOrigin.X;
                Content.AnchorY = e.ScaleOrigin.Y;
            }
            else if (e.Status == GestureStatus.Running)
                Content.Scale = Math.Max(1, Content.Scale + (e.Scale - 1) * _startScale);
        }
    }
}
