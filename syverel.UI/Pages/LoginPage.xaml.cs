/*
 * Builds the login page's view model from the shared dialog service and a new backend connector,
 * binds the page to it, and shows the app version.
 */
using System.Diagnostics;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;



using FreshMvvm;
using Rg.Plugins.Popup.Services;

using syverel.ViewModel;

using syverel.UI.Views;
using Acr.UserDialogs;
using syverel.UI.Services;
using static Xamarin.Essentials.Permissions;

namespace syverel.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : GradientContentPage
    {
        private static readonly string TAG = nameof(LoginPage);
        private LoginPageViewModel vm;
        public LoginPage()
        {
            Util.Log.Debug(TAG, ".ctor");
         
            // Creates the controls declared in XAML, so it must run before lblAppVersion is used.
            InitializeComponent();
            vm = new LoginPageViewModel(Acr.UserDialogs.UserDialogs.Instance,
                new BackendConnector());

            BindingContext = vm;
            // For an AppVersionName of "1.4", the label reads "v.1.4".
            lblAppVersion.Text = "v." + FreshMvvm.FreshIOC.Container.Resolve<syverel.Dependencies.IDeviceInfo>().AppVersionName;
        }
    }
}
