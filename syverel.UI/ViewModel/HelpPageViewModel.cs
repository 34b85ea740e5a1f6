/*
 * Backs a pull-to-refresh gesture. RefreshCommand runs Refresh, which raises the Refreshing event
 * for any subscriber and then clears IsRefreshing so the indicator stops. The command is enabled
 * only while the inherited IsBusy flag is false.
 */
using System;
using Acr.UserDialogs;
using System.Threading.Tasks;
using syverel.UI.Services;
using syverel.UI.Model;
using syverel.UI.Extensions;
using Newtonsoft.Json;
using syverel.UI.Model.DTO;
using Newtonsoft.Json.Serialization;
using syverel.UI.Model.Repository;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using static OxyPlot.LineStyle;
using syverel.UI.Pages;

namespace syverel.ViewModel
{
    public class HelpPageViewModel : BaseViewModel
    {
        public IAsyncCommand RefreshCommand { private set; get; }
        private bool isrefreshing;

        public event EventHandler<HelpPageViewModel> Refreshing;

        public bool IsRefreshing
        {
            get { return isrefreshing; }
            set
            {
                base.SetProperty(ref isrefreshing, value);
            }
        }

        public HelpPageViewModel()
        {
            RefreshCommand = new AsyncCommand(Refresh, CanExecuteSubmit);
        }

        private async Task Refresh()
        {
            // The event and the flag reset both run on a thread-pool thread, so handlers cannot
            // assume they are on the UI thread.
            await Task.Run(() =>
            {
                // The sender is null and the view model travels as the event data, so handlers
                // read it from the second parameter.
                Refreshing?.Invoke(null, this);
                IsRefreshing = false;
            });
        }


        private bool CanExecuteSubmit()
        {
            return !IsBusy;
        }
    }
}
