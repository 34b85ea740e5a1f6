/*
 * Shows the privacy consent prompt: one handler opens the policy in a modal web page, and the
 * other sends the logged-in user's consent to the server and dismisses the popup on success.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using syverel.UI.Services;
using Xamarin.Forms.Xaml;

namespace syverel.UI.Pages.Popups
{
    /// <summary>
    /// Asks for consent to the privacy policy; it closes only once the consent is recorded.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPolicyPopup : PopupPage
    {
        public PrivacyPolicyPopup()
        {
            InitializeComponent();
        }

        async void OnTapPrivacy(object sender, EventArgs e)
        {
            await App.Navigation.PushModalAsync(new WebViewPage("privacy"));
        }

        async void OnAccept(object sender, EventArgs e)
        {
            var response = await new BackendConnector().UpdatePrivacyPolicy(Configuration.LoggedInUser);
            // Any status other than 200 leaves the popup open, so the user can tap accept again.
            if (response.StatusCode == 200)
                await PopupNavigation.Instance.PopAsync();
        }
    }
}
