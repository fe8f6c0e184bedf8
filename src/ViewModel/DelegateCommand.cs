/*
 * Adapts a predicate and an action to WPF's ICommand so view-model methods can be bound to
 * controls. A null predicate leaves the command enabled, and Execute passes its parameter straight
 * to the action.
 */
using System;
using System.Linq;
using System.Windows.Input;

namespace EvmeFen.License.UI.ViewModel
{
    public class DelegateCommand : ICommand
    {
        #region Private Properties - All Commands
        Predicate<object> canExecute;
        Action<object> execute;
        #endregion

        #region Constructor
        public DelegateCommand
            (Predicate<object> _canexecute, Action<object> _execute)
            : this()
        {
            canExecute = _canexecute;
            execute = _execute;
        }
        public DelegateCommand()
        {
        }
        #endregion

        #region ICommand Members
        public bool CanExecute(object parameter)
        {
            if (canExecute == null)
                return true;
            return canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged;

        #endregion

        /// <summary>
        /// Does not consult CanExecute itself; a bound control checks that before invoking.
        /// </summary>
        public void Execute(object parameter)
        {
            // Actual Command execution method invoked from command handler
            execute(parameter);
        }
    }
}
