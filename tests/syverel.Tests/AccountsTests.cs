/*
 * Drives the whole app against the test backend through TestApp commands that type, tap, pick and
 * pull. It checks login, stored-token startup, per-user database clearing, privacy consent and
 * logout. Configuration.Store seeds the stored configuration before Start, so a test can act as a
 * relaunch with earlier data.
 */
using syverel.UI;
using syverel.UI.Pages;
using syverel.UI.Pages.Popups;
using Xamarin.Forms;
using Xunit;

namespace syverel.Tests
{
    public class AccountsTests : WithServer
    {
        /// <summary>
        /// This account is made to accept the privacy policy after logging in. Agreed skips that
        /// step and lands on the main screen.
        /// </summary>
        const string User = "user@syverel.example";
        const string Agreed = "agreed@syverel.example";

        [Fact]
        public void LogInOpensTheMainScreen()
        {
            using var app = LoggedIn(Agreed);

            var main = Assert.IsType<MainPage>(Assert.Single(app.Stack));
            Assert.Equal(Agreed, app.Phone.OnUi(() => main.FindByName<Label>("lblUser").Text));
        }

        [Fact]
        public async System.Threading.Tasks.Task LogInRefusesWrongAccountsAndSaysWhenTheServerIsDown()
        {
            using var app = new TestApp(Url).Start();
            app.Do("type enLogin " + User);
            app.Do("type enPass wrong");
            // A wrong password and an account from another affiliation get the same message.
            Assert.Contains("lblErrorMessage: Invalid Credentials", app.Do("tap btnLogin"));

            app.Do("type enLogin maker@manufacturer.example");
            app.Do("type enPass secret");
            Assert.Contains("lblErrorMessage: Invalid Credentials", app.Do("tap btnLogin"));

            // Once the backend is stopped, a login attempt shows the client's connection error and
            // the app stays on the login page.
            await Server.StopAsync();
            Assert.Contains("lblErrorMessage: Connection refused", app.Do("tap btnLogin"));
            Assert.IsType<LoginPage>(Assert.Single(app.Stack));
        }

        [Fact]
        public void AnotherUserStartsWithAClearedDatabase()
        {
            using var app = new TestApp(Url);
            // A different earlier user together with a set hint flag shows that switching users
            // clears the flag, because the first-use hint comes back.
            app.Store(() => { Configuration.LoggedInUser = "earlier@syverel.example"; Configuration.Overlay_PairProbe = "1"; });

            LoggedIn(Agreed, app.Start());

            Assert.IsType<MainPagePopup>(app.Phone.TopPage);
        }

        [Fact]
        public void TheSameUserKeepsTheDatabase()
        {
            using var app = new TestApp(Url);
            // When the stored user matches, the hint flag survives, so the main page shows without
            // the popup.
            app.Store(() => { Configuration.LoggedInUser = Agreed; Configuration.Overlay_PairProbe = "1"; });

            LoggedIn(Agreed, app.Start());

            Assert.IsType<MainPage>(app.Phone.TopPage);
        }

        [Fact]
        public void AValidStoredTokenOpensTheMainScreenDirectly()
        {
            using var app = LoggedIn(Agreed);

            // Calling Start again acts as a relaunch, and the token saved by the login is accepted
            // without asking again.
            app.Start();

            Assert.IsType<MainPage>(Assert.Single(app.Stack));
            Assert.Equal(Agreed, app.Phone.OnUi(() => Configuration.LoggedInUser));
        }

        [Fact]
        public void AnUnknownStoredTokenLeadsBackToTheLoginScreen()
        {
            using var app = new TestApp(Url);
            // The backend rejects "expired". After the alert, the token is removed and the login
            // page is the only page.
            app.Store(() => { Configuration.AuthenticationToken = "expired"; Configuration.LoggedInUser = Agreed; });

            var screen = app.Start().Screen;

            Assert.Contains("== Alert: Unable to Login ==", screen);
            app.Do("tap OK");
            Assert.IsType<LoginPage>(Assert.Single(app.Stack));
            Assert.Null(app.Phone.OnUi(() => Configuration.AuthenticationToken));
        }

        [Fact]
        public void WithTheServerDownAStoredTokenKeepsTheMainScreen()
        {
            // With no backend to ask, a stored token is neither checked nor cleared.
            using var app = new TestApp(TestApp.NoServer);
            app.Store(() => Configuration.AuthenticationToken = "stored");

            app.Start();

            Assert.IsType<MainPage>(Assert.Single(app.Stack));
            Assert.Equal("stored", app.Phone.OnUi(() => Configuration.AuthenticationToken));
        }

        [Fact]
        public void PrivacyConsentIsAskedUntilAccepted()
        {
            using var app = LoggedIn(User);
            Assert.IsType<PrivacyPolicyPopup>(app.Phone.TopPage);

            app.Do("tap lblPrivacyLink");
            Assert.Contains("privacy-statement", app.Screen);
            Assert.IsType<WebViewPage>(app.Phone.TopPage);
            app.Do("tap OK");
            Assert.IsType<PrivacyPolicyPopup>(app.Phone.TopPage);

            app.Do("tap btnAccept");
            Assert.IsType<MainPagePopup>(app.Phone.TopPage);

            // After consent, a relaunch shows neither the privacy popup nor the first-use hint.
            app.Start();
            Assert.IsType<MainPage>(app.Phone.TopPage);
        }

        [Fact]
        public void LogOutLeavesOnlyTheLoginScreen()
        {
            using var app = LoggedIn(Agreed);
            app.Do("tap btnOk");

            app.Do("tap menuOptions");
            // Cancel in the options menu leaves the main page on top.
            app.Do("tap Cancel");
            Assert.IsType<MainPage>(app.Phone.TopPage);

            app.Do("tap menuOptions");
            app.Do("tap \"LOG OUT\"");
            Assert.IsType<LoginPage>(Assert.Single(app.Stack));
            Assert.Null(app.Phone.OnUi(() => Configuration.LoggedInUser));
        }
    }
}
