/*
 * Runs page flows on a logged-in main screen: the previous-tests list and its pull to refresh,
 * help and footer links, the toolbar, the first-use hint, and pages pushed straight onto
 * App.Navigation. Results are saved straight to the backend with Save, so the list's order and
 * refresh can be checked without a probe.
 */
using System.Threading.Tasks;
using syverel.UI;
using syverel.UI.Pages;
using syverel.UI.Pages.Popups;
using Xunit;

namespace syverel.Tests
{
    public class PagesTests : WithServer
    {
        /// <summary>
        /// Tapping btnOk dismisses the first-use hint, so the main page is on top.
        /// </summary>
        TestApp OnMainScreen()
        {
            var app = LoggedIn("agreed@syverel.example");
            app.Do("tap btnOk");
            return app;
        }

        [Fact]
        public async Task PreviousTestsListTheSavedResultsOldestFirst()
        {
            using var app = OnMainScreen();
            // Saving the newer result first shows that the list is ordered by date, not by the
            // order in which results were saved.
            await Save(app, "Newer", "2026-03-02T10:00:00+00:00", TestApp.Frame(4, 45));
            await Save(app, "Older", "2026-03-01T10:00:00+00:00", TestApp.Frame(4, 12));

            var screen = app.Do("tap btnPrevious");

            Assert.True(screen.IndexOf("Label: Older") < screen.IndexOf("Label: Newer"));
            await Save(app, "Latest", "2026-03-03T10:00:00+00:00", TestApp.Frame(0, 30));
            // A pull fetches again and shows the result saved after the list opened.
            Assert.Contains("Label: Latest", app.Do("pull"));
            // The first "View Results" belongs to the oldest row, Older, whose score of 12 gives
            // the no-bed-bugs verdict.
            screen = app.Do("tap \"View Results\"");
            Assert.IsType<ResultsTestingPage>(app.Phone.TopPage);
            Assert.Contains("Label: Older", screen);
            Assert.Contains("No Bed Bugs Detected!", screen);
        }

        [Fact]
        public async Task AFailedFetchOfPreviousTestsCanBePulledAgain()
        {
            using var app = OnMainScreen();
            await Save(app, "Unit 7", "2026-03-01T10:00:00+00:00", TestApp.Frame(4, 12));
            var token = app.Phone.OnUi(() => Configuration.AuthenticationToken);
            // The expired token makes the fetch fail. The real token is put back before the second
            // pull so that pull succeeds.
            app.Phone.OnUi(() => Configuration.AuthenticationToken = "expired");

            Assert.Contains("No previous tests.", app.Do("tap btnPrevious"));
            var screen = app.Do("pull");
            // The failed pull must show the backend's message as an alert, not an unhandled
            // exception.
            Assert.DoesNotContain("! the app threw", screen);
            Assert.Contains("Invalid token", screen);
            app.Do("tap OK");
            app.Phone.OnUi(() => Configuration.AuthenticationToken = token);

            Assert.Contains("Label: Unit 7", app.Do("pull"));
        }

        [Fact]
        public void WithoutResultsPreviousTestsSaySo()
        {
            using var app = OnMainScreen();

            Assert.Contains("No previous tests.", app.Do("tap btnPrevious"));
        }

        [Fact]
        public void HelpShowsTheManualOfTheEnvironment()
        {
            using var app = OnMainScreen();

            var screen = app.Do("tap btnHelp");

            Assert.Contains("== Help ==", screen);
            Assert.Contains("https://manualdev.storage.example/syverel_user_manual/index.html", screen);
        }

        [Theory]
        [InlineData("lblPrivacy", "https://www.vendor.example/footer/privacy-statement")]
        [InlineData("lblImprint", "https://www.vendor.example/footer/imprint")]
        public void FooterLinksOpenTheirPageModally(string link, string address)
        {
            using var app = OnMainScreen();

            Assert.Contains(address, app.Do("tap " + link));
            Assert.IsType<WebViewPage>(app.Phone.TopPage);
            app.Do("tap OK");
            Assert.IsType<MainPage>(app.Phone.TopPage);
        }

        [Fact]
        public void TheToolbarGoesHomeAndPairs()
        {
            using var app = OnMainScreen();
            app.Do("tap btnTesting");
            app.Do("tap btnPrevious");

            app.Do("tap menuOptions");
            app.Do("tap Cancel");
            // Cancel leaves the stack as it was, two pages deep, and menuHome then pops back to
            // the main page alone.
            Assert.Equal(2, app.Stack.Length);
            app.Do("tap menuHome");
            Assert.IsType<MainPage>(Assert.Single(app.Stack));

            app.Do("tap menuOptions");
            app.Do("tap \"PAIR DEVICE\"");
            Assert.IsType<DevicesPage>(app.Phone.TopPage);
        }

        [Fact]
        public void TheFirstUseHintShowsOncePerUser()
        {
            using var app = LoggedIn("agreed@syverel.example");
            Assert.IsType<MainPagePopup>(app.Phone.TopPage);
            Assert.Contains("imgOverlay: start", app.Screen);

            app.Do("tap \"GOT IT!\"");
            Assert.IsType<MainPage>(app.Phone.TopPage);
            app.Start();
            Assert.IsType<MainPage>(app.Phone.TopPage);
        }

        [Fact]
        public void PagesWithoutACallerComeOnScreen()
        {
            using var app = OnMainScreen();

            // Pushing these pages from outside any page model checks that they build and render
            // without a caller's data.
            app.Phone.OnUi(() => App.Navigation.PushAsync(new PleaseWaitPage()));
            Assert.Contains("PLEASE WAIT", app.Screen);
            app.Phone.OnUi(() => App.Navigation.PushAsync(new MainPage2()));
            var screen = app.Screen;
            Assert.Contains("Start Testing", screen);
            Assert.Contains("Add Test Location(s)", screen);
            Assert.Contains("No previous tests.", app.Do("tap \"Previous Tests\""));
        }
    }
}
