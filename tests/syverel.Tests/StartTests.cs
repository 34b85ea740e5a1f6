/*
 * Three xUnit tests start the app through TestApp and check where it opens: on the login page with
 * its texts, on the main page alone when a token was stored beforehand, and with login messages
 * naming the empty username, then the empty password.
 */
using syverel.UI;
using syverel.UI.Pages;
using Xunit;

namespace syverel.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsOnTheLoginScreen()
        {
            using var app = new TestApp().Start();

            Assert.IsType<LoginPage>(app.Phone.TopPage);
            var screen = app.Screen;
            Assert.Contains("Login", screen);
            Assert.Contains("Welcome", screen);
            Assert.Contains("v.1.0.0", screen);
        }

        [Fact]
        public void StartsOnTheMainScreenWithAStoredToken()
        {
            using var app = new TestApp();
            // The token is saved before Start, as an earlier run would leave it.
            app.Store(() => Configuration.AuthenticationToken = "stored");

            app.Start();

            Assert.IsType<MainPage>(Assert.Single(app.Stack));
        }

        [Fact]
        public void LoginAsksForTheMissingField()
        {
            using var app = new TestApp().Start();

            Assert.Contains("Username is empty!", app.Do("tap btnLogin"));
            app.Do("type enLogin someone@example.com");
            Assert.Contains("Password is empty!", app.Do("tap btnLogin"));
        }
    }
}
