/*
 * Paints a page with a vertical two-color gradient that is rebuilt whenever StartColor or EndColor
 * changes. Each color's change callback calls UpdateBackground, and nothing else does. So until
 * one of the colors changes from Color.Default, the page keeps whatever Background it already had.
 */
using Xamarin.Forms;

namespace syverel.UI.Views
{
    /// <summary>
    /// A page whose background runs from StartColor at the top to EndColor at the bottom.
    /// </summary>
    public class GradientContentPage : ContentPage
    {
        /// <summary>
        /// Setting this to a new value replaces the whole brush, not only the top stop.
        /// </summary>
        public static readonly BindableProperty StartColorProperty =
            BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(GradientContentPage), Color.Default,
                propertyChanged: (b, o, n) => ((GradientContentPage)b).UpdateBackground());

        public static readonly BindableProperty EndColorProperty =
            BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(GradientContentPage), Color.Default,
                propertyChanged: (b, o, n) => ((GradientContentPage)b).UpdateBackground());

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }

        /// <summary>
        /// Reads both colors at call time. A change to either color therefore also picks up the
        /// current value of the other.
        /// </summary>
        void UpdateBackground()
        {
            // The points are relative to the page's bounds, so (0,0) to (0,1) runs top to bottom
            // across any page size. Offsets 0 and 1 pin the two colors to the two edges.
            Background = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop(StartColor, 0),
                new GradientStop(EndColor, 1)
            }, new Point(0, 0), new Point(0, 1));
        }
    }
}
