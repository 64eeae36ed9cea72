/*
 * Starts a process for the BasicURL of the PrinterUpdateItem passed as the command parameter. The
 * command is always executable.
 */
namespace Telnedex.GUI.Apps.TelnedexUpdater.Commands
{
    using System;
    using System.Diagnostics;
    using System.Windows.Input;
    using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;

    /// <summary>
    /// Opens the printer's basic URL from the version table.
    /// </summary>
    class BasicURLCommand : ICommand
    {
        public bool CanExecute( object parameter )
        {
            return true;
        }

        public event EventHandler CanExecuteChanged = delegate { };

        public void Execute( object parameter )
        {
            // Any other parameter type throws InvalidCastException. Null passes the cast, then
            // fails when BasicURL is read.
            PrinterUpdateItem printerUpdateItem = (PrinterUpdateItem)parameter;

            Process.Start( new ProcessStartInfo( printerUpdateItem.BasicURL ) );
        }
    }
}
