/*
 * Base for the view models: bindable IsBusy, Error and ShowError, a shared change-notification
 * helper, and the dialog service when one is supplied.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;

namespace syverel.ViewModel
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null when the parameterless constructor is used, so subclasses built that way must not
        /// show dialogs.
        /// </summary>
        protected readonly IUserDialogs Dialogs;

        bool isBusy;
        string error;
        bool showError;

        public BaseViewModel()
        {
        }

        public BaseViewModel(IUserDialogs dialogs)
        {
            Dialogs = dialogs;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        public string Error
        {
            get => error;
            set => SetProperty(ref error, value);
        }

        public bool ShowError
        {
            get => showError;
            set => SetProperty(ref showError, value);
        }

        /// <summary>
        /// Set by tests that run a view model without navigation.
        /// </summary>
        public bool IsTest { get; set; }

        /// <summary>
        /// Stores the value and raises PropertyChanged only when it differs. Setting IsBusy to true
        /// twice raises one event. The return value tells the caller whether anything changed.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Called directly for computed properties, such as ReadyForTesting and
        /// ThereAreCurrentTests, which have no field to set.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
