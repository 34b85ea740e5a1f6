using System;
using System.IO;
using System.Linq;
using Plugin.BLE;
using StandInPhone;
using syverel.UI;
using syverel.UI.Model.Repository;
using Xamarin.Forms;

namespace syverel.Tests
{
    /// <summary>
    /// Starts the app on the stand-in phone with a database of its own, pointed at a backend
    /// (by default a closed port on this machine: the server is down).
    /// </summary>
    sealed class TestApp : IDisposable
    {
        public const string NoServer = "http://127.0.0.1:9";

        public Phone Phone { get; private set; }

        public TestApp(string backend = NoServer)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            Environment.SetEnvironmentVariable("SYVEREL_BACKEND", backend);
        }

        /// <summary>Stores settings as a run before this one left them.</summary>
        public void Store(Action store)
        {
            Repository.InitializeDatabase(false);
            store();
        }

        public TestApp Start()
        {
            Phone?.Dispose();
            Phone = Phone.Start();
            return this;
        }

        public string Do(string line) => Phone.Do(line);

        public string Screen => Phone.Screen;

        /// <summary>The navigation stack, bottom first.</summary>
        public Page[] Stack => Phone.OnUi(() => App.Navigation.NavigationStack.ToArray());

        /// <summary>Pairs the probe through the probe list and goes back to the main screen.</summary>
        public void Pair(string probe)
        {
            Do("tap btnPair");
            Do($"tap \"{probe}\"");
            Do("back");
        }

        /// <summary>A probe frame: flags in byte 5, the minute readings plus 55 in bytes 28 to 68.</summary>
        public static string Frame(int flags, params int[] readings)
        {
            var frame = new byte[70];
            frame[5] = (byte)flags;
            for (var i = 28; i <= 68; i++)
                frame[i] = (byte)(readings[Math.Min((i - 28) / 4, readings.Length - 1)] + 55);
            return Convert.ToHexString(frame);
        }

        /// <summary>Probes for the stand-in radio, each answering its frame.</summary>
        public static void Probes(params (string Name, string Service, string Frame)[] probes)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "[" + string.Join(",", probes.Select((p, i) =>
                $"{{\"name\":\"{p.Name}\",\"id\":\"{Guid.NewGuid()}\",\"service\":\"{p.Service}\","
                + $"\"characteristic\":\"0000fff1-0000-1000-8000-00805f9b34fb\",\"frame\":\"{p.Frame}\"}}")) + "]");
            Environment.SetEnvironmentVariable("PROBES_FILE", file);
        }

        public const string ProbeService = "0000fff0-0000-1000-8000-00805f9b34fb";

        public void Dispose()
        {
            var adapter = CrossBluetoothLE.Current.Adapter;
            foreach (var device in adapter.ConnectedDevices)
                adapter.DisconnectDeviceAsync(device).Wait();
            Phone?.Dispose();
            Environment.SetEnvironmentVariable("PROBES_FILE", null);
        }
    }
}
