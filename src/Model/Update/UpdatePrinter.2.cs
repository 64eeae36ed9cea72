/*
 * Runs one update attempt for one printer as a chain of events. The authentication and password
 * checks set UpdateStateManager states, and each state change drives the next step:
 * ReadyForUpgrade starts the download, UpgDownloaded starts the send to the printer, and the
 * canceled states stop whichever step is running. Download and send results come back through
 * handlers hooked to DownloadUpgrade and to the static TelnedexInteropAPI.apiJob. The ending paths
 * unhook those handlers and set AttemptCompleted, whose notification lets the owning command
 * accept a new attempt.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

using Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.TelnedexInterop;
using Telnedex.GUI.Apps.TelnedexUpdater.Events;
using Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources;
using System.Diagnostics;

using Telnedex.Insight.Interop;
using Telnedex.GUI.Apps.TelnedexUpdater.View.Dialogs;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.Update

{
    class UpdatePrinter : INotifyPropertyChanged
    {
        #region Fields & Constants

        PrinterUpdateItem pui;
        DownloadUpgrade downloadUpgradeItem;

        /// <summary>
        /// Central class of the state manager used to determine the current state of an update for the system
        /// </summary>
        UpdateStateManager StateManager;
        /// <summary>
        /// A copy of the manager's state, updated in OnStateManagerChangedHandler and published
        /// through PropertyChanged.
        /// </summary>
        UpdateState currentUpdateState;

        const string CurrentUpdateStatePropertyName = "CurrentUpdateState";

        const string IsCanceledPropertyName = "IsCanceled";

        /// <summary>
        /// Set when the printer item reports a cancel. The handlers check it so that a late
        /// download or send result does not move the process forward.
        /// </summary>
        bool isCanceled;
        bool attemptCompleted;

        const string AttemptCompletedPropertyName = "AttemptCompleted";


        #endregion

        public UpdatePrinter(PrinterUpdateItem printerUpdateItem)
        {
            IsCanceled = false;
            // Each cycle starts with the PrinterUpdateItem so it must be present for this to work
           pui = printerUpdateItem;
           AttemptCompleted = false;

           if (pui != null)
           {
               pui.DownloadError = false;
               pui.SendUPGError = false;

           }
            // Each attempt gets a new state manager, so no state carries over from an earlier
            // attempt.
            StateManager = new UpdateStateManager();
            StateManager.StateChanged += OnStateManagerChangedHandler;            

            pui = printerUpdateItem;
            pui.PropertyChanged += OnPrinterItemPropertyChangedHandler;

            downloadUpgradeItem = new DownloadUpgrade();
            // Download progress and send progress both go to the same printer item handler, so one
            // progress value shows the download and then the send.
            downloadUpgradeItem.ProgressChanged += pui.OnDownloadProgressChangedHandler;
            downloadUpgradeItem.PropertyChanged += OnDownloadPropertyChangedHandler;


            // apiJob is static and shared, so these subscriptions outlive this object unless
            // ResetUpdateProcess or the success branch removes them.
            TelnedexInteropAPI.apiJob.AdminProgressChanged += pui.OnDownloadProgressChangedHandler;
            TelnedexInteropAPI.apiJob.SendUPGCompleted += OnSendUPGCompletedHandler;

        }

        /// <summary>
        /// This function starts the update process.
        /// </summary>
        public void newStartUpdateProcess()
        {
            CheckAuthentication();
        }


        #region Check lists
        private void CheckAuthentication()
        {

  
            // Authentication is only queried once per printer item; after SystemAuthenticated is
            // set, later attempts go straight to the password check.
            if( !pui.SystemAuthenticated) 
            {
                                
                // Check if the printer is authenticated for an update
                pui.AuthenticationResult = AuthenticateSerial.AuthenticateBySerialNumber(pui);

                // Only an exact "OK" result is recorded in the report as authenticated.
                if (pui.AuthenticationResult=="OK")
                {
                    pui.SystemAuthenticated = true;
                    pui.ReportData.Authenticated = "1";
                    CheckPassword();
                }
                else if (pui.AuthenticationResult.Contains("Reason 6") || pui.RequiresAuthentication )
                {
                    // Printer has an issue or does not have a contract
                    StateManager.AuthenticationFailed();
                    ResetUpdateProcess();
                    pui.UpdateButtonEnabled = false;
                }
                else
                {
                    // Any other result, for example one without "Reason 6" for a printer that does
                    // not require authentication, still lets the update continue, but
                    // ReportData.Authenticated is left unchanged.
                    pui.SystemAuthenticated = true;
                    CheckPassword();
                }

            }
            else
            {
                pui.SystemAuthenticated = true;
                CheckPassword();

            }
        }

        public void CheckPassword()
        {
            Trace.WriteLine(string.Format("*** UpdatePrinter - Checking password..."));

            // An empty password from the API, or one already accepted, goes straight to
            // ReadyForUpgrade. Otherwise NeedsPassword holds the process until
            // OnPrinterItemPropertyChangedHandler sees PasswordOK.
            if ((TelnedexInteropAPI.GetPassword(pui) == "") || pui.PasswordOK )
            {
                StateManager.ReadyForUpgrade();
            }
            else
            {
                StateManager.NeedsPassword();
            }
        }
        #endregion


        public void DownloadUPG()
        {
            // After a download error the attempt stops here; the constructor clears the flag so
            // the next attempt can try again.
            if (!pui.DownloadError)
            {
                Trace.WriteLine(string.Format("***  Start Downloading UPG.  Current system:  {0}", pui.StatusItem.Printer.Name));

                StateManager.StartDownload();

                downloadUpgradeItem.DownloadUpgFile(pui.NewVersionUpgURL, pui.UpgSavePath);

                // AlreadyDownloaded is read as soon as DownloadUpgFile returns; only a real
                // transfer adds to the report's download count.
                if (!downloadUpgradeItem.AlreadyDownloaded)
                {
                    // Only count downloads that are real - not already downloaded
                    pui.ReportData.DownloadAttempts += 1;
                }
            }

        }

        private void CancelDownloadUPG()
        {
            Trace.WriteLine(string.Format("***  Cancel Downloading UPG.  Current system:  {0}", pui.StatusItem.Printer.Name));

            // download cancel event triggers a reset in the download complete handler
            downloadUpgradeItem.CancelDownload();
            ResetUpdateProcess();

        }

        private void SendUPG()
        {
            Trace.WriteLine(string.Format("***  Start Sending UPG.  Current system:  {0}",pui.StatusItem.Printer.Name));
            
            // Only works for systems that need an upgrade
            if (File.Exists(pui.UpgSavePath) && (pui.StatusItem.StatusString == "Upgrade"))
            {
                // A false return means the send did not start, so no completion event is awaited
                // and the attempt ends now.
                if (TelnedexInteropAPI.sendUPG(pui) == false)
                {
                    ResetUpdateProcess();
                    return;
                }

                // Entering the sending state here lets a cancel be sent to CancelSendUPG; the
                // result arrives in OnSendUPGCompletedHandler.
                StateManager.StartSendUPG();
                pui.ReportData.UpgSendAttempts += 1;
            }
            else
            {
                Trace.WriteLine("*** UPG not sent. ***");
                ResetUpdateProcess();
            }
        }


        private void CancelSendUPG()
        {
            Trace.WriteLine(string.Format("***  Cancel Sending UPG.  Current system:  {0}", pui.StatusItem.Printer.Name));
            // The reset right after this removes the completion handler, so a canceled send's
            // result does not reach this object.
            TelnedexInteropAPI.apiJob.CancelAsync();
            ResetUpdateProcess();
        }

        /// <summary>
        /// Sets the IsUpdating property of the associated UpdateCommand to false which allows a new command to be assigned to the sender
        /// It also gives the progress bar a chance to finish its animation
        /// </summary>
        private void ResetUpdateProcess()
        {
            
            Trace.WriteLine("*** Resetting Update Process...");

            // Keeps AuthenticationFailed in place instead of replacing it with ReadyForUpgrade.
            if (StateManager.CurrentUpdateState != UpdateState.AuthenticationFailed)
            {
                StateManager.ReadyForUpgrade();
            }

            // Handlers are removed before AttemptCompleted is set, so events from the shared job
            // or the download object after this point do not reach a finished attempt.
            pui.PropertyChanged -= OnPrinterItemPropertyChangedHandler;
            StateManager.StateChanged -= OnStateManagerChangedHandler;
            
            downloadUpgradeItem.ProgressChanged -= pui.OnDownloadProgressChangedHandler;
            downloadUpgradeItem.PropertyChanged -= OnDownloadPropertyChangedHandler;

            TelnedexInteropAPI.apiJob.AdminProgressChanged -= pui.OnDownloadProgressChangedHandler;
            TelnedexInteropAPI.apiJob.SendUPGCompleted -= OnSendUPGCompletedHandler;
            
            pui.ProgressPercentage = 0;
            pui.IsCanceled = false;

            // Set after the unhooking; the command watches this property to clear IsUpdating and
            // enable the button again.
            AttemptCompleted = true;
            IsCanceled = false;

        }


        #region Event Handlers

        /// <summary>
        /// UpdateState property of the printer item changed handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnStateManagerChangedHandler(Object sender, StateManagerEventArgs e)
        {
            this.CurrentUpdateState = e.State;
            // The state is mirrored to the printer item so the list entry can show it.
            pui.CurrentUpdateState = e.State;

            // For example, when the password is accepted, ReadyForUpgrade starts DownloadUPG,
            // DownloadComplete leads to UpgDownloaded, and UpgDownloaded calls SendUPG. The cancel
            // and error checks stop a reset's ReadyForUpgrade from starting another download.
            if ((e.State == UpdateState.ReadyForUpgrade) && !IsCanceled && !pui.DownloadError && !pui.SendUPGError)
            {
                DownloadUPG();
            }
            else if ((e.State == UpdateState.UpgDownloaded) && !IsCanceled && !pui.SendUPGError)
            {
                SendUPG();
            }
            else if (e.State == UpdateState.SendUPGCanceled)
            {
                CancelSendUPG();
            }
            else if (e.State == UpdateState.DownloadUPGCanceled)
            {
                CancelDownloadUPG();
            }
        }


        public void OnDownloadPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DownloadComplete")
            {
                // continue with next step
                if (!IsCanceled)
                {
                    // Progress is cleared so the send starts its display from zero.
                    pui.ProgressPercentage = 0;
                    StateManager.UpgDownloaded();
                }

            }
            else if (e.PropertyName == "DownloadCanceled")
            {
                // stop the process
                ResetUpdateProcess();
            }
            else if (e.PropertyName == "DownloadError")
            {
                pui.DownloadError = true;
                ResetUpdateProcess();
            }
            else if (e.PropertyName == "DownloadDuration")
            {
                // collect reporting data
                pui.ReportData.DownloadDuration = downloadUpgradeItem.DownloadDuration;
                // A positive duration is taken to mean the download finished, and the report marks
                // it complete.
                if (pui.ReportData.DownloadDuration > 0)
                {
                    pui.ReportData.DownloadComplete = "1";
                }
            }
            else if (e.PropertyName == "AlreadyDownloaded")
            {
                // wants to skip forward
                pui.ProgressPercentage = 0;
                // A file already on disk skips straight to the send, the same way a finished
                // download does.
                StateManager.UpgDownloaded();
            }

        }


        public void OnSendUPGCompletedHandler(object sender, SendUPGCompletedEventArgs e)
        {
            // A non-empty CmdResult means the send failed, unless the user canceled; a canceled
            // send ends through the next branch without marking an error.
            if ((e.CmdResult.Length > 0) && (!IsCanceled))
            {
                pui.SendUPGError = true;
                // there was an error
                ResetUpdateProcess();
            }
            else if (IsCanceled)
            {
                ResetUpdateProcess();
            }
            else
            {
                // success

                pui.ProgressPercentage = 0;

                // Used to display message in button while updated version reads
                pui.UpdateComplete = true;

                // Unhooks the same handlers as ResetUpdateProcess but does not call
                // ReadyForUpgrade, so the state stays at the one set by SendUPGFinished.
                TelnedexInteropAPI.apiJob.AdminProgressChanged -= pui.OnDownloadProgressChangedHandler;
                TelnedexInteropAPI.apiJob.SendUPGCompleted -= OnSendUPGCompletedHandler;
                pui.PropertyChanged -= OnPrinterItemPropertyChangedHandler;
                downloadUpgradeItem.ProgressChanged -= pui.OnDownloadProgressChangedHandler;
                downloadUpgradeItem.PropertyChanged -= OnDownloadPropertyChangedHandler;

                StateManager.SendUPGFinished();
                AttemptCompleted = true;
                // Disabling the button stops a second update of the same printer.
                pui.UpdateButtonEnabled = false;

                pui.ReportData.UpgSentToSystem = "1";

                Trace.WriteLine("*** Send UPG Completed ***");
            }
        }

     


        public void OnPrinterItemPropertyChangedHandler(Object sender, PropertyChangedEventArgs e)
        {
            // The password dialog sets PasswordOK; it only counts while the process is waiting in
            // NeedsPassword.
            if ((e.PropertyName == "PasswordOK") && (StateManager.CurrentUpdateState == UpdateState.NeedsPassword) && pui.PasswordOK)
            {
                // password was locked in by the dialog change
                StateManager.ReadyForUpgrade();
            }
            else if ((e.PropertyName == IsCanceledPropertyName) && (pui.IsCanceled))
            {
                // this function is called back from the system item in the system(s) list
                IsCanceled = true;

                // The cancel depends on the current state. While downloading or sending, the new
                // state is handled by CancelDownloadUPG or CancelSendUPG in
                // OnStateManagerChangedHandler. In any other state, the attempt is reset at once.
                if (StateManager.CurrentUpdateState == UpdateState.IsDownloadingUPG)
                {
                    StateManager.DownloadUPGCanceled();
                }
                else if (StateManager.CurrentUpdateState == UpdateState.IsSendingUPGToSystem)
                {
                    StateManager.SendUPGCanceled();
                }
                else
                {
                    // in all other situations a cancel is a complete reset of the process
                    ResetUpdateProcess();
                }
            }

        }

        #endregion
        #region Properties
        public UpdateState CurrentUpdateState
        {
            get
            {
                return currentUpdateState;
            }
            set
            {
                // Notifies only on a real change, so setting the same value twice raises
                // PropertyChanged once.
                if (currentUpdateState != value)
                {
                    currentUpdateState = value;
                    OnPropertyChanged(UpdatePrinter.CurrentUpdateStatePropertyName);
                }
            }
        }

        public bool IsCanceled
        {
            get
            {
                return isCanceled;
            }
            set
            {
                if (isCanceled != value)
                {
                    isCanceled = value;
                    OnPropertyChanged(UpdatePrinter.IsCanceledPropertyName);
                }
            }
        }

        public bool AttemptCompleted
        {
            get
            {
                return attemptCompleted;
            }
            set
            {
                if (attemptCompleted != value)
                {
                    attemptCompleted = value;
                    OnPropertyChanged(UpdatePrinter.AttemptCompletedPropertyName);
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// The empty delegate lets OnPropertyChanged raise the event without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        void OnPropertyChanged(string prop)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        #endregion

    }
}
