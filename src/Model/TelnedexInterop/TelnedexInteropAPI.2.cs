namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.TelnedexInterop
{
    using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;
    using Telnedex.Insight.Interop;
    using System.Diagnostics;   // for Trace

    /// <summary>
    /// Class TelnedexInteropAPI attempts to abstract some of the details of interacting with 
    /// the TelnedexInterop _telnedexInteropAPI at implements the Updater's sendUPG encountered with st[r]ata.
    /// </summary>
    public static class TelnedexInteropAPI
    {

        /// <summary>
        /// Fetched once in the static constructor and shared by every call. An exception there
        /// surfaces as TypeInitializationException on the first use of the class.
        /// </summary>
        public static IInsightJob apiJob; // no need to re-create this since it's static

        static TelnedexInteropAPI()
        {
            apiJob = InsightAPI.API.Job; // initialize once
        }

        /// <summary>
        /// Upgrades a printer
        /// </summary>
        public static bool sendUPG( PrinterUpdateItem printerUpdateItem )
        {
            string pName = printerUpdateItem.StatusItem.Printer.Name;


            // A running job makes this return false without starting a send.
            if( apiJob.IsBusy() )
            {

                // This should only happen if someone is running Tune 
                // at the same time as the Updater.
                Trace.WriteLine( "### Sorry Admindll is busy now.  Please try again later." );

                return false;
            }

            // Returns true as soon as the send has started; true does not mean the printer
            // received the file.
            apiJob.SendUPGAsync( printerUpdateItem.StatusItem.Printer.IPAddress,
                                 printerUpdateItem.StatusItem.Printer.Name, 
                                 printerUpdateItem.UpgSavePath ); // *** end apiJob.SendUPGAsync


            return true;

        }// ****** end sendUPG ******

        /// <summary>
        /// Cancels an active operation.
        /// </summary>
        public static void CancelAsync()
        {
            Trace.WriteLine( "### TelnedexInteropAPI - CancelAsync - Is API busy?  " + apiJob.IsBusy() );
            // Cancels only while a job is running, so calling this when idle does nothing.
            if( apiJob.IsBusy() )
            {
                apiJob.CancelAsync();
            }
        }// ****** end CancelAsync ******

        /// <summary>
        /// Gets the admin password of a printer.
        /// </summary>
        public static string GetPassword(PrinterUpdateItem printerUpdateItem)
        {
            return apiJob.GetAdminPassword( printerUpdateItem.StatusItem.Printer.Name );
        }// ***** end GetPassword ******        

        /// <summary>
        /// Gets access to updater password stored in admindll.
        /// </summary>
        public static string GetUpdatePassword()
        {
            return apiJob.GetUpdatePassword();
        }// ***** end GetUpdatePassword ******


    }// ****** end class TelnedexInteropAPI ******

}// ****** end namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.TelnedexInterop
