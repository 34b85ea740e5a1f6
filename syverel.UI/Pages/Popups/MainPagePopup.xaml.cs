/*
 * Shows a popup whose overlay image comes from the given source; clicking OK pops the topmost
 * popup.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace syverel.UI.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPagePopup : PopupPage
	{
		public MainPagePopup (string source)
		{
			// Must run first, because it creates imgOverlay and btnOk.
			InitializeComponent ();
            imgOverlay.Source = source;

            btnOk.Clicked += async (s, e) =>
            {
                // Close popup if not closed.
                if (PopupNavigation.Instance.PopupStack.Count() > 0)
                {
                    // Pops whichever popup is on top, which may not be this page.
                    await PopupNavigation.Instance.PopAsync();
                }
            };
        }
       
	}
}
