/*
 * An image that pulses its opacity while it has a Source and is visible. Any change to either
 * property restarts or stops the pulse.
 */
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class InProgressImage : Image
    {
        private const string AnimationName = "InProgressAnimation";

        public InProgressImage() { }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "Source" || propertyName == "IsVisible")
            {
                if (Source != null && IsVisible)
                {
                    // Runs every 16 ms and sweeps 0 to 2 over 1500 ms, repeating forever.
                    // UpdateOpacity folds that into 0→1→0, so a value of 1.5 gives opacity 0.5.
                    this.Animate(AnimationName, new Animation(UpdateOpacity, 0d, 2d), 16u, 1500u, repeat: () => true);
                    return;
                }

                this.AbortAnimation(AnimationName);
            }
        }

        private void UpdateOpacity(double value)
        {
            Opacity = value <= 1d ? value : 2d - value;
        }
    }
}
