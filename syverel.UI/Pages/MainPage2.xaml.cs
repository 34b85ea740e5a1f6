/*
 * Code-behind for a tabbed page that only loads its XAML-declared content.
 */
using syverel.UI.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace syverel.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage2 : TabbedPage
    {
        public MainPage2()
        {
           
            // Builds the page's tabs from the compiled XAML.
            InitializeComponent();
        }
    }
}
