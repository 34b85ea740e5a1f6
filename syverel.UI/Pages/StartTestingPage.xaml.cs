/*
 * Loads the page's XAML, then builds its view model from the shared dialog service and a new
 * backend connector, and binds the page to it.
 */
using syverel.UI.Protocols.SD;
using syverel.UI.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using syverel.ViewModel.Pages.Testing;
using FreshMvvm;
using Acr.UserDialogs;
using syverel.ViewModel;

namespace syverel.UI.Pages
{
  [XamlCompilation( XamlCompilationOptions.Compile )]
  public partial class StartTestingPage : SYVERELBasePage
  {
    StartTestingViewModel vm;
    public StartTestingPage()
    {
      InitializeComponent();

      var backendConnector = new BackendConnector();
      vm = new StartTestingViewModel( UserDialogs.Instance, backendConnector );

      // Bindings declared in the XAML resolve against this view model.
      BindingContext = vm;
    }
  }

}
