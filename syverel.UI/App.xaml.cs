using syverel.UI.Model.Repository;
using syverel.UI.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace syverel.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// The Navigation of the NavigationPage that every page is pushed on.
        /// </summary>
        public static INavigation Navigation { get; private set; }

        public App()
        {
            InitializeComponent();

            Repository.InitializeDatabase(false);

            // A stored token skips the login screen; MainPage verifies it again.
            MainPage = new NavigationPage(Configuration.AuthenticationToken != null ? (Page)new MainPage() : new LoginPage());
            Navigation = MainPage.Navigation;
        }
    }
}
