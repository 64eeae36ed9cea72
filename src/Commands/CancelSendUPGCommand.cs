namespace Telnedex.GUI.Apps.TelnedexUpdater.Commands
{
    /// <summary>
    /// Raises the item's IsCanceled as CancelDownloadUPGCommand does; UpdatePrinter then cancels
    /// the send.
    /// </summary>
    class CancelSendUPGCommand : CancelDownloadUPGCommand
    {
    }
}
