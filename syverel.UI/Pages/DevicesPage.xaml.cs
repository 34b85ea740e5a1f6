/*
 * Shows a device list whose view model is built asynchronously, so callers use CreateAsync, which
 * loads the XAML, awaits the view model and binds it before returning the page. Page appearing,
 * disappearing and row taps are passed to the view model, and each row selection is cleared at
 * once.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using syverel.UI.Views;
using syverel.ViewModel;
using Share.Devices;
using Xamarin.Forms;

namespace syverel.UI.Pages
{
    public partial class DevicesPage : GradientContentPage
    {

        static readonly string TAG = typeof(DevicesPage).Name;
        DevicesViewModel vm;

        public DevicesPage()
        {
            InitializeComponent();
        }

        async private Task<DevicesPage> InitializeAsync()
        {
            // vm stays unset until this finishes, and the lifecycle and tap handlers below all
            // dereference it.
            vm = await DevicesViewModel.CreateAsync (UserDialogs.Instance);
            BindingContext = vm;
            return this;
        }

        public static Task<DevicesPage> CreateAsync()
        {
            return new DevicesPage().InitializeAsync();
        }

        bool CanExecuteSubmit()
        {
            return !IsBusy;
        }
       protected async override void OnAppearing()
        {
            base.OnAppearing();
            await vm.Page_Appearing();
        }


        protected async override void OnDisappearing()
        {
            base.OnDisappearing();
            await vm.Page_Disappearing();
        }


        private async void collectionDev_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            await vm.ConnectOrDisconnect((DeviceListItem)e.Item);
        }

        private void collectionDev_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this event again with null, and this return ends
            // that second call.
            if (e.SelectedItem == null)
                return;

            // de-select the row
            ((ListView)sender).SelectedItem = null;

        }

    }
}
