/*
 * Displays one test's results: the constructor loads the XAML layout, then binds it to a view
 * model holding the test and the shared dialog service.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using syverel.UI.Model;
using syverel.ViewModel;

namespace syverel.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResultsTestingPage : SYVERELBasePage
    {
        ResultsTestingViewModel vm;
        public ResultsTestingPage(Test test)
        {
            InitializeComponent();

            vm = new ResultsTestingViewModel(Acr.UserDialogs.UserDialogs.Instance);
            // The test is set before binding, so the first binding pass already sees it.
            vm.Test = test;
            BindingContext = vm;
        }
    }
}
