// Stand-in for Plugin.BLE's Bluetooth radio: a scan finds the probes listed in probes.json (or in
// the file env var PROBES_FILE names); each answers its measurement frame on its characteristic.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }
    }
}

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new Radio();

        class Radio : IBluetoothLE
        {
            public IAdapter Adapter { get; } = new Adapter();
        }

        class Probe
        {
            public string Name { get; set; }
            public Guid Id { get; set; }
            public Guid Service { get; set; }
            public Guid Characteristic { get; set; }
            public string Frame { get; set; }
        }

        class Adapter : IAdapter
        {
            readonly List<IDevice> connected = new List<IDevice>();

            public event EventHandler<DeviceEventArgs> DeviceDiscovered;
            bool isScanning;
            public IReadOnlyList<IDevice> ConnectedDevices { get { lock (connected) return connected.ToList(); } }

            /// <summary>
            /// The scan reads the probes file anew each time and ends once every listed probe is
            /// reported, 10 ms apart, instead of running until Plugin.BLE's scan timeout.
            /// </summary>
            public async Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default)
            {
                var file = Environment.GetEnvironmentVariable("PROBES_FILE");
                if (string.IsNullOrEmpty(file))
                    file = Path.Combine(Path.GetDirectoryName(typeof(Adapter).Assembly.Location), "probes.json");
                var probes = JsonConvert.DeserializeObject<List<Probe>>(File.ReadAllText(file));
                isScanning = true;
                foreach (var probe in probes)
                {
                    await Task.Delay(10, cancellationToken);
                    if (!isScanning)
                        break;
                    var device = ConnectedDevices.FirstOrDefault(d => d.Id == probe.Id) ?? new Device(probe);
                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
                }
                isScanning = false;
            }

            public Task StopScanningForDevicesAsync()
            {
                isScanning = false;
                return Task.CompletedTask;
            }

            /// <summary>
            /// Connecting always succeeds at once, while a real connection can fail or time out.
            /// </summary>
            public Task ConnectToDeviceAsync(IDevice device, CancellationToken cancellationToken = default)
            {
                lock (connected)
                    if (!connected.Contains(device))
                        connected.Add(device);
                ((Device)device).State = DeviceState.Connected;
                return Task.CompletedTask;
            }

            public Task DisconnectDeviceAsync(IDevice device)
            {
                lock (connected)
                    connected.Remove(device);
                ((Device)device).State = DeviceState.Disconnected;
                return Task.CompletedTask;
            }
        }

        class Device : IDevice, IService, ICharacteristic
        {
            readonly Probe probe;

            public Device(Probe probe) => this.probe = probe;

            public Guid Id => probe.Id;
            public string Name => probe.Name;
            public DeviceState State { get; set; }
            Guid IService.Id => probe.Service;
            Guid ICharacteristic.Id => probe.Characteristic;

            public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
                => Task.FromResult(State == DeviceState.Connected && id == probe.Service ? (IService)this : null);

            public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
                => Task.FromResult(id == probe.Characteristic ? (ICharacteristic)this : null);

            public Task<byte[]> ReadAsync(CancellationToken cancellationToken = default)
            {
                if (State != DeviceState.Connected)
                    throw new InvalidOperationException("Device is not connected");
                // Every read returns the same fixed frame from the file, two hex digits a byte,
                // whereas a real characteristic gives the device's current value.
                var hex = probe.Frame;
                var frame = new byte[hex.Length / 2];
                for (var i = 0; i < frame.Length; i++)
                    frame[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                return Task.FromResult(frame);
            }
        }
    }
}
