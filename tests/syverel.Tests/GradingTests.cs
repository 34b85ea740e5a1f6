/*
 * Checks how a probe frame becomes a verdict, a score and chart data in the results view, and how
 * the previous-tests list grades fetched results. In the results cases, a score below 20 is green,
 * from 20 to 39 it is marked invalid, and 40 or more is red. Flag values that include the bit
 * worth 2, such as 6, make the result invalid whatever the score. The list grades infestation from
 * the score alone, so flags 6 with score 40 are both invalid and infested there, while the results
 * view shows the question icon.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using syverel.Dependencies;
using syverel.UI.Extensions;
using syverel.UI.Model;
using syverel.UI.Model.Repository;
using syverel.UI.Services;
using syverel.ViewModel;
using Xunit;

namespace syverel.Tests
{
    /// <summary>
    /// How a probe frame is graded and charted (thresholds 20 and 40).
    /// </summary>
    public class GradingTests
    {
        public GradingTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            Repository.InitializeDatabase(false);
        }

        /// <summary>
        /// The null argument to ResultsTestingViewModel means no page model services are involved.
        /// Setting Test alone fills in the verdict and chart.
        /// </summary>
        static ResultsTestingViewModel Show(string frame)
        {
            return new ResultsTestingViewModel(null) { Test = new Test { Data = frame.StringToByteArray() } };
        }

        [Theory]
        [InlineData(4, 19, "okgreen", false)]
        [InlineData(6, 19, "yellowquestion", true)]
        [InlineData(4, 20, "yellowquestion", true)]
        [InlineData(4, 40, "redbedbug", false)]
        [InlineData(6, 40, "yellowquestion", true)]
        [InlineData(0, 40, "redbedbug", false)]
        [InlineData(1, 10, "okgreen", false)]
        public void TheScoreAndTheInvalidBitGiveTheVerdict(int flags, int score, string icon, bool invalid)
        {
            var vm = Show(TestApp.Frame(flags, score));

            Assert.Equal(icon, vm.IconName);
            Assert.Equal(invalid, vm.Invalid);
            Assert.Equal(score.ToString(), vm.NumResult);
        }

        [Fact]
        public void EachMinuteKeepsItsLastReading()
        {
            // Score 3 is followed by nine more readings, and minutes 1 to 10 are expected with
            // values 3 to 12.
            var vm = Show(TestApp.Frame(4, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12));

            Assert.Equal(Enumerable.Range(1, 10).Select(m => (float)m), vm.DataTable.Select(p => p.minute));
            Assert.Equal(Enumerable.Range(3, 10).Select(v => (float)v), vm.DataTable.Select(p => p.value));
            Assert.Equal(6, vm.ChartModel.Series.Count);
        }

        [Fact]
        public void AShortFrameIsInvalidAndHasNoChart()
        {
            // Keeping only the first 138 characters makes the frame too short. The result is
            // invalid, with no score and no chart series.
            var vm = Show(TestApp.Frame(4, 12).Substring(0, 2 * 69));

            Assert.True(vm.Invalid);
            Assert.Empty(vm.ChartModel.Series);
            Assert.Null(vm.NumResult);
        }
    
        /// <summary>
        /// Both services are registered again because this helper may run without the
        /// AccountsRulesTests constructor. The single fetched item carries the given frame and
        /// timestamp and an empty gpsLocation.
        /// </summary>
        static async Task<Test> Previous(string frame, string timestamp = "2026-03-01T10:00:00+00:00")
        {
            FreshIOC.Container.Register<ISettings>(new syverel.Droid.Settings());
            FreshIOC.Container.Register<IHTTPClient>(new AccountsRulesTests.FakeHttp
            {
                Answer = new HTTPResponse
                {
                    StatusCode = 200,
                    Content = $"[{{\"resultData\":\"{frame}\",\"timestamp\":\"{timestamp}\",\"gpsLocation\":{{}}}}]"
                }
            });
            var vm = new PreviousTestsViewModel(null);
            await vm.GetPreviousTests();
            return vm.PreviousTests.Single().test;
        }

        [Theory]
        [InlineData(4, 19, false, false)]
        [InlineData(6, 19, true, false)]
        [InlineData(4, 20, true, false)]
        [InlineData(4, 40, false, true)]
        [InlineData(6, 40, true, true)]
        [InlineData(1, 40, false, true)]
        public async Task PreviousResultsAreGradedByTheirScoreAndInvalidBit(int flags, int score, bool invalid, bool infested)
        {
            var test = await Previous(TestApp.Frame(flags, score));

            Assert.Equal(invalid, test.InValid);
            Assert.Equal(infested, test.IsInfested);
            Assert.Equal(TestStatus.Completed, test.Status);
            Assert.Equal(TestMode.Previous, test.Mode);
        }

        [Fact]
        public async Task AnUnreadableTimestampGivesTheEarliestDate()
        {
            var test = await Previous(TestApp.Frame(4, 12), "yesterday");

            // An unparsable timestamp leaves the default DateTimeOffset shown in local time as the
            // test's date string.
            Assert.Equal(default(DateTimeOffset).LocalDateTime.ToString(), test.Date);
        }
    }
}
