/*
 * Sets IsCanceled on the PrinterUpdateItem passed as the command parameter; CanExecute always
 * returns true, and a parameter of any other type makes the cast throw.
 */
using System;
using System.Windows.Input;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Commands
{
    class CancelDownloadUPGCommand : ICommand
    {
        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            PrinterUpdateItem pui = (PrinterUpdateItem)parameter;
            pui.IsCanceled = true;
        }

        #endregion
    }
}
