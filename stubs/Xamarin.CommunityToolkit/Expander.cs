// Stand-in for Xamarin.CommunityToolkit's Expander: a header that, tapped, shows or hides the
// content below it.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false,
                BindingMode.TwoWay, propertyChanged: (b, o, n) => ((Expander)b).Show());

        View header;
        View content;

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        /// <summary>
        /// A plain property here, while the toolkit's Header is a bindable property.
        /// </summary>
        public View Header
        {
            get => header;
            set
            {
                if (header != null)
                    Children.Remove(header);
                header = value;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) => IsExpanded = !IsExpanded;
                header.GestureRecognizers.Add(tap);
                Children.Insert(0, header);
            }
        }

        public View Content
        {
            get => content;
            set
            {
                if (content != null)
                    Children.Remove(content);
                content = value;
                Children.Add(content);
                Show();
            }
        }

        /// <summary>
        /// Shows or hides at once; the toolkit animates this.
        /// </summary>
        void Show()
        {
            if (content != null)
                content.IsVisible = IsExpanded;
        }
    }
}
