/*
 * Commands that await a Task-returning delegate. A bound control reaches them through
 * ICommand.Execute, which is async void, so the control neither waits for the work nor sees its
 * exceptions. Code that must await the work or observe failures calls ExecuteAsync instead.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace syverel.ViewModel
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
        bool CanExecute();
    }

    public interface IAsyncCommand<T> : ICommand
    {
        Task ExecuteAsync(T parameter);
        bool CanExecute(T parameter);
    }

    /// <summary>
    /// A command that runs a Task.
    /// </summary>
    public class AsyncCommand : IAsyncCommand
    {
        readonly Func<Task> execute;
        readonly Func<bool> canExecute;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute()
        {
            // A null predicate means the command can always run.
            return canExecute?.Invoke() ?? true;
        }

        public async Task ExecuteAsync()
        {
            // The predicate is checked again here, so a direct ExecuteAsync call respects it too.
            // Nothing blocks a second call while the first is still running.
            if (CanExecute())
                await execute();
        }

        /// <summary>
        /// Owners must call this whenever state read by the predicate changes;
        /// StartTestingViewModel does so from its setters.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter) => CanExecute();

        async void ICommand.Execute(object parameter) => await ExecuteAsync();
    }

    public class AsyncCommand<T> : IAsyncCommand<T>
    {
        readonly Func<T, Task> execute;
        readonly Func<T, bool> canExecute;

        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Handlers are discarded here, so a bound control checks CanExecute only once and never
        /// again.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(T parameter)
        {
            return canExecute?.Invoke(parameter) ?? true;
        }

        public async Task ExecuteAsync(T parameter)
        {
            if (CanExecute(parameter))
                await execute(parameter);
        }

        /// <summary>
        /// A parameter of another type throws InvalidCastException.
        /// </summary>
        bool ICommand.CanExecute(object parameter) => CanExecute((T)parameter);

        async void ICommand.Execute(object parameter) => await ExecuteAsync((T)parameter);
    }
}
