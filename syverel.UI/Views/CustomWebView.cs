/*
 * A WebView subclass that adds no members of its own to WebView.
 */
using Xamarin.Forms;

namespace syverel.UI.Views
{
    public class CustomWebView : WebView
    {
    }
}
