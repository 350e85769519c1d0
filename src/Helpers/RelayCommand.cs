/*
 * Wraps a delegate pair as a WPF ICommand: Execute calls the action and CanExecute consults the
 * optional predicate. CanExecuteChanged is raised only when a caller invokes
 * RaiseCanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace ElmeZa.UI.Helpers
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// With no predicate the command is always enabled.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
        public void Execute(object parameter) => _execute(parameter);

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
