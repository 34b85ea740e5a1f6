/*
 * Builds the list of tests for a visit. The Unit, Location and OtherLocation fields decide
 * ReadyForTesting, which gates AddTestCommand. AddTest copies the form and the last known GPS fix
 * into a new Test row, then clears the form. ReadData reads that row's frame from the first
 * connected probe, decodes it and saves it through BackendConnector. ShowResult opens the result
 * page. The location choices are requested from the server in the constructor without waiting for
 * the reply.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FreshMvvm;
using Plugin.BLE.Abstractions.Contracts;
using syverel.UI;
using syverel.UI.Model;
using syverel.UI.Pages;
using syverel.UI.Protocols.SD;
using syverel.UI.Resx;
using syverel.UI.Services;
using Xamarin.Essentials;

namespace syverel.ViewModel.Pages.Testing
{
    /// <summary>
    /// Collects the test locations of a visit and reads each one from the connected probe.
    /// </summary>
    public class StartTestingViewModel : BaseViewModel
    {
        static readonly string TAG = nameof(StartTestingViewModel);
        /// <summary>
        /// The last choice in Locations. Picking it makes OtherLocation required, and its text then
        /// becomes the test's description.
        /// </summary>
        const string Other = "Other";

        readonly BackendConnector bcn;

        /// <summary>
        /// Starts with only "Other", so the picker can be used before the server answers, or if it
        /// never does.
        /// </summary>
        List<string> locations = new List<string> { Other };
        string unit;
        string location;
        string otherLocation;
        string comments;

        public StartTestingViewModel(IUserDialogs dialogs, BackendConnector bcn) : base(dialogs)
        {
            this.bcn = bcn;
            // Typed as the concrete AsyncCommand so that the setters can call
            // RaiseCanExecuteChanged. The two generic commands have no predicate.
            AddTestCommand = new AsyncCommand(AddTest, () => ReadyForTesting);
            ReadDataCommand = new AsyncCommand<object>(ReadData);
            ShowResultCommand = new AsyncCommand<object>(ShowResult);
            // An async void call: the constructor returns at its first await, and Locations is
            // replaced later with a change notification.
            LoadLocations();
        }

        public AsyncCommand AddTestCommand { get; }
        public IAsyncCommand<object> ReadDataCommand { get; }
        public IAsyncCommand<object> ShowResultCommand { get; }

        public ObservableCollection<TestItemViewModel> CurrentTests { get; } = new ObservableCollection<TestItemViewModel>();

        public bool ThereAreCurrentTests => CurrentTests.Count > 0;

        /// <summary>
        /// The server's location descriptions, then "Other".
        /// </summary>
        public List<string> Locations
        {
            get => locations;
            set => SetProperty(ref locations, value);
        }

        public string Unit
        {
            get => unit;
            // ReadyForTesting is announced again even when the value is unchanged, because it
            // depends on all three fields.
            set { SetProperty(ref unit, value); ReadyForTestingChanged(); }
        }

        public string Location
        {
            get => location;
            set { SetProperty(ref location, value); ReadyForTestingChanged(); }
        }

        public string OtherLocation
        {
            get => otherLocation;
            set { SetProperty(ref otherLocation, value); ReadyForTestingChanged(); }
        }

        public string Comments
        {
            get => comments;
            set => SetProperty(ref comments, value);
        }

        /// <summary>
        /// Unit "3" with Location "Other" and an empty OtherLocation gives false. Entering any
        /// OtherLocation text makes it true.
        /// </summary>
        public bool ReadyForTesting => !string.IsNullOrEmpty(Unit) && !string.IsNullOrEmpty(Location)
            && (Location != Other || !string.IsNullOrEmpty(OtherLocation));

        void ReadyForTestingChanged()
        {
            OnPropertyChanged(nameof(ReadyForTesting));
            AddTestCommand.RaiseCanExecuteChanged();
        }

        async void LoadLocations()
        {
            try
            {
                var fromServer = await bcn.GetLocations();
                // Server descriptions "Kitchen" and "Attic" give the list Kitchen, Attic, Other.
                Locations = fromServer.Select(l => l.description).Concat(new[] { Other }).ToList();
            }
            catch (BackendException e)
            {
                // Only BackendException is caught; Locations then keeps its earlier value.
                Util.Log.Exception(TAG, ".LoadLocations", e);
            }
        }

        async Task AddTest()
        {
            // When "Other" is chosen, the free text is stored as the description instead of the
            // choice.
            var test = new Test
            {
                Room = Unit,
                LocationDescription = Location == Other ? OtherLocation : Location,
                Comments = Comments,
                Status = TestStatus.New,
                Mode = TestMode.Current
            };
            try
            {
                // Takes the cached fix without asking for a new one, so it may be old or null. A
                // null fix leaves latitude, longitude and accuracy at 0.
                var position = await Geolocation.GetLastKnownLocationAsync();
                if (position != null)
                {
                    test.Latitude = position.Latitude;
                    test.Longitude = position.Longitude;
                    // A fix without an accuracy is stored as 0.
                    test.Accuracy = position.Accuracy ?? 0;
                }
            }
            catch (Exception e)
            {
                // No location service on this platform: the test keeps position 0.
                Util.Log.Debug(TAG, ".AddTest no position: " + e.Message);
            }
            CurrentTests.Add(new TestItemViewModel(test));
            // ThereAreCurrentTests is computed, so it has to be announced by hand after each Add.
            OnPropertyChanged(nameof(ThereAreCurrentTests));
            // Clearing the fields through their setters brings ReadyForTesting back to false,
            // which disables AddTestCommand until the next entry.
            Unit = null;
            Location = null;
            OtherLocation = null;
            Comments = null;
        }

        /// <summary>
        /// Reads the row's measurement from the connected probe and saves it; a read or a save
        /// that fails puts the row back to New.
        /// </summary>
        async Task ReadData(object parameter)
        {
            var item = (TestItemViewModel)parameter;
            // The first connected device is read. With several probes connected, which one is read
            // depends on the adapter's order.
            var device = FreshIOC.Container.Resolve<IAdapter>()?.ConnectedDevices.FirstOrDefault();
            if (device == null)
            {
                await Dialogs.AlertAsync(AppResources.PAIR_REQUIRES_MSG, AppResources.PAIR_REQUIRES_TITLE);
                return;
            }

            // Set before the await so the row shows progress. The failure paths below set it back
            // to New.
            item.Status = TestStatus.Reading;
            byte[] frame;
            try
            {
                // Missing services or characteristics throw InvalidOperationException; that and
                // any BLE error are caught below.
                frame = await SDProtocol.ReadFrameAsync(device);
            }
            catch (Exception e)
            {
                Util.Log.Exception(TAG, ".ReadData", e);
                item.Status = TestStatus.New;
                await Dialogs.AlertAsync(e.Message, "Read failed");
                return;
            }

            var test = item.test;
            test.Data = frame;
            // BitConverter gives "0A-1B"; with the dashes removed this becomes "0A1B", which
            // StringToByteArray turns back into bytes.
            test.ConvertedData = BitConverter.ToString(frame).Replace("-", "");
            // Byte 67 minus 55: a byte of 95 gives 40. A frame shorter than 70 bytes gives 0.
            test.Calc = SDProtocol.FinalScore(frame);
            // Round-trip format: an ISO 8601 local time with its UTC offset.
            test.Date = DateTimeOffset.Now.ToString("o");
            item.Status = TestStatus.Completed;

            var response = await bcn.SaveResults(test);
            // Only a 500 puts the row back to New. Any other status, including 0 when no response
            // arrived, leaves it Completed.
            if (response.StatusCode == 500)
            {
                item.Status = TestStatus.New;
                await Dialogs.AlertAsync("The result could not be saved. Please read the probe again.", "Save failed");
            }
        }

        async Task ShowResult(object parameter)
        {
            // Pushed on the app-wide navigation stack; the parameter must be a TestItemViewModel.
            await App.Navigation.PushAsync(new ResultsTestingPage(((TestItemViewModel)parameter).test));
        }
    }
}
