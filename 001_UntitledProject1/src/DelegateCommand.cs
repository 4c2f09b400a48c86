/*
 * Adapts a parameterless callback to WPF's ICommand so controls can run it; the IsEnabled flag
 * answers CanExecute and announces each change through CanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace UntitledProject1 {
    /// <summary>
    /// This class is used to encapsulate command functionality.
    /// </summary>
    public sealed class DelegateCommand : ICommand {
        public delegate void SimpleEventHandler();

        private SimpleEventHandler handler;
        private bool isEnabled = true;

        public DelegateCommand(SimpleEventHandler handler) {
            this.handler = handler;
        }

        /// <summary>
        /// The command parameter is ignored; the stored callback runs as given.
        /// </summary>
        void ICommand.Execute(object arg){              
            handler();
        }

        bool ICommand.CanExecute(object arg) { return IsEnabled; }

        public event EventHandler CanExecuteChanged;

        public bool IsEnabled { 
            get{return isEnabled;} 
            set{
                // Raised on every set, even an unchanged value, so bound controls re-query
                // CanExecute.
                isEnabled = value; OnCanExecuteChanged();
            } 
        }

        private void OnCanExecuteChanged() {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }
    }
}
