namespace Telnedex.GUI.Apps.TelnedexUpdater.Commands
{
    using System;
    using System.Diagnostics;
    using System.Windows.Input;
    using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;

    /// <summary>
    /// This command is responsible for displaying release notes for a system
    /// based on whether it has been updated.
    /// </summary>
    class ReleaseNotesCommand : ICommand
    {
        public ReleaseNotesCommand()
        {
        }

        public bool CanExecute( object parameter )
        {
            return true;
        }

        public event EventHandler CanExecuteChanged = delegate { };

        public void Execute( object parameter )
        {
            // Throws InvalidCastException unless the parameter is a PrinterUpdateItem. A null
            // parameter casts, then fails on ReportData.
            PrinterUpdateItem printerUpdateItem = (PrinterUpdateItem)parameter;

            // Marked before the browser opens, so the view is recorded and reported even if
            // Process.Start throws.
            printerUpdateItem.ReportData.ReleaseNotesViewed = "1";

            printerUpdateItem.SendReport = true;

            string url = printerUpdateItem.ReleaseNotesURL;

            // Opens the URL with the shell's default handler for it.
            System.Diagnostics.Process.Start( new ProcessStartInfo( url ) ); // ver 4.0 way
        }

    }// ****** end class ReleaseNotesCommand ******

}// ****** end namespace Telnedex.GUI.Apps.TelnedexUpdater.Commands
