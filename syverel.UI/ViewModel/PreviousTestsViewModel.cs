/*
 * Loads earlier test results from the backend and exposes them as a bindable list of
 * TestItemViewModel. RefreshCommand fetches the results, decodes each raw frame into a Test
 * through ConvertResultToTest, and replaces PreviousTests in date order. Replacing the list also
 * sets IsActive, which is true only when the list has items. ShowResultCommand opens
 * ResultsTestingPage for a chosen item. Both commands are gated on IsBusy, which the fetch holds
 * for its duration.
 */
using System;
using Acr.UserDialogs;
using System.Threading.Tasks;
using syverel.UI;
using syverel.UI.Services;
using System.Collections.Generic;
using syverel.UI.Model;
using syverel.UI.Extensions;
using Newtonsoft.Json;
using System.Linq;
using syverel.UI.Model.DTO;
using Newtonsoft.Json.Serialization;
using syverel.UI.Model.Repository;
using syverel.UI.Protocols.SD;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using static OxyPlot.LineStyle;
using syverel.UI.Pages;
using System.Collections.ObjectModel;

namespace syverel.ViewModel
{
    public class PreviousTestsViewModel : BaseViewModel
    {
        public IAsyncCommand<object> ShowResultCommand { private set; get; }
        public IAsyncCommand RefreshCommand { private set; get; }
        private bool isrefreshing;
        private bool isactive;
        public bool IsRefreshing
        {
            get { return isrefreshing; }
            set
            {
                base.SetProperty(ref isrefreshing, value);
            }
        }

        public bool IsActive
        {
            get { return isactive; }
            set
            {
                base.SetProperty(ref isactive, value);
            }
        }

        /// <summary>
        /// Starts empty rather than null, so bindings have a list before the first fetch; IsActive
        /// stays false until the setter runs.
        /// </summary>
        ObservableCollection<TestItemViewModel> previousTests = new ObservableCollection<TestItemViewModel>();

        public ObservableCollection<TestItemViewModel> PreviousTests
        {
            get { return previousTests; }
            // IsActive is recomputed on each assignment: a null or empty collection gives false,
            // and three items give true. Items added to the existing collection later do not
            // update it.
            set
            {
                base.SetProperty(ref previousTests, value);
                if(value != null && value.Count() > 0)
                {
                    IsActive = true;    
                }
                else
                {
                    IsActive = false;
                }

            }
        }

        public PreviousTestsViewModel(IUserDialogs dialogs) : base(dialogs)
        {
            RefreshCommand = new AsyncCommand(Refresh, CanExecuteSubmit);
            ShowResultCommand = new AsyncCommand<object>(ShowResult, CanExecuteSubmit);
        }

        /// <summary>
        /// The command parameter arrives as object and is cast directly, so anything other than a
        /// TestItemViewModel throws InvalidCastException.
        /// </summary>
        private async Task ShowResult(object test)
        {
            await App.Navigation.PushAsync(new ResultsTestingPage(((TestItemViewModel)test).test));
        }

        private async Task Refresh()
        {
            // Set before the fetch and cleared in finally, so the indicator stops after success,
            // after a BackendException, and after any other exception.
            IsRefreshing = true;
            try
            {
                await GetPreviousTests();
            }
            catch (BackendException e)
            {
                // The server could not be reached or refused: PreviousTests keeps its old contents.
                await Dialogs.AlertAsync(e.Message);
            }
            finally
            {
                IsRefreshing = false;
            }


        }

     

        /// <summary>
        /// Builds a fresh connector on each call. If the fetch throws, PreviousTests keeps its old
        /// contents.
        /// </summary>
        public async Task GetPreviousTests()
        {

            var tests = new List<TestItemViewModel>();

            var bcn = new BackendConnector();
            // While this is true, both commands report they cannot execute through
            // CanExecuteSubmit.
            IsBusy = true;
            try
            {
                var previousResults = await bcn.GetPreviousTests();

                // A result whose frame is shorter than 68 bytes throws inside this loop, so one
                // bad result leaves the whole list unchanged.
                foreach (var p in previousResults)
                {
                    tests.Add(new TestItemViewModel(ConvertResultToTest(p)));
                }


                // Results are sorted ascending by Date. A new collection is assigned so the setter
                // raises change notification and recomputes IsActive.
                PreviousTests = new  ObservableCollection<TestItemViewModel>(tests.OrderBy(z => z.Date));
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// Byte 67 minus 55 is the score, e.g. 0x50 (80) gives 25. Bit 1 of byte 5 flags an invalid
        /// result, e.g. 0x06 is "110" and reads as set; a byte 5 of 0 or 1 has the bit clear. Fewer
        /// than 68 bytes throws.
        /// </summary>
        private Test ConvertResultToTest(Results r)
        {
            byte[] data = r.resultData.StringToByteArray();
            // Splitting BitConverter's hyphenated text yields one two-digit hex string per byte,
            // so index i is byte i; for example {0x05, 0x50} becomes "05-50" and then ["05",
            // "50"].
            string[] convertedData = BitConverter.ToString(data).Split('-');
            int score = (Convert.ToInt32(convertedData[67], 16) - SDProtocol.Offset);
            string flagBits = Convert.ToString(Convert.ToInt32(convertedData[5], 16), 2);
            // Reversing the binary text puts bit 0 first, and padding to two characters keeps
            // Substring(1, 1) in range. For example, 0x02 gives "10", reversed "01", so character
            // 1 is "1".
            bool resultInvalid = (new string(flagBits.Reverse().ToArray())).PadRight(2, '0').Substring(1, 1) == "1";
            bool resultInfested = false;

            // The thresholds are parsed from configuration text on every call, and non-numeric
            // text throws FormatException. With green 10 and red 20, a score of 5 is neither
            // infested nor changed; 15 is forced invalid even if bit 1 was clear; 25 is infested
            // and keeps the flag's value.
            if (score < int.Parse(Configuration.ThresholdGreen))
            {
                resultInfested = false;
            }
            else if (score >= int.Parse(Configuration.ThresholdGreen) && score < int.Parse(Configuration.ThresholdRed))
            {
                resultInfested = false;
                resultInvalid = true;
            }
            else if (score >= int.Parse(Configuration.ThresholdRed))
            {
                resultInfested = true;
            }
           
            DateTimeOffset d;
            // A null or unparsable timestamp falls back to default(DateTimeOffset) instead of
            // failing the whole list.
            try
            {
                d = DateTimeOffset.Parse(r.timestamp);
            }
            catch(Exception)
            {
                d = default(DateTimeOffset);
            }

            // r.gpsLocation is dereferenced here, so a result without a location throws
            // NullReferenceException. ConvertedData keeps the original hex text and Data keeps the
            // decoded bytes.
            return new Test()
            {
                Accuracy = r.gpsLocation.accuracy,
                Latitude = r.gpsLocation.lat,
                Longitude = r.gpsLocation.lng,
                Calc = r.finalResult,
                Comments = r.comment,
                ConvertedData = r.resultData,
                Data = data,
                Date = d.LocalDateTime.ToString(),
                LocationDescription = r.testLocation,
                Status = TestStatus.Completed,
                Room = r.unit,
                InValid = resultInvalid,
                IsInfested = resultInfested,
                Mode = TestMode.Previous

            };
        }

        private bool CanExecuteSubmit()
        {
            return !IsBusy;
        }

        /// <summary>
        /// This overload matches the predicate signature of the generic command and ignores its
        /// parameter.
        /// </summary>
        private bool CanExecuteSubmit(object p)
        {
            return !IsBusy;
        }
    }
}
