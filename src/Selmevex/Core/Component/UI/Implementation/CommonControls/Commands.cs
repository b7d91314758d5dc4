/*
 * Two ICommand implementations for WPF bindings: one runs a given action whatever the parameter,
 * the other removes its parameter from an ObservableCollection.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Selmevex.Core.Component.UI.Implementation.CommonControls
{
    /// <summary>
    /// A command that always can run and runs an action.
    /// </summary>
    public class DumbCommand : ICommand
    {
        private readonly Action action;

        public DumbCommand(Action action)
        {
            this.action = action;
        }

        /// <summary>
        /// CanExecute never changes, so handlers are dropped and the event is never raised.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => action();
    }

    /// <summary>
    /// Removes its parameter from a collection.
    /// </summary>
    public class RemoveCommand<T> : ICommand
    {
        private readonly ObservableCollection<T> items;

        public RemoveCommand(ObservableCollection<T> items)
        {
            this.items = items;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// False for null and for any value that is not a T, so a bound button is disabled until a
        /// T is its parameter.
        /// </summary>
        public bool CanExecute(object parameter) => parameter is T;

        /// <summary>
        /// Removing an item the collection lacks leaves it unchanged.
        /// </summary>
        public void Execute(object parameter) => items.Remove((T)parameter);
    }
}
