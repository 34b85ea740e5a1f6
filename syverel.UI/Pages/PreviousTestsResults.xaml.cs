/*
 * Shows a page of previous test results: the constructor titles the page from localized resources,
 * binds a view model built with the shared dialog service, then asks it to load past tests.
 */
using Acr.UserDialogs;

using syverel.UI.Resx;
using syverel.UI.Views;
using syverel.ViewModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace syverel.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreviousTestsResults : SYVERELBasePage
    {
        PreviousTestsViewModel vm;

        public PreviousTestsResults()
        {
            InitializeComponent();
            Title = AppResources.VIEW_RESULTS;
            vm = new PreviousTestsViewModel(UserDialogs.Instance);
            BindingContext = vm;
            // Called after BindingContext is assigned, so the page's bindings are already attached
            // to vm when loading begins.
            vm.GetPreviousTests();
        }
    }
}
