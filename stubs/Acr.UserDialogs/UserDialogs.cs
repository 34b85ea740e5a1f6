// Stand-in for Acr.UserDialogs: an alert is handed on to the page on screen, which shows it.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new PageDialogs();

        class PageDialogs : IUserDialogs
        {
            public Task AlertAsync(string message, string title = null, string okText = null)
                => Application.Current.MainPage.DisplayAlert(title, message, okText ?? "OK");
        }
    }
}
