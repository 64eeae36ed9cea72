/*
 * Wraps one shared Insight job so the updater can send an upgrade file to a printer, cancel a
 * running send, and read admin and update passwords. Sending and cancelling first check whether
 * that job is busy.
 */
using Telnedex.Insight.Interop;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.TelnedexInterop
{
    using Model.Update;
    using System.Diagnostics;

    public static class TelnedexInteropAPI
    {
        public static IInsightJob apiJob = InsightAPI.API.Job;

        public static bool sendUPG(PrinterUpdateItem printerUpdateItem)
        {
            var printerName = printerUpdateItem.StatusItem.Printer.Name;

            // A busy job makes this return false without queuing anything, so the caller must
            // retry later.
            if (apiJob.IsBusy())
            {
                Trace.WriteLine("### Sorry Admindll is busy now.  Please try again later.");
                return false;
            }

            apiJob.SendUPGAsync(printerUpdateItem.StatusItem.Printer.IPAddress, printerUpdateItem.StatusItem.Printer.Name, printerUpdateItem.UpgSavePath);
            // True only means the asynchronous send was started, not that it finished.
            return true;
        }
        public static void CancelAsync()
        {
            Trace.WriteLine("### TelnedexInteropAPI - CancelAsync - Is API busy?  " + apiJob.IsBusy().ToString());
            if (apiJob.IsBusy())
            {
                apiJob.CancelAsync();
            }
        }

        public static string GetPassword(PrinterUpdateItem printerUpdateItem)
        {
            // The admin password is looked up by printer name.
            return apiJob.GetAdminPassword(printerUpdateItem.StatusItem.Printer.Name);
        }

        public static string GetUpdatePassword()
        {
            return apiJob.GetUpdatePassword();
        }
    }
}
