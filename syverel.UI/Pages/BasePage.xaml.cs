/*
 * Shared page shell that wires two menu buttons: one returns to the root of the app navigation
 * stack, the other opens an action sheet offering device pairing or logout. Logout clears stored
 * settings and rebuilds the stack so the login page is the only page left.
 */
using System;
using syverel.UI.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace syverel.UI.Pages
{
    /// <summary>
    /// Generic base page class.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SYVERELBasePage
    {
        /// <summary>
        /// Ensure information is handled when page refreshes.
        /// </summary>
        public Action<Page> Refresh;

        public SYVERELBasePage()
        {
            InitializeComponent();

            menuHome.Clicked += async (e, a) =>
            {
                await App.Navigation.PopToRootAsync();
            };
            menuOptions.Clicked += async (e, a) =>
            {
                var action = await DisplayActionSheet("More options", "Cancel", null,
                    AppResources.MAIN_PAIR_DEVICE, AppResources.MAIN_LOGOUT);
                
                // A dismissed sheet yields null or empty and the cancel button yields "Cancel";
                // both end the handler without any action.
                if (string.IsNullOrEmpty(action) || action == "Cancel")
                {
                    return;
                }

                if (action == AppResources.MAIN_LOGOUT)
                {
                    // Reset all stored values
                    Configuration.ResetSettingsToDefaults();

                    await Navigation.PushAsync(new LoginPage(), false);
                    // Removes pages from the bottom until the login page comes first, so [Main,
                    // Results, this, Login] becomes [Login] and back navigation leaves no earlier
                    // page.
                    while (Navigation.NavigationStack.Count > 0)
                    {
                        var page = Navigation.NavigationStack[0];
                        if (!(page is LoginPage))
                            Navigation.RemovePage(page);
                        else
                            break;
                    }
                }

                if (action == AppResources.MAIN_PAIR_DEVICE)
                {
                    var p = await DevicesPage.CreateAsync();
                    await App.Navigation.PushAsync(p);
                }
            };
            

        }
    }
}
