/*
 * ICommand that passes its parameter to the given action. CanExecute always answers true, so
 * CanExecuteChanged is never raised and subscriptions to it are simply dropped.
 */
using System;
using System.Windows.Input;

namespace Selbedex.AdvInstProjectEditor.ViewModel
{
    /// <summary>
    /// Command that runs the given action; always executable.
    /// </summary>
    public class ViewCommand : ICommand
    {
        private Action<object> mExecute;

        public ViewCommand(Action<object> aExecute)
        {
            mExecute = aExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object aParameter)
        {
            return true;
        }

        public void Execute(object aParameter)
        {
            mExecute(aParameter);
        }
    }
}
