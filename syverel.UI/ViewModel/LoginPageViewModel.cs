/*
 * Signs a user in from the login form. Login checks for empty fields, calls the backend through
 * the injected connector, and rejects affiliations outside the allowed set. If the user name
 * differs from the stored one, it reinitializes the local database. It then saves the token and
 * user name in Configuration, pushes MainPage and removes LoginPage from the navigation stack.
 * Failures are not thrown to the caller; they are shown through the inherited Error and ShowError
 * pair, and IsBusy covers the whole call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using syverel.UI;
using syverel.UI.Model.DTO;
using syverel.UI.Model.Repository;
using syverel.UI.Pages;
using syverel.UI.Resx;
using syverel.UI.Services;
using Xamarin.Forms;

namespace syverel.ViewModel
{
    public class LoginPageViewModel : BaseViewModel
    {
        private static readonly string TAG = "LoginVM";
        private string username;
        private string password;

        private BackendConnector _bcn;

        public IAsyncCommand LoginCommand { get; }

        public string UserName
        {
            get { return username; }
            set
            {
                SetProperty(ref username, value);
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                SetProperty(ref password, value);
            }
        }

        public BackendConnector bcn
        {
            get
            {
                return _bcn;
            }
            set
            {
                SetProperty(ref _bcn, value);
            }
        }

        /// <summary>
        /// Leaves LoginCommand null and bcn unset; only the two-argument constructor wires the
        /// command.
        /// </summary>
        public LoginPageViewModel()
        {
        }

        public LoginPageViewModel(IUserDialogs dialogs, BackendConnector bcn) : base(dialogs)
        {
            // Starts with no message and the error display hidden, which matches the state Login
            // resets to on each attempt.
            this.Error = "";
            this.ShowError = false;
            this.bcn = bcn;


            // CanExecuteSubmit reports false while IsBusy is true, and Login holds IsBusy for the
            // backend call.
            LoginCommand = new AsyncCommand(Login, CanExecuteSubmit);
        }

        private bool CanExecuteSubmit()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Stops at the first empty field and keeps the previous token. Only a BackendException is
        /// turned into a message; any other exception leaves the method, although the finally block
        /// still clears IsBusy.
        /// </summary>
        public async Task Login()
        {

            Util.Log.Debug(TAG, "btnLogin Start");
            Error = "";
            ShowError = false;
            // The user name is checked first, so when both fields are empty only the user-name
            // message shows.
            if (string.IsNullOrEmpty(UserName))
            {
                Error = AppResources.LOGINPAGE_EMPTY_USERNAME_VALIDATION;
                ShowError = true;

                return;
            }
            if (string.IsNullOrEmpty(Password))
            {
                Error = AppResources.LOGINPAGE_EMPTY_PASSWORD_VALIDATION;
                ShowError = true;

                return;
            }

            try
            {
                IsBusy = true;
                var authResponse = await bcn.Login(new AuthenticateRequest() { Login = UserName, Password = Password });

                // The affiliation gate applies only when the response has Success, a token and
                // metadata. Only "ralsarex" and "syverel" pass; "manufacturer" is already
                // excluded by the second test. The thrown 401 is caught below.
                if (authResponse.Success && !string.IsNullOrEmpty(authResponse.Token) && authResponse.MetaData != null)
                {
                    if(authResponse.MetaData.Affiliation == "manufacturer" || (authResponse.MetaData.Affiliation != "ralsarex" && authResponse.MetaData.Affiliation != "syverel"))
                    {
                        throw new BackendException("Manufacturer with no access")
                        {
                            HTTPStatusCode = 401
                        };
                    }
                }
                
                Util.Log.Debug(TAG, "Login OK Token: <redacted>");
                Util.Log.Debug(TAG, "Login OK Name : " + UserName);
                Util.Log.Debug(TAG, "Login OK Perm : " + authResponse.Permissions);
                //if different user, delete database

                if(!(Configuration.LoggedInUser?.Equals(UserName) ?? false))
                {
                    Repository.InitializeDatabase(true);
                }

                // These are saved only after the database decision, so the comparison above still
                // sees the previous user.
                Configuration.AuthenticationToken = authResponse.Token;
                Configuration.LoggedInUser = UserName;
                Util.Log.Debug(TAG, "Popping login page");

                // Cleared before navigation; the finally block clears it again on every path,
                // including the error path.
                IsBusy = false;

                // With IsTest set, the token and user are still stored, but no page is pushed or
                // removed.
                if(!IsTest){ 
                    await App.Navigation.PushAsync(new MainPage(), false);

                    // The login page is removed only after MainPage is pushed, so Back from
                    // MainPage does not lead to it.
                    var loginPage = App.Navigation.NavigationStack.OfType<LoginPage>().FirstOrDefault();
                    App.Navigation.RemovePage(loginPage);
                }



            }
            catch (BackendException e)
            {
                Util.Log.Debug(TAG, "btnLogin Exception");

                // The 401 covers both refused credentials and the affiliation rejection thrown
                // above, so both show the same invalid-credentials text.
                if (e.HTTPStatusCode == 401)
                {
                    Error = AppResources.LOGINPAGE_INVALID_CREDENTIALS;
                }
                else
                {
                    // Any other status shows the exception text, with a fixed fallback when the
                    // message is null.
                    Error = e.Message ?? "Unknown error";
                }
                ShowError = true;

                return;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
