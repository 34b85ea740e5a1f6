/*
 * Wraps a BLE device for a list row. Only IsConnected raises PropertyChanged, so a name read
 * through StrName is not refreshed if the device's name changes later.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Plugin.BLE.Abstractions.Contracts;

namespace Share.Devices
{
    /// <summary>
    /// A row of the probe list.
    /// </summary>
    public class DeviceListItem : INotifyPropertyChanged
    {
        bool isConnected;

        public DeviceListItem(IDevice device)
        {
            Device = device;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IDevice Device { get; }

        public string StrName => Device.Name;

        /// <summary>
        /// DevicesViewModel sets this from the device state after it connects or disconnects. The
        /// setter notifies even when the value is unchanged.
        /// </summary>
        public bool IsConnected
        {
            get => isConnected;
            set
            {
                isConnected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnected)));
            }
        }
    }
}
