using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Windows;
using Telnedex.GUI.Apps.TelnedexUpdater.Events;
using Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction;
using Telnedex.GUI.Apps.TelnedexUpdater.ViewModel;
using Telnedex.ServiceTypes.PrinterStatus;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.Update
{
    /// <summary>
    /// Keys for SoftwareVersionInfo.GetXMLUpdateAttribute. Each one names one attribute of a
    /// version entry in the server's update data.
    /// </summary>
    public enum UpdateAttributes
    {
        NewVersion, ReleaseNotesUrl, NewVersionUpgURL, LocalFileName, RequiresAuthentication, TestMode, Message, Action, BasicURL
        // <con version="3.6" newVersion="03.0.25" localFileName="fdmc-upg_0.15-v03.0.25.tar.gz"  releaseNotesUrl="generictest.html" newVersionUpgURL="Generic" maintenance="none" requiresAuthentication="1" testMode="0" specialMessage="This is a test."/>
    }
 
    /// <summary>
    /// Possible update states
    /// </summary>
    /// 
    public enum UpdateState
    {
        // These are listed in display order
        UpToDate,               // No software needs to be installed on printer.  No button.
        ReadyForUpgrade,        // Ready for upgrade but cannot complete because printer is offline.  Don't show button.
        AuthenticationFailed,   // If the port is secured, district can't get in without a password.  Show field for tech password.  Re-enable download button.
        NeedsPassword,          // If the port is secured, district can't get in without a password.  Show field for tech password.  Re-enable download button.
        IsDownloadingUPG,       // Show progress for file download to local.  Disable button.
        DownloadUPGCanceled,    // The user canceled the download.
        UpgDownloaded,          // Tell user upgrade file download is complete.  Enable button to go send this thing to the printer.
        IsSendingUPGToSystem,   // Tell user process is ongoing.  DISABLE BUTTON, so you can't hit "cancel", during this state.
        SendUPGCanceled,        // Tell user upgrade did not complete.  Maybe dismiss the other window after n seconds? or have another "x"?
        UpgSentToSystem,        // Tell user upgrade is complete.  PUT the button up again, but need to also clean out the bin somehow.
        INITIALIZING,           // Before an update state manager sets its first state.
        NoDownload              // An update is offered, but the table's action comes first: shows SpecialMessage, no download.
    } 

    /// <summary>
    /// This is the model object for Software Updater. It aggregates PrinterStatusItem and adds
    /// all the application-specific functionality. It implements INotifyPropertyChanged
    /// so it can be data-bound to WPF UI controls.  Most of the properties defined here have to do
    /// with the progress of downloading and installing a new software update.
    /// </summary>
    public class PrinterUpdateItem : INotifyPropertyChanged
    {
        #region Instance Variables

        private bool IsOnMaintenance;
        PrinterStatusItem statusItem;

        #endregion
        /// <summary>
        /// Property Changed Event Handler.  Must be public.  Interface implementation.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (e, g) => { };

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="psi">most of the properties in this model are taken from the Printer Status Item.
        /// this is the aggregated printer status item</param>
        /// <param name="versionInfoAvailable">Whether or not we got the version info from the server.</param>
        public PrinterUpdateItem(PrinterStatusItem psi, bool versionInfoAvailable)
        {
            // A failure anywhere in here is only traced, so the item keeps whatever the steps
            // before the failure had set.
            try { 
                // This must come first, because UpdateProperties and the handler hookup below read
                // StatusItem.
                StatusItem = psi;          // this is the printer status item aggregated by this model object.
                
                // initialize properties of the Print System Report data
                ReportData = new UpdateSystemReportData();
                // ReportData must already exist here, because changing TargetVersion runs
                // CompareVersions, which can write ReportData.ToVersion. The "..." placeholder
                // keeps TargetDetermined false until a real value replaces it.
                TargetVersion = "...";
                ReleaseNotesURL = "...";
                newVersionUpgURL = "...";
                RequiresAuthentication = true;
                TestMode = SoftwareVersionInfo.TestMode;
                SpecialMessage = "...";
                // The setter stores only the matched version number, so "..." is kept as "".
                CurrentVersion = "...";

                // This runs before IsOnMaintenance is set below, so the first lookup always uses
                // the normal entries. Several flags it computes, such as UpdateButtonEnabled,
                // SoftwareUpToDate and ReleaseNotesVisibility, are reset by the assignments that
                // follow.
                UpdateProperties();

                // set initial state for update control
                IsInUpgradeState = true;
                PasswordOK = false;
                SystemAuthenticated = false;
                DownloadError = false;
                SendUPGError = false;
                UpdateButtonEnabled = false;
                // CompareVersions offers an upgrade only while this is true.
                SoftwareUpToDate = true;
                SendReport = false;
                AuthenticationResult = "";
                IsOnMaintenance = false;
                // at this point the Release notes are not available.
                ReleaseNotesVisibility = Visibility.Hidden;

                // the status object in this modelobject can be set by the update manager, 
                // so we need a handler for it
                StatusItem.PropertyChanged += OnPrinterStatusChanged;

                //set initial status on the UI
                UpdateProgressStatus = GlobalResources.Resources.NoUpdateInformation;
                UpdateComplete = false;
                // Action starts out null. Unless UpdateProperties already left it empty, this
                // change runs CompareVersions and SetUpdateStatusMessage, which can replace the
                // message set just above.
                Action = "";
                BasicURL = "";
                // do we need to put this item in maintenance mode?
                if (versionInfoAvailable && AuthenticateSerial.GetIsOnMaintenance(psi.Printer.Gender.GenderShortString, psi.CurrentControllerVersion, psi.Printer.SerialNumber) == "OK")
                {
                    // This takes effect from the next UpdateProperties call, because the lookups
                    // above already ran with it false. It is checked only when the server's
                    // version info was obtained.
                    IsOnMaintenance = true;
                }
            }
            catch(Exception x)
            {
                Trace.WriteLine(String.Format("*** Exception in PrinterUpdateItem:  {0}***", x.ToString()));
            }
        }

        /// <summary>
        /// Update our proerties based on new information from the system
        /// </summary>
        void UpdateProperties()
        {
            // take care of Update Button state.  Only enabled if we're ready to transfer/run the upg file
            if (StatusItem.StatusString == "Upgrade" && !UpdateComplete)
            {
                // The button is enabled only while the printer reports "Upgrade" and this item has
                // not finished an update.
                UpdateButtonEnabled = true;
            }
            else
            {
                UpdateButtonEnabled = false;
            }

            // TargetDetermined's setter only raises the notification; its getter already returns
            // true for offline systems.
            if(StatusItem.StatusString == "Offline")
            {
                // we don't need version info for offline systems.
                TargetDetermined = true;
            }

            // The lookups need a known, non-offline status, a controller version and the server's
            // version info. Otherwise the previous values stay.
            try
            {
                // make sure we don't bomb
                if (StatusItem.StatusString != "Offline" && StatusItem.StatusString != "..." && StatusItem.CurrentControllerVersion != "" && SoftwareVersionInfo.VersionInfoAvailable)
                {
                    // store values in local copies
                    // by default normal update messages appear.  If we are in maintenance then maint messages will be used.
                    CurrentVersion = StatusItem.CurrentControllerVersion;    //v18.series type printers show the controller version as name+controller version.
                    // so we need to parse the controller version out of that.
                    string matchVersion = "v" + CurrentVersion;

                    // This checks the parsed version, which can be empty even when the controller
                    // string is not. "2.14.17 Controller Version" gives CurrentVersion "2.14" and
                    // the lookup key "v2.14".
                    if (CurrentVersion != "")
                    {
                        SpecialMessage = SoftwareVersionInfo.GetXMLUpdateAttribute(StatusItem.Printer.Gender.Type.ToString(), matchVersion, UpdateAttributes.Message, IsOnMaintenance);
                        if (specialMessage == "SpecialUpdate")
                        {
                            // this is special and needs to be shown no matter what.
                            IsOnMaintenance = false;
                            // A "SpecialUpdate" message switches maintenance mode off for good,
                            // since only the constructor sets it to true. The message is then read
                            // again from the normal entries.
                            SpecialMessage = SoftwareVersionInfo.GetXMLUpdateAttribute(StatusItem.Printer.Gender.Type.ToString(), matchVersion, UpdateAttributes.Message, IsOnMaintenance);
                        }
                        // Its setter runs CompareVersions with the Action from the previous
                        // lookup. The Action assignment below runs it again only if Action
                        // changes.
                        TargetVersion = SoftwareVersionInfo.GetXMLUpdateAttribute(StatusItem.Printer.Gender.Type.ToString(), matchVersion, UpdateAttributes.NewVersion, IsOnMaintenance);
                        // An empty attribute leaves only the server base here, which the
                        // visibility check below treats as no release notes.
                        ReleaseNotesURL = GlobalResources.Resources.HTTPUpdateServerURL + SoftwareVersionInfo.GetXMLUpdateAttribute(StatusItem.Printer.Gender.Type.ToString(), matchVersion, UpdateAttributes.ReleaseNotesUrl, IsOnMaintenance);
                        NewVersionUpgURL = GlobalResources.Resources.FTPUpdateServerURL + SoftwareVersionInfo.GetXMLUpdateAttribute(StatusItem.Printer.Gender.Type.ToString(), matchVersion, UpdateAttributes.NewVersionUpgURL, IsOnMaintenance);
                        // Its setter rebuilds UpgSavePath.
                        LocalFileName = SoftwareVersionInfo.GetXMLUpdateAttribute(StatusItem.Printer.Gender.Type.ToString(), matchVersion, UpdateAttributes.LocalFileName, IsOnMaintenance);
                        Action = SoftwareVersionInfo.GetXMLUpdateAttribute(StatusItem.Printer.Gender.Type.ToString(), matchVersion, UpdateAttributes.Action, IsOnMaintenance);
                        BasicURL = SoftwareVersionInfo.GetXMLUpdateAttribute(StatusItem.Printer.Gender.Type.ToString(), matchVersion, UpdateAttributes.BasicURL, IsOnMaintenance);
                        // if an update does not require authentication, it's one of our tools and doesn't need a password.
                        // this allows the tools to be updated, even when no password is available.
                        if (SoftwareVersionInfo.GetXMLUpdateAttribute(StatusItem.Printer.Gender.Type.ToString(), matchVersion, UpdateAttributes.RequiresAuthentication, IsOnMaintenance) == "0")
                        {
                            // Each lookup decides it again, so a later entry can require it.
                            RequiresAuthentication = false;
                        }
                        else
                        {
                            RequiresAuthentication = true;
                        }

                        if (StatusItem.StatusString == "Upgrade")
                        {
                            // Nothing in this class sets it to false, so leaving the upgrade
                            // status does not clear it.
                            IsInUpgradeState = true;
                        }                        
                        if (ReleaseNotesURL != GlobalResources.Resources.HTTPUpdateServerURL)
                        {
                            // After construction nothing in this class hides it again.
                            ReleaseNotesVisibility = Visibility.Visible;
                        }

                        // set the properties of the report data
                        ReportData.FromVersion = CurrentVersion;
                        ReportData.SystemSerialNumber = StatusItem.Printer.SerialNumber;
                        ReportData.SystemType = StatusItem.Printer.Gender.GenderShortString;

                        if (TestMode)
                        {
                            // Otherwise Testmode keeps whatever value UpdateSystemReportData
                            // starts with.
                            ReportData.Testmode = "1";
                        }
                    }
                }
            }
            catch(Exception x)
            {
                Trace.WriteLine("PrinterUpdateProperties.UpdateProperties:  {0}" + x.ToString());
            }

            // This runs even when the lookup was skipped or failed, so the offline and
            // missing-info messages still apply.
            SetUpdateStatusMessage();

        }

        // compare the current version of the software with the version for the update
        // and set the message and state accordingly
        void CompareVersions()
        {
                // filter crazy version values that we get here
                if (CurrentVersion == "..." || CurrentVersion == "" || TargetVersion == "..." || TargetVersion == "")
                {
                    // The constructor's "..." placeholders and empty values mean nothing is known
                    // yet. They count as up to date and are not parsed.
                    SoftwareUpToDate = true;
                    CurrentUpdateState = UpdateState.UpToDate;
                    return;
                }

                try
                {
                    // build versions from strings
                    Version currentVersion = new Version(CurrentVersion);
                    // Version compares each part as a number, so "2.14" is higher than "2.9". A
                    // part that is left out counts below zero, so a target of "2.14.0" is higher
                    // than a current "2.14" and never equal to it. A single-part target such as
                    // "3" makes this constructor throw; that is only traced below and leaves the
                    // state unchanged.
                    Version targetVersion = new Version(TargetVersion);

                    // Whenever a higher version is offered, a non-empty Action from the XML wins
                    // over the ready-to-upgrade path. The NoDownload state makes
                    // SetUpdateStatusMessage show SpecialMessage instead.
                    if (Action != "" && targetVersion > currentVersion)
                    {
                        // if there's a action string, UpdateProgressStatus
                        // takes precedence over all other strings.
                        // this happens if there's something specific we need the user
                        // to do before we can update the system.
                        CurrentUpdateState = UpdateState.NoDownload;      //indicates there is an update, but not a download.
                        // This is called here as well as by the CurrentUpdateState setter. The
                        // setter does nothing when the state is already NoDownload, and
                        // SpecialMessage may have changed since the last call.
                        SetUpdateStatusMessage();
                    }
                    else if (targetVersion > currentVersion && SoftwareUpToDate)    // software is latest in XML AND target version higher than system version
                    {
                        // Keeps a finished send from being put back to ReadyForUpgrade.
                        if (CurrentUpdateState != UpdateState.UpgSentToSystem)
                        {
                            CurrentUpdateState = UpdateState.ReadyForUpgrade;
                        }
                        ReportData.ToVersion = TargetVersion;
                        SoftwareUpToDate = false;
                    }
                    // upgrade complete
                    else if (UpdateComplete && targetVersion == currentVersion)
                    {
                        // we want the user to be able to see the "Update complete" message as a result of updating.
                        UpdateComplete = false;         // turn off the controls that only allow updates when appropriate

                        // now hold the status message until we get reconnected with the system
                    }
                    // software is up to date and we've determined the the software is at the target version AND target version is lower.
                    // that means software is up to date and in normal operation.
                    else if (targetVersion <= currentVersion)
                    {
                        // A higher target once SoftwareUpToDate has been cleared keeps the state,
                        // so an update under way or still pending is not shown as up to date.
                        SoftwareUpToDate = true;
                        CurrentUpdateState = UpdateState.UpToDate; 
                    }
                }
                catch(Exception x)
                {
                    Trace.WriteLine(String.Format("*** Exception in CompareVersions:  {0}", x.ToString()));
                }
        }


        /// <summary>
        /// This is called each time LocalFileName changes.
        /// </summary>
        void SetUPGSavePath()
        {
            // build a save path for the downloaded software update
            // begin with the common application data folder
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // add in the Brisavia folder
            try
            {
                // CommonApplicationData is shared by all users of the machine, so the file is kept
                // outside any one user's profile.
                // save this value in a property
                UpgSavePath = System.IO.Path.Combine(path, "Brisavia", "LorbeBex", LocalFileName);

            }
            catch(Exception x)
            {
                // The previous UpgSavePath stays when this fails.
                Trace.WriteLine(String.Format("*** Exception in SetUPGSavePath:  {0}", x.ToString()));
            }
        }


        /// <summary>
        /// Sets the stage status progress message.  Has to be careful in order to preserve the correct hierarchy
        /// of messages that are always in effect. UPG errors take greatest precedence, followed by DownloadErrors.
        /// 
        /// Handling of this is a bit awkward via a State Machine concept.  With IComand bindings we loose events,
        /// but BaseCommandHandler calls down to this model object to handle the command, and then we have the 
        /// ability to throw an event to the comand handler and Viewmodel, so that messages can be passed along
        /// as this model object decides its state.
        /// 
        /// PrinterUpdateManager sets this properly, so here we just observe the properties set by the manager.
        /// </summary>
        void SetUpdateStatusMessage()
        {
            //set initial status
            switch (CurrentUpdateState)
            {
                // up to date
                case UpdateState.UpToDate:
                    // States with no case below leave the previous message in place.
                    UpdateProgressStatus = GlobalResources.Resources.SystemIsUpToDate;
                    break;
                // ready for upgrade
                case UpdateState.ReadyForUpgrade:
                    if (CurrentUpdateState != UpdateState.UpgSentToSystem)
                    {
                        if (UpdateButtonEnabled)
                        {
                            UpdateProgressStatus = GlobalResources.Resources.ClickUpdateToApplyUpdate;
                        }
                        else
                        {
                            UpdateProgressStatus = GlobalResources.Resources.PutSystemInUpgradeState;
                        }
                    }
                    break;
                case UpdateState.NeedsPassword:
                    UpdateProgressStatus = "";
                    break;
                case UpdateState.AuthenticationFailed:
                    // The text comes from whatever set AuthenticationResult, not from the
                    // resources.
                    UpdateProgressStatus = AuthenticationResult;
                    break;
                case UpdateState.IsDownloadingUPG:
                    UpdateProgressStatus = GlobalResources.Resources.DownloadingSoftware;
                    break;
                case UpdateState.UpgDownloaded:
                    UpdateProgressStatus = GlobalResources.Resources.DownloadComplete;
                    break;
                case UpdateState.IsSendingUPGToSystem:
                    UpdateProgressStatus = GlobalResources.Resources.SendingSoftwareToSystem;
                    break;
                case UpdateState.UpgSentToSystem:
                    UpdateProgressStatus = GlobalResources.Resources.UpdateComplete;
                    break;
                case UpdateState.NoDownload:
                    // Shows the XML message that goes with a non-empty Action.
                    UpdateProgressStatus = SpecialMessage;
                    break;
            }
            
            // errors
            if (DownloadError)
            {
                // Each check from here on overwrites the one before. The effective order, highest
                // first, is UpdateComplete, Offline, missing version info, send error, download
                // error, then the state message.
                UpdateProgressStatus = GlobalResources.Resources.DownloadFailed;
            }

            if (SendUPGError)
            {
                UpdateProgressStatus = GlobalResources.Resources.SendUPGFailed;
            }

            // can't get version information from server
            if(!SoftwareVersionInfo.VersionInfoAvailable)
            {
                UpdateProgressStatus = GlobalResources.Resources.NoUpdateInformation;
            }
            // no current version info for Offline systems
            if(StatusItem.StatusString == "Offline")
            {
                UpdateProgressStatus = GlobalResources.Resources.NoUpdateInformation;
            }

            if (UpdateComplete)
            {
                UpdateProgressStatus = GlobalResources.Resources.UpdateComplete;
            }
        }

        /// <summary>
        /// Responds to notifications from the FTP and Printer Status Manager services
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnDownloadProgressChangedHandler(Object sender, ProgressChangedEventArgs e)
        {
            if (ProgressPercentage != e.ProgressPercentage)
            {
                ProgressPercentage = e.ProgressPercentage;
            }
        }

        /// <summary>
        /// Responds to notifications from the Printer Status Manager service
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnPrinterStatusChanged(Object sender, EventArgs e)
        {
            // Every status change reruns the button state, the version lookups and the message.
            UpdateProperties();
        }

        /// <summary>
        /// Sets state according to events from the state manager
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnStateManagerStateChangeHandler(Object sender, StateManagerEventArgs e)
        {
            // if this arrives we just need to update our model state.  Everything
            // else is via poll, or listening to other objects.
            CurrentUpdateState = e.State;
        }

        
        

        #region Properties
        /// <summary>
        /// We need direct access to the printer status item for a few things here.
        /// set in the constructor.
        /// </summary>
        public PrinterStatusItem StatusItem
        {
            get { return statusItem; }
            set { statusItem = value; }
        }

        /// <summary>
        /// "Result of authentication."
        /// </summary>
        const string AuthenticationResultPropertyName = "AuthenticationResult";
        string authenticationResult;
        /// <summary>
        /// Property for authentication result
        /// </summary>
        public string AuthenticationResult
        {
            get
            {
                return authenticationResult;
            }
            set
            {
                if (value != authenticationResult)
                {
                    authenticationResult = value;
                    OnPropertyChanged(AuthenticationResultPropertyName);
                }
            }
        }

        /// <summary>
        /// "Action"
        /// </summary>
        const string actionPropertyName = "Action";
        string action;
        /// <summary>
        /// Setting this on the Model Item will also update the update status message as well.  Action takes precedence
        /// over any other messages.
        /// </summary>
        public string Action
        {
            get
            {
                return action;
            }
            set
            {
                if (action != value)
                {
                    action = value;

                    // CompareVersions runs before the message, because the message is picked from
                    // the state it leaves.
                    CompareVersions();
                    SetUpdateStatusMessage();

                    OnPropertyChanged(actionPropertyName);
                }
            }
        }

        /// <summary>
        /// "BasicURL"
        /// </summary>
        const string basicURLPropertyName = "BasicURL";
        string basicURL;
        /// <summary>
        /// BasicURL - URL to use for basic connection to printer. (used for Legacy Non-Wifi printers to detect WiFi or internet connection).
        /// </summary>
        public string BasicURL
        {
            get
            {
                return basicURL;
            }
            set
            {
                if (basicURL != value)
                {
                    basicURL = value;


                    OnPropertyChanged(basicURLPropertyName);
                }
            }
        }

        /// <summary>
        /// "CurrentUpdateState"
        /// </summary>
        const string currentUpdateStatePropertyName = "CurrentUpdateState";
        UpdateState currentUpdateState;
        /// <summary>
        /// The current state of the SoftwareUpdater.  Changes to this affect other parts of the view.
        /// </summary>
        public UpdateState CurrentUpdateState { 
            get
            {
                return currentUpdateState;
            }
            set
            {
                // Stores the state and refreshes the message; the version comparison is left to
                // the setters of the values it reads, so an update step is not reset here.
                if (currentUpdateState != value)
                {
                    currentUpdateState = value;
                    
                    SetUpdateStatusMessage();

                    OnPropertyChanged(currentUpdateStatePropertyName);
                }
            }
        }

        /// <summary>
        /// "Current version"
        /// </summary>
        const string CurrentVersionPropertyName = "CurrentVersion";
        string currentVersion;
        /// <summary>
        /// Current version installed on printer.  Must be set to grab proper info from XML,
        /// which is version dependent.
        /// Only parses version so that if version string is something like
        /// 2.14.17 Controller Version, it will parse only 2.14
        /// </summary>
        public string CurrentVersion
        {
            get
            {
                return currentVersion;
            }
            set
            {
                // determine which part of the value to store
                string str;

                // Keeps only the first match of one or two digits, a dot, then one or two digits.
                // "2.14.17 Controller Version" gives "2.14", "123.4" gives "23.4", and a value
                // with no such pattern, such as "...", gives "".
                System.Text.RegularExpressions.Regex versionPattern = new System.Text.RegularExpressions.Regex("[0-9]{1,2}[.][0-9]{1,2}");

                if (value != null)
                {
                    str = versionPattern.Match(value).Value;
                }
                else
                {
                    str = "";
                }

                // The comparison is made after parsing, so re-reading the same controller string
                // raises no notification.
                if (currentVersion != str)  //Value in xml might not agree with what we read.
                {
                    currentVersion = str;

                    // This does not recompute the message itself. The message changes only if
                    // CompareVersions moves CurrentUpdateState.
                    CompareVersions();

                    OnPropertyChanged(CurrentVersionPropertyName);
                }
            }
        }

        /// <summary>
        /// "Download Error"
        /// </summary>
        const string DownloadErrorPropertyName = "DownloadError";
        bool downloadError;
        /// <summary>
        /// An error occurred while trying to download the upg from the server
        /// </summary>
        public bool DownloadError
        {
            get
            {
                return downloadError;
            }
            set
            {
                if (downloadError != value)
                {
                    downloadError = value;

                    // The message is recomputed at once, so the error text replaces the current
                    // message.
                    SetUpdateStatusMessage();

                    OnPropertyChanged(DownloadErrorPropertyName);
                }
            }
        }

        /// <summary>
        /// "ReleaseNotes Visibility"
        /// </summary>
        const string ReleaseNotesVisibilityPropertyName = "ReleaseNotesVisibility";
        System.Windows.Visibility releaseNotesVisibility;
        /// <summary>
        /// Release notes are only visible when they are available in the XML file.
        /// UI uses this property to show/hide the Web Control that navigates to the release noes page
        /// </summary>
        public System.Windows.Visibility ReleaseNotesVisibility
        {
            get
            {
                return releaseNotesVisibility;
            }
            set
            {
                if (releaseNotesVisibility != value)
                {
                    releaseNotesVisibility = value;

                    OnPropertyChanged(ReleaseNotesVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// "Is Canceled"
        /// </summary>
        const string IsCanceledPropertyName = "IsCanceled";
        bool isCanceled;
        /// <summary>
        /// stores whether or not we are currently attempting to upg
        /// </summary>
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

                    OnPropertyChanged(IsCanceledPropertyName);
                }
            }
        }

        /// <summary>
        /// "Is in upgrade state"
        /// </summary>
        const string IsInUpgradeStatePropertyName = "IsInUpgradeState";
        bool isInUpgradeState;
        /// <summary>
        /// determines whether or not the printer is in upgrade
        /// </summary>
        public bool IsInUpgradeState
        {
            get
            {
                return isInUpgradeState;
            }
            set
            {
                if (isInUpgradeState != value)
                {
                    isInUpgradeState = value;

                    OnPropertyChanged(IsInUpgradeStatePropertyName);
                }
            }
        }

        /// <summary>
        /// "Local file name"
        /// </summary>
        const string LocalFileNamePropertyName = "LocalFileName";
        string localFileName;
        /// <summary>
        /// The name of the file on the local computer.  set by Update Manager.
        /// </summary>
        public string LocalFileName
        {
            get
            {
                return localFileName;
            }
            set
            {
                if (localFileName != value)
                {
                    localFileName = value;

                    // Changing the file name rebuilds the save path. If building it fails, the
                    // previous path remains.
                    SetUPGSavePath();

                    OnPropertyChanged(LocalFileNamePropertyName);
                }
            }
        }

        /// <summary>
        /// "Update URL"
        /// </summary>
        const string NewVersionUpgURLPropertyName = "NewVersionUpgURL";
        string newVersionUpgURL;
        /// <summary>
        /// Url for the current update.  Set by the Update Manager.  Base url points to root of FTP server.
        /// Could be testing server or live.
        /// </summary>
        public string NewVersionUpgURL
        {
            get
            {
                return newVersionUpgURL;
            }
            set
            {
                if (newVersionUpgURL != value)
                {
                    newVersionUpgURL = value;

                    OnPropertyChanged(NewVersionUpgURLPropertyName);
                }
            }
        }

        /// <summary>
        /// "Password is OK"
        /// </summary>
        const string PasswordOKPropertyName = "PasswordOK";
        bool passwordOK;
        /// <summary>
        /// Is the password OK?  Is something we need to know to allow the UI to respond.
        /// </summary>
        public bool PasswordOK
        {
            get
            {
                return passwordOK;
            }
            set
            {
                if (passwordOK != value)
                {
                    passwordOK = value;

                    OnPropertyChanged(PasswordOKPropertyName);
                }
            }
        }

        /// <summary>
        /// Password needed
        /// </summary>
        const string PasswordNeededPropertyName = "PasswordNeeded";
        bool passwordNeeded;
        /// <summary>
        /// whether or not the system needs a password to update.
        /// </summary>
        public bool PasswordNeeded
        {
            get
            {
                return passwordNeeded;
            }
            set
            {
                if (passwordNeeded != value)
                {
                    passwordNeeded = value;

                    OnPropertyChanged(PasswordNeededPropertyName);
                }
            }
        }

        /// <summary>
        /// "Progress"
        /// </summary>
        const string ProgressPercentagePropertyName = "ProgressPercentage";
        int progressPercentage;
        /// <summary>
        /// Percentage complete 0 - 100, reports on the percentage complete for the current download.
        /// </summary>
        public int ProgressPercentage
        {
            get
            {
                return progressPercentage;
            }
            set
            {
                if (progressPercentage != value)
                {
                    progressPercentage = value;

                    OnPropertyChanged(ProgressPercentagePropertyName);
                }
            }
        }

        /// <summary>
        /// "Release notes URL"
        /// </summary>
        const string ReleaseNotesURLPropertyName = "ReleaseNotesURL";
        string releaseNotesURL;
        /// <summary>
        /// URL for the release notes from the XML.
        /// </summary>
        public string ReleaseNotesURL
        {
            get
            {
                return releaseNotesURL;
            }
            set
            {
                if (releaseNotesURL != value)
                {
                    releaseNotesURL = value;

                    OnPropertyChanged(ReleaseNotesURLPropertyName);
                }
            }
        }

        /// <summary>
        /// the report that will be submitted after the update is complete
        /// </summary>
        public UpdateSystemReportData ReportData { get; set; }

        const string RequiresAuthenticationPropertyName = "RequiresAuthentication";
        bool requiresAuthentication;
        /// <summary>
        /// Obtained from the xml.  When false reminds user that the Tool can be updated if the 
        /// user chooses "Not Now" when a password is unavailable and authentication dialog comes up.
        /// </summary>
        public bool RequiresAuthentication
        {
            get
            {
                return requiresAuthentication;
            }
            set
            {
                if (requiresAuthentication != value)
                {
                    requiresAuthentication = value;

                    OnPropertyChanged(RequiresAuthenticationPropertyName);
                }
            }
        }

        /// <summary>
        /// This isn't used by the UI.  It's here only to support sending the report automatically upon reboot
        /// </summary>
        public bool SendReport { get; set; }

        /// <summary>
        /// "Send UPG Error"
        /// </summary>
        const string SendUPGErrorPropertyName = "SendUPGError";
        bool sendUPGError;
        /// <summary>
        /// Indicates an error occurred while sending the UPG file to the system
        /// </summary>
        public bool SendUPGError {
            get
            {
                return sendUPGError;
            }
            set
            {
                if (sendUPGError != value)
                {
                    sendUPGError = value;

                    // The message is recomputed at once, so the send error text replaces the
                    // current message.
                    SetUpdateStatusMessage();

                    OnPropertyChanged(SendUPGErrorPropertyName);
                }
            }
        }

        /// <summary>
        /// "Software Up To Date"
        /// </summary>
        const string SoftwareUpToDatePropertyName = "SoftwareUpToDate";
        bool softwareUpToDate;
        /// <summary>
        /// Set by the update manager base on the printer's current software version and the
        /// target version.  Used by the UI to display certain messages on the UI
        /// </summary>
        public bool SoftwareUpToDate
        {
            get
            {
                return softwareUpToDate;
            }
            set
            {
                if (softwareUpToDate != value)
                {
                    softwareUpToDate = value;

                    OnPropertyChanged(SoftwareUpToDatePropertyName);
                }
            }
        }

        /// <summary>
        /// "SpecialMessage"
        /// </summary>
        const string SpecialMessagePropertyName = "SpecialMessage";
        string specialMessage;
        /// <summary>
        /// If there is a special message in the xml file, it gets set here, and the UpdateProgressStatus is set to the
        /// Special Message.  this takes precedence over all previous
        /// </summary>
        public string SpecialMessage
        {
            get
            {
                return specialMessage;
            }
            set
            {
                if (specialMessage != value)
                {
                    specialMessage = value;

                    OnPropertyChanged(SpecialMessagePropertyName);
                }
            }
        }

        /// <summary>
        /// "System Authenticated"
        /// </summary>
        const string SystemAuthenticatedPropertyName = "SystemAuthenticated";
        bool systemAuthenticated;
        /// <summary>
        /// Set by the update manager, so that the UI can respond and display UI changes accordingly.
        /// </summary>
        public bool SystemAuthenticated
        {
            get
            {
                return systemAuthenticated;
            }
            set
            {
                if (systemAuthenticated != value)
                {
                    systemAuthenticated = value;

                    OnPropertyChanged(SystemAuthenticatedPropertyName);
                }
            }
        }

        /// <summary>
        /// "Target Determined" - special sauce, becasue it actually relies upon a property
        /// (offline system) rather than an assigned value.  This allows us to proceeed with
        /// the next phase of the update without updating the Target version info for offline systems
        /// </summary>
        const string TargetDeterminedPropertyName = "TargetDetermined";
        bool targetDetermined;
        public bool TargetDetermined
        {
            get
            {
                // Any value other than the "..." placeholder counts as determined, including an
                // empty string or null.
                if(TargetVersion != "..." || StatusItem.StatusString == "Offline")
                {
                    return true;
                }
                return false;
            }
            set // only raises the change notification; the getter computes the value
            {
                // There is no equality check, so every assignment raises the notification and
                // bindings re-read the getter.
                targetDetermined = value;

                OnPropertyChanged(TargetDeterminedPropertyName);
            }
        }

        /// <summary>
        /// "Target Version"
        /// </summary>
        const string TargetVersionPropertyName = "TargetVersion";
        string targetVersion;
        /// <summary>
        /// Target version for current update.  Set by update manager, from XML
        /// </summary>
        public string TargetVersion
        {
            get
            {
                return targetVersion;
            }
            set
            {
                if (targetVersion != value)
                {
                    targetVersion = value;

                    // As with CurrentVersion, the message changes only through a state change made
                    // by CompareVersions.
                    CompareVersions();  // see if we really are up to date or not

                    OnPropertyChanged(TargetVersionPropertyName);
                }
            }
        }


        /// <summary>
        /// "TestMode"
        /// </summary>
        const string TestModePropertyName = "TestMode";
        bool testMode;
        /// <summary>
        /// TestMode published from the XML.  Only set in the constructor and never updated.  Used by the UI.
        /// </summary>
        public bool TestMode
        {
            get
            {
                return testMode;
            }
            set
            {
                if (testMode != value)
                {
                    testMode = value;

                    OnPropertyChanged(TestModePropertyName);
                }
            }
        }

        /// <summary>
        /// "Update Progress Status"
        /// </summary>
        const string UpdateProgressStatusPropertyName = "UpdateProgressStatus";
        string updateProgressStatus;
        /// <summary>
        /// The message that the UI displays indicating the status of the process of updating the software.
        /// </summary>
        public string UpdateProgressStatus
        {
            get
            {
                return updateProgressStatus;
            }
            set
            {
                if (updateProgressStatus != value)
                {
                    updateProgressStatus = value;

                    OnPropertyChanged(UpdateProgressStatusPropertyName);
                }
            }
        }

        /// <summary>
        /// "UpdateButtonEnabled"
        /// </summary>
        const string UpdateButtonEnabledPropertyName = "UpdateButtonEnabled";
        bool updateButtonEnabled;
        /// <summary>
        /// Whether or not the update button should be enabled.  Set by various 
        /// stages of the updater system.
        /// </summary>
        public bool UpdateButtonEnabled
        {
            get
            {
                return updateButtonEnabled;
            }
            set
            {
                if (updateButtonEnabled != value)
                {
                    updateButtonEnabled = value;

                    OnPropertyChanged(UpdateButtonEnabledPropertyName);
                }
            }
        }

        /// <summary>
        /// "Update Complete"
        /// </summary>
        const string UpdateCompletePropertyName = "UpdateComplete";
        bool updateComplete;
        /// <summary>
        /// Property that gets set to TRUE upon sending of UPG file, and keeps the "Update Complete"
        /// message on the screen.
        /// </summary>
        public bool UpdateComplete
        {
            get
            {
                return updateComplete;
            }
            set
            {
                if (updateComplete != value)
                {
                    // Changing this does not recompute the message; the next
                    // SetUpdateStatusMessage call picks it up.
                    updateComplete = value;

                    OnPropertyChanged(UpdateCompletePropertyName);
                }
            }
        }

        /// <summary>
        /// "Path to UPG file. "
        /// </summary>
        const string UpgSavePathPropertyName = "UpgSavePath";
        string upgSavePath;
        /// <summary>
        /// The path to the update file.  Built when the LocalFileName is set using the common application
        /// folder path, plus the local file name
        /// </summary>
        public string UpgSavePath
        {
            get
            {
                return upgSavePath;
            }
            set
            {
                if (upgSavePath != value)
                {
                    upgSavePath = value;

                    OnPropertyChanged(UpgSavePathPropertyName);
                }
            }
        }
        #endregion
        /// <summary>
        /// Raises PropertyChanged for the specified property.
        /// </summary>
        /// <param name="prop"></param>
        private void OnPropertyChanged(string prop)
        {
            // The event starts with an empty handler and can only be added to or removed from
            // outside, so it is never null here.
            PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
