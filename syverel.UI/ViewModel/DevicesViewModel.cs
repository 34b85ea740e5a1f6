/*
 * Keeps the probe list free of duplicates by device Id. While the page is shown, each scan first
 * lists the devices that are already connected, then adds each discovered device. A tap connects
 * or disconnects a row, then reads the real state back into it. Instances come only from
 * CreateAsync, which takes the adapter from FreshIOC.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FreshMvvm;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Share.Devices;

namespace syverel.ViewModel
{
    /// <summary>
    /// The probe list: scans while the page is shown and connects or disconnects a tapped probe.
    /// </summary>
    public class DevicesViewModel : BaseViewModel
    {
        static readonly string TAG = nameof(DevicesViewModel);

        IAdapter adapter;
        bool isRefreshing;

        public ObservableCollection<DeviceListItem> DeviceCollection { get; } = new ObservableCollection<DeviceListItem>();

        public IAsyncCommand ScanDevicesCommand { get; }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        /// <summary>
        /// Private, so the adapter is always set by CreateAsync before any page method uses it.
        /// </summary>
        DevicesViewModel(IUserDialogs dialogs) : base(dialogs)
        {
            ScanDevicesCommand = new AsyncCommand(ScanDevices);
        }

        public static Task<DevicesViewModel> CreateAsync(IUserDialogs dialogs)
        {
            var vm = new DevicesViewModel(dialogs);
            // MainActivity registers this adapter, so the registration must exist before this view
            // model is created.
            vm.adapter = FreshIOC.Container.Resolve<IAdapter>();
            return Task.FromResult(vm);
        }

        /// <summary>
        /// Listens to the radio only while the page is shown: the adapter outlives the page.
        /// </summary>
        public Task Page_Appearing()
        {
            // The handler is subscribed before the scan starts, so devices found during the scan
            // are added as rows.
            adapter.DeviceDiscovered += OnDeviceDiscovered;
            return ScanDevicesCommand.ExecuteAsync();
        }

        public async Task Page_Disappearing()
        {
            adapter.DeviceDiscovered -= OnDeviceDiscovered;
            // Unsubscribing first stops late discoveries from adding rows after the page has gone.
            await adapter.StopScanningForDevicesAsync();
        }

        async Task ScanDevices()
        {
            Util.Log.Debug(TAG, ".ScanDevices");
            IsRefreshing = true;
            // Connected devices are added first because a scan may not report them; they start out
            // marked as connected.
            DeviceCollection.Clear();
            foreach (var device in adapter.ConnectedDevices)
                Add(device);
            // IsRefreshing stays true until the adapter's scan ends, since the await returns only
            // then.
            await adapter.StartScanningForDevicesAsync();
            IsRefreshing = false;
        }

        void OnDeviceDiscovered(object sender, DeviceEventArgs e)
        {
            Add(e.Device);
        }

        void Add(IDevice device)
        {
            // Rows are matched by Id with a linear search. A device reported again, or already
            // listed as connected, adds no new row.
            if (DeviceCollection.All(d => d.Device.Id != device.Id))
                DeviceCollection.Add(new DeviceListItem(device) { IsConnected = device.State == DeviceState.Connected });
        }

        /// <summary>
        /// Connects the probe of the row, or disconnects it when it is connected.
        /// </summary>
        public async Task ConnectOrDisconnect(DeviceListItem item)
        {
            if (item.IsConnected)
                await adapter.DisconnectDeviceAsync(item.Device);
            else
                await adapter.ConnectToDeviceAsync(item.Device);
            // The state is read back from the device rather than assumed from the call. If the
            // call throws, the row keeps its old flag.
            item.IsConnected = item.Device.State == DeviceState.Connected;
        }
    }
}
