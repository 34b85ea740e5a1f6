/*
 * Code-behind for a GradientContentPage whose XAML markup is compiled at build time.
 */
using syverel.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace syverel.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PleaseWaitPage : GradientContentPage
    {
        public PleaseWaitPage()
        {
            // Builds the content defined in XAML; its named elements are null until this runs.
            InitializeComponent();
        }
    }
}
