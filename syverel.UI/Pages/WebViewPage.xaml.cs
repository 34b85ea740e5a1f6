/*
 * Shows a modal page whose web view loads one of two fixed pages, picked by the constructor
 * argument, and closes itself through a bindable command.
 */
namespace syverel.UI.Pages
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class WebViewPage : ContentPage
    {
        public Command AcceptCommand => new Command(async () =>
        {
            Util.Log.Debug(this, ".AcceptCommand Popping page");
            await Navigation.PopModalAsync(true);
        });

        public WebViewPage(string type)
        {
            this.InitializeComponent();
            // Binding to the page itself lets the XAML reach AcceptCommand.
            this.BindingContext = this;

            // ToLower makes the match case-insensitive, so "Imprint" also works; any other value
            // loads the privacy statement, and a null type throws.
            if (type.ToLower() == "imprint")
                wvOriginal.Source = "https://www.vendor.example/footer/imprint";
            else
                wvOriginal.Source = "https://www.vendor.example/footer/privacy-statement";
        }
    }
}
