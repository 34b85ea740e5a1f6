/*
 * Sets up the help page by giving it a title, binding a new view model and pointing the web view
 * at the user manual for the backend environment read from settings.
 */
using syverel.UI.Resx;
using syverel.ViewModel;
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using syverel.UI.Views;

namespace syverel.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
        readonly HelpPageViewModel vm;

        public HelpPage ()
		{
			InitializeComponent();

			// MVVM
            Title = AppResources.MAIN_HELP_LOWER;
            vm = new HelpPageViewModel();
            BindingContext = vm;
            
            // Load webview
            var settings = FreshIOC.Container.Resolve<syverel.Dependencies.ISettings>();
            var env = settings.GetBackendEnvironment();

            // Development maps to the "dev" host, and every other environment value maps to the
            // "qa" host.
            wvOriginal.Source = $"https://manual{(env == BackendEnvironment.Development ? "dev" : "qa")}.storage.example/syverel_user_manual/index.html";
		}
    }
}
