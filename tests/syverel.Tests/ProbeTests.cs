/*
 * Exercises pairing with simulated BLE probes, then adds a test, reads it, grades it and saves it
 * end to end, including failed reads and failed saves. OnStartTesting logs in, dismisses the hint,
 * pairs a probe and opens the testing page. AddTest fills in a room and location and adds the row.
 */
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Plugin.BLE;
using Share.Devices;
using syverel.UI;
using syverel.UI.Pages;
using syverel.UI.Pages.Popups;
using syverel.ViewModel;
using Xamarin.Forms;
using Xunit;

namespace syverel.Tests
{
    public class ProbeTests : WithServer
    {
        /// <summary>
        /// "SD-Probe 02" is the default because the simulated probe list offers it and the reading
        /// tests expect its frame.
        /// </summary>
        TestApp OnStartTesting(string probe = "SD-Probe 02")
        {
            var app = LoggedIn("agreed@syverel.example");
            app.Do("tap btnOk");
            app.Pair(probe);
            app.Do("tap btnOk");
            app.Do("tap btnTesting");
            return app;
        }

        static void AddTest(TestApp app, string room, string location)
        {
            app.Do("type Entry " + room);
            app.Do("pick pckLocations " + location);
            app.Do("tap \"Add Test Location(s)\"");
        }

        [Fact]
        public void PairingConnectsAndDisconnectsATappedProbe()
        {
            using var app = LoggedIn("agreed@syverel.example");
            app.Do("tap btnOk");
            var screen = app.Do("tap btnPair");
            Assert.Contains("SD-Probe 01", screen);
            Assert.Contains("SD-Probe 02", screen);
            var page = Assert.IsType<DevicesPage>(app.Phone.TopPage);
            // The device list is read on the UI thread through the page's BindingContext, so the
            // row's state is checked rather than its label.
            DeviceListItem Row(string name) => app.Phone.OnUi(() =>
                ((DevicesViewModel)page.BindingContext).DeviceCollection.Single(d => d.StrName == name));

            app.Do("tap \"SD-Probe 01\"");
            Assert.True(Row("SD-Probe 01").IsConnected);
            // A second tap on a connected probe disconnects it and leaves no connected devices in
            // the adapter.
            app.Do("tap \"SD-Probe 01\"");
            Assert.False(Row("SD-Probe 01").IsConnected);
            Assert.Empty(CrossBluetoothLE.Current.Adapter.ConnectedDevices);

            // A probe added after the list opened appears only after a pull on collectionDev.
            TestApp.Probes(("SD-Probe 03", TestApp.ProbeService, TestApp.Frame(4, 1)));
            Assert.Contains("SD-Probe 03", app.Do("pull collectionDev"));

            app.Do("tap \"SD-Probe 03\"");
            app.Do("back");
            // After pairing and going back, the hint image becomes "start2".
            Assert.Equal("start2", app.Phone.OnUi(() =>
                ((FileImageSource)((MainPagePopup)app.Phone.TopPage).FindByName<Image>("imgOverlay").Source).File));
        }

        [Fact]
        public async Task ATestIsAddedReadGradedAndSaved()
        {
            using var app = OnStartTesting();
            var screen = app.Screen;
            Assert.Contains("items: Bedroom | Living Room | Kitchen | Other", screen);
            Assert.Contains("[Add Test Location(s)] (disabled)", screen);
            app.Do("type Entry 12B");
            // Choosing Other keeps the add button disabled and shows a second entry, which must be
            // filled before the row can be added.
            Assert.Contains("[Add Test Location(s)] (disabled)", app.Do("pick pckLocations Other"));
            Assert.Contains("placeholder: Other...", app.Screen);
            app.Do("type Entry#2 Hall");
            app.Do("type Editor by the bed");
            app.Do("tap \"Add Test Location(s)\"");

            screen = app.Do("tap \"Read Results\"");

            Assert.Contains("[View Results]", screen);
            var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", app.Phone.OnUi(() => Configuration.AuthenticationToken));
            var saved = await http.GetStringAsync(Url + "/api/testResults");
            // The saved result holds the score 52 and the typed Hall, which shows the custom
            // location replaced the chosen Other.
            Assert.Contains("\"finalResult\":52", saved);
            Assert.Contains("\"testLocation\":\"Hall\"", saved);

            screen = app.Do("tap \"View Results\"");
            Assert.Contains("Label: 12B", screen);
            Assert.Contains("Label: Hall", screen);
            Assert.Contains("Label: by the bed", screen);
            Assert.Contains("Image imgTest: redbedbug", screen);
            Assert.Contains("Bed Bugs Detected!", screen);
            Assert.Contains("Label: 52", screen);
            Assert.Contains("Chart: 6 series, 2 axes", screen);
            // The minute table is hidden until the Data tab is tapped.
            Assert.DoesNotContain("Label: Minute", screen);
            Assert.Contains("Label: Minute", app.Do("tap Data"));
        }

        [Fact]
        public void ReadingNeedsAPairedProbe()
        {
            using var app = LoggedIn("agreed@syverel.example");
            app.Do("tap btnOk");
            app.Do("tap btnTesting");
            AddTest(app, "12B", "Kitchen");

            // Without pairing, the read stops at an alert and no probe is contacted.
            var screen = app.Do("tap \"Read Results\"");

            Assert.Contains("== Alert: PAIR DEVICE ==", screen);
            Assert.Contains("You must first pair a device", screen);
        }

        [Fact]
        public async Task AFailedSavePutsTheTestBack()
        {
            using var app = OnStartTesting();
            AddTest(app, "12B", "Kitchen");
            // With the backend stopped, the read succeeds but the save fails, and the row returns
            // to "Read Results".
            await Server.StopAsync();

            var screen = app.Do("tap \"Read Results\"");

            Assert.Contains("== Alert: Save failed ==", screen);
            app.Do("tap OK");
            Assert.Contains("[Read Results]", app.Screen);
        }

        [Fact]
        public void AProbeWithoutItsServiceCannotBeRead()
        {
            // This probe advertises a different service UUID, so the read fails and the row stays
            // readable.
            TestApp.Probes(("Other device", "0000aaaa-0000-1000-8000-00805f9b34fb", TestApp.Frame(4, 1)));
            using var app = OnStartTesting("Other device");
            AddTest(app, "12B", "Kitchen");

            var screen = app.Do("tap \"Read Results\"");

            Assert.Contains("== Alert: Read failed ==", screen);
            Assert.Contains("no measurement service", screen);
            app.Do("tap OK");
            Assert.Contains("[Read Results]", app.Screen);
        }
    }
}
