/*
 * Wraps its content in pinch-to-zoom, and a triple tap resets it. Scale never drops below 1.
 * Translation is clamped so the zoomed content keeps covering the container. xOffset and yOffset
 * carry the translation from one pinch to the next.
 */
using System;
using VelnoRio.Mobile.SupplierApp.Extensions;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class PinchToZoomContainer : ContentView
    {
        private double xOffset;
        private double yOffset;
        private double currentScale = 1d;
        private double startScale = 1d;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);

            var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 3 };
            tapGesture.Tapped += (s, e) =>
            {
                Content.Scale = 1d;
                Content.AnchorX = 0.5;
                Content.AnchorY = 0.5;
                Content.TranslationX = 0;
                Content.TranslationY = 0;
                // The stored offsets are cleared too, otherwise the next pinch would start from
                // the old pan.
                currentScale = 1d;
                xOffset = 0;
                yOffset = 0;
            };
            GestureRecognizers.Add(tapGesture);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                // With the anchor at the top-left corner, Scale and Translation combine in the
                // simple way the running math expects.
                startScale = Content.Scale;
                Content.AnchorX = 0d;
                Content.AnchorY = 0d;
            }

            if (e.Status == GestureStatus.Running)
            {
                // Each update adds its scale change, weighted by the scale at pinch start. For
                // example, startScale 2 and e.Scale 1.1 add 0.2.
                currentScale += (e.Scale - 1d) * startScale;
                currentScale = Math.Max(1d, currentScale);

                // ScaleOrigin is a fraction of the container. These lines turn it into a fraction
                // of the content at its current offset and scale.
                var renderedX = (Content.X + xOffset) / Width;
                var deltaX = Width / (Content.Width * startScale);
                var originX = (e.ScaleOrigin.X - renderedX) * deltaX;

                var renderedY = (Content.Y + yOffset) / Height;
                var deltaY = Height / (Content.Height * startScale);
                var originY = (e.ScaleOrigin.Y - renderedY) * deltaY;

                // The translation shifts by the growth at the pinch origin, so the point under the
                // fingers stays roughly in place.
                var targetX = xOffset - originX * Content.Width * (currentScale - startScale);
                var targetY = yOffset - originY * Content.Height * (currentScale - startScale);

                // Allowed range is from -(width × (scale − 1)) to 0. For example, width 300 at
                // scale 2 allows -300 to 0.
                Content.TranslationX = DoubleExtensions.Clamp(targetX, -Content.Width * (currentScale - 1d), 0d);
                Content.TranslationY = DoubleExtensions.Clamp(targetY, -Content.Height * (currentScale - 1d), 0d);
                Content.Scale = currentScale;
            }

            if (e.Status == GestureStatus.Completed)
            {
                // The offsets are saved only when the gesture completes, and the next pinch builds
                // on them.
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
            }
        }
    }
}
