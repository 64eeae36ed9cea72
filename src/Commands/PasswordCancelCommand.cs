namespace Telnedex.GUI.Apps.TelnedexUpdater.Commands
{
    /// <summary>
    /// Raises the item's IsCanceled as CancelDownloadUPGCommand does; UpdatePrinter then ends the
    /// attempt that waits for the password.
    /// </summary>
    class PasswordCancelCommand : CancelDownloadUPGCommand
    {
    }
}
