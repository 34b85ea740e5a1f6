/*
 * Home page that, each time it appears, may show one onboarding popup, checks the saved login
 * token with the backend, and may then ask for the privacy policy. Which popup is shown depends on
 * whether a Bluetooth LE device is connected and whether that popup's configuration flag is set.
 * The user is sent to the login page when there is no token or the backend rejects it. The button
 * handlers push the testing, history, pairing, help and web pages onto the app-wide navigation
 * stack.
 */
using System.ComponentModel;
using System.Linq;
using Abstractions = syverel.Dependencies;
using syverel.UI.Model.DTO;
using syverel.UI.Pages.Popups;
using syverel.UI.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Plugin.BLE.Abstractions.Contracts;
using syverel.ViewModel;

namespace syverel.UI.Pages {
    [DesignTimeVisible(false)]
    public partial class MainPage : SYVERELBasePage {
        private static readonly string TAG = "MainPage";

        /// <summary>
        /// Set only when token verification succeeds, so after a connection error it keeps its
        /// value from an earlier appearance, or null, and that value still drives the privacy popup
        /// check.
        /// </summary>
        AuthenticateResult auth;
        MainPageViewModel vm;
        /// <summary>
        /// Resolved from the container on the first appearance and reused after that.
        /// </summary>
        IAdapter adapter;

        public MainPage() {
            InitializeComponent();

            vm = new MainPageViewModel();
            BindingContext = vm;

            lblVersion.Text = "v " + FreshMvvm.FreshIOC.Container.Resolve<Abstractions.IDeviceInfo>().AppVersionName;
            lblUser.Text = Configuration.LoggedInUser;
        }

        protected async override void OnAppearing() {
            Util.Log.Debug(TAG, ".OnAppearing");
            base.OnAppearing();

            //--BLE components
            if(adapter == null)
                adapter = FreshMvvm.FreshIOC.Container.Resolve<IAdapter>();
            // A missing adapter is handled the same way as an adapter with no connected devices.
            if (adapter == null || adapter.ConnectedDevices.Any() == false){
                // An empty flag or "0" means this overlay has not been handled yet.
                if (string.IsNullOrEmpty(Configuration.Overlay_PairProbe) || Configuration.Overlay_PairProbe == "0"){
                    // The popup is pushed only when no other popup is open. The flag is still set
                    // to "1" afterwards, so an overlay skipped here is not offered again.
                    if(PopupNavigation.Instance.PopupStack.Count == 0)
                        await PopupNavigation.Instance.PushAsync(new MainPagePopup("start"));
                    Configuration.Overlay_PairProbe = "1";
                }
            }
            else{
                if (string.IsNullOrEmpty(Configuration.Overlay_StartTesting) || Configuration.Overlay_StartTesting == "0"){
                    if (PopupNavigation.Instance.PopupStack.Count == 0)
                        await PopupNavigation.Instance.PushAsync(new MainPagePopup("start2"));
                    Configuration.Overlay_StartTesting = "1";
                }
            }

            //--Authenticate
            if (Configuration.AuthenticationToken == null) {
                Util.Log.Debug(TAG, ".OnAppearing No auth token, showing Login Page. This is an anomaly.");
                await Navigation.PushAsync(new LoginPage(), false);
                // Removing this page after pushing the login page leaves the login page in its
                // place, so going back does not return here. The method does not return here and
                // carries on to the privacy check.
                Navigation.RemovePage(this);
            }
            else{
                var connector = new BackendConnector();
                try {
                    auth = await connector.VerifyToken(
                            new VerifyTokenRequest {
                                AuthenticationToken = Configuration.AuthenticationToken,
                            }
                        );
                }
                catch (BackendException e) {
                    // Connection errors are ignored, so the page stays usable offline. Any other
                    // backend error is treated as a rejected token.
                    if (!e.IsConnectionError) {
                        await DisplayAlert(Resx.AppResources.LOGINPAGE_MSG_TITLE, Resx.AppResources.LOGINPAGE_MSG_TXT, "OK");
                        // token is bad, remove token and switch to login page
                        Configuration.ResetSettingsToDefaults();
                        await Navigation.PushAsync(new LoginPage(), false);
                        // Removal can throw ObjectDisposedException at this point, which is caught
                        // and only logged.
                        try {
                            Navigation.RemovePage(this);
                            Util.Log.Debug(TAG, "BackendException :: " + e.Message);
                        }
                        catch (System.ObjectDisposedException oe) {
                            Util.Log.Debug(TAG, "ObjectDisposedException :: " + oe.Message);
                        }
                    }
                }
            }
            // All paths above reach this point, including those that have just redirected to the
            // login page.
            Util.Log.Debug(TAG, ".OnAppearing InitialSync done already.");

            //--Overlays
            if (auth != null && !auth.IsPrivacyPolicyAccepted && PopupNavigation.Instance.PopupStack.OfType<PrivacyPolicyPopup>().Count() == 0)
                await PopupNavigation.Instance.PushAsync(new PrivacyPolicyPopup());
        }

        async void OnTapPrivacy(object sender, System.EventArgs args)
        {
            // The string argument selects which content the modal web view page loads.
            await App.Navigation.PushModalAsync(new WebViewPage("privacy"));
        }
        async void OnTapImprint(object sender, System.EventArgs args)
        {
            await App.Navigation.PushModalAsync(new WebViewPage("imprint"));
        }

        async void StartTesting(object sender, System.EventArgs e) {
            await App.Navigation.PushAsync(new StartTestingPage());
        }

        async void PreviousTests(object sender, System.EventArgs e) {
            await App.Navigation.PushAsync(new PreviousTestsResults());
        }

        async void PairDevice(object sender, System.EventArgs e) {
            // The devices page is built through its async factory before it is pushed.
            var devices = await DevicesPage.CreateAsync();
            
            await App.Navigation.PushAsync(devices);
        }

        async void HelpPage(object sender, System.EventArgs e) {
            await App.Navigation.PushAsync(new HelpPage());
        }
    }
}
