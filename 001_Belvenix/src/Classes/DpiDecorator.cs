/*
 * Shrinks hosted WPF content on high-DPI screens: once loaded, the decorator reads its
 * presentation source's device transform and sets a frozen scale as its LayoutTransform, so the
 * child is laid out smaller.
 */
namespace Belvenix.Classes
{
    public class DpiDecorator : System.Windows.Controls.Decorator
    {
        #region Constructors

        public DpiDecorator()
        {
            Loaded += this.OnLoaded;
            Unloaded -= this.OnLoaded;
        }

        #endregion

        #region Methods

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (e != null)
                e.Handled = true;

            var PS = System.Windows.PresentationSource.FromVisual(this);
            if (PS != null && PS.CompositionTarget != null)
            {
                var mat = PS.CompositionTarget.TransformToDevice;
                // The reciprocal only survives below 1.25, e.g. 1.0 gives 1; exactly 1.25 becomes
                // 0.9 and anything larger, such as 1.5 (reciprocal 0.667), becomes 0.8.
                var scale = 1 / mat.M11;
                if (mat.M11 == 1.25)
                    scale = 0.9;
                else if (mat.M11 > 1.25)
                    scale = 0.8;

                var transform = new System.Windows.Media.ScaleTransform(scale, scale);

                if (transform.CanFreeze)
                    transform.Freeze();

                LayoutTransform = transform;
            }
        }

        #endregion
    }


}
