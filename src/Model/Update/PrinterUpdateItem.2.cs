/*
 * Keeps the bindable update status of one printer: it mirrors a PrinterStatusItem, looks up the
 * target version, release-notes and download URLs, local file name, special message and
 * authentication flag through SoftwareVersionInfo, and derives whether an upgrade is due and what
 * status text to show. Each PropertyChanged from the status item reruns UpdateProperties. Setting
 * CurrentVersion or TargetVersion reruns CompareVersions, which moves CurrentUpdateState between
 * UpToDate and ReadyForUpgrade, and changes to the state, DownloadError or SendUPGError rebuild
 * UpdateProgressStatus. Download progress and state-manager states arrive through the public
 * handlers, and the notifying setters raise PropertyChanged only on a real change.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources;
using Telnedex.GUI.Apps.TelnedexUpdater.Commands;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction;
using Telnedex.GUI.Apps.TelnedexUpdater.Events;
using Telnedex.ServiceTypes.PrinterStatus;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.Update
{
    public class PrinterUpdateItem : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Passed as the last argument of every attribute lookup in UpdateProperties; it is set
        /// from the maintenance query at the end of the constructor, after the first
        /// UpdateProperties call.
        /// </summary>
        bool IsOnMaintenance;

        /// <summary>
        /// The printer whose status drives this item; its PropertyChanged is subscribed in the
        /// constructor, and the StatusItem setter raises no change notification.
        /// </summary>
        PrinterStatusItem statusItem;

        string authenticationResult;
        UpdateState currentUpdateState;
        /// <summary>
        /// Once set, holds only the regex-cleaned version text or an empty string, never the raw
        /// controller string.
        /// </summary>
        string currentVersion;

        bool downloadError;
        Visibility releaseNotesVisibility;

        bool isCanceled;
        bool isInUpgradeState;
        string localFileName;
        string newVersionUpgURL;
        bool passwordOK;
        bool passwordNeeded;
        int progressPercentage;
        string releaseNotesURL;
        bool requiresAuthentication;
        bool sendUPGError;
        bool softwareUpToDate;
        string specialMessage;
        bool systemAuthenticated;
        string targetVersion;
        bool testMode;
        string updateProgressStatus;
        bool updateButtonEnabled;
        bool updateComplete;
        /// <summary>
        /// Derived from LocalFileName by SetUPGSavePath.
        /// </summary>
        string upgSavePath;

        #endregion

        #region Construction

        /// <summary>
        /// Builds the item from a printer status entry; versionInfoAvailable only decides whether
        /// the maintenance query runs, while UpdateProperties checks
        /// SoftwareVersionInfo.VersionInfoAvailable on its own. Any exception is traced and
        /// swallowed, leaving whatever had been assigned before it.
        /// </summary>
        public PrinterUpdateItem(PrinterStatusItem psi, bool versionInfoAvailable)
        {
            try
            {
                // Must be assigned first: the placeholder setters below can reach CompareVersions
                // and the CurrentUpdateState setter, which reads StatusItem.StatusString.
                this.StatusItem = psi;
                // ReportData has to exist before UpdateProperties and CompareVersions write
                // FromVersion, ToVersion and the other report fields.
                this.ReportData = new UpdateSystemReportData();

                // With CurrentVersion still unset, this "..." makes CompareVersions take its
                // placeholder branch and mark the item up to date.
                TargetVersion = "...";
                ReleaseNotesURL = "...";
                newVersionUpgURL = "...";
                RequiresAuthentication = true;   // default to secured port
                TestMode = SoftwareVersionInfo.TestMode;
                SpecialMessage = "...";

                // The setter keeps only a regex match, so "..." is stored as an empty string,
                // which CompareVersions also treats as unknown.
                CurrentVersion = "...";

                // This first lookup runs with IsOnMaintenance still false, because the maintenance
                // query happens at the end of the constructor.
                this.UpdateProperties();

                // These defaults run after the first UpdateProperties call, so where it assigned
                // UpdateButtonEnabled, SoftwareUpToDate or the other flags, the values below are
                // what the item holds until the next status-item change or version comparison.
                this.IsInUpgradeState = true;

                this.PasswordOK = false;
                this.SystemAuthenticated = false;
                this.DownloadError = false;
                this.SendUPGError = false;
                this.UpdateButtonEnabled = false;
                this.SoftwareUpToDate = true;
                this.SendReport = false;
                this.AuthenticationResult = "";
                this.IsOnMaintenance = false;

                // Replaces any Visible chosen by the first UpdateProperties call; UpdateProperties
                // only ever sets Visible, so a later status change can show the link again.
                ReleaseNotesVisibility = Visibility.Hidden;

                //Register for the changes to printer status, so we can keep this TableItem up to date.
                this.StatusItem.PropertyChanged += new PropertyChangedEventHandler(OnPrinterStatusChanged);

                // Overwrites the text SetUpdateStatusMessage produced so far; it is rebuilt on the
                // next state, error-flag or status-item change.
                this.UpdateProgressStatus = Resources.NoUpdateInformation;
                this.UpdateComplete = false;
                // -------
                if (versionInfoAvailable)
                {
                    // Asks AuthenticateSerial with the printer's GenderShortString, controller
                    // version and serial number; only the exact reply "OK" switches the flag on,
                    // and it takes effect from the next UpdateProperties call.
                    string result = AuthenticateSerial.GetIsOnMaintenance(psi.Printer.Gender.GenderShortString, psi.CurrentControllerVersion, psi.Printer.SerialNumber);
                    if (result == "OK")
                    {
                        this.IsOnMaintenance = true;
                    }
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("*** Exception in PrinterUpdateItem:  {0}***", ex.ToString()));
            }
        }

        #endregion

        #region Properties

        public PrinterStatusItem StatusItem
        {
            get { return this.statusItem; }
            set { this.statusItem = value; }
        }


        /// <summary>
        /// Copied into UpdateProgressStatus only when SetUpdateStatusMessage runs in the
        /// AuthenticationFailed state; this setter does not rebuild the message, so assign it
        /// before switching the state.
        /// </summary>
        public string AuthenticationResult
        {
            get { return this.authenticationResult; }
            set
            {
                if (value != this.authenticationResult)
                {
                    this.authenticationResult = value;
                    this.OnPropertyChanged(AuthenticationResultPropertyName);
                }
            }
        }

        public UpdateState CurrentUpdateState
        {
            get { return this.currentUpdateState; }
            set
            {
                if (this.currentUpdateState != value)
                {
                    this.currentUpdateState = value;
                    // Rebuilt before the state change is raised, so listeners on
                    // CurrentUpdateState already find the matching UpdateProgressStatus.
                    this.SetUpdateStatusMessage();
                    this.OnPropertyChanged(currentUpdateStatePropertyName);
                }
            }
        }

        public string CurrentVersion
        {
            get { return this.currentVersion; }
            set
            {
                string cleanVersion;
                // Keeps the first run of one or two digits, a dot and one or two digits: "FDM
                // 5.12" gives "5.12", "12.345" gives "12.34", and text without such a pair gives
                // an empty string.
                Regex expr = new Regex(@"[0-9]{1,2}[.][0-9]{1,2}");
                if (value != null)
                {
                    cleanVersion = expr.Match(value).Value;  // clean off the 'FDM' part
                }
                else
                {
                    cleanVersion = "";
                }

                // Compared on the cleaned text, so a new raw string that cleans to the same
                // version neither reruns CompareVersions nor raises a change.
                if (this.currentVersion != cleanVersion)
                {
                    this.currentVersion = cleanVersion;
                    // Runs before the notification, so SoftwareUpToDate and CurrentUpdateState are
                    // settled by the time CurrentVersion listeners hear of the change.
                    this.CompareVersions();
                    this.OnPropertyChanged(CurrentVersionPropertyName);
                }
            }
        }

        public bool DownloadError
        {
            get
            {
                return this.downloadError;
            }
            set
            {
                if (downloadError != value)
                {
                    downloadError = value;
                    // Rebuilds the status text; while this flag is true it replaces the per-state
                    // message unless a later rule in SetUpdateStatusMessage wins.
                    this.SetUpdateStatusMessage();
                    this.OnPropertyChanged(DownloadErrorPropertyName);
                }
            }
        }

        public Visibility ReleaseNotesVisibility
        {
            get
            {
                return this.releaseNotesVisibility;
            }
            set
            {
                if (releaseNotesVisibility != value)
                {
                    releaseNotesVisibility = value;
                    this.OnPropertyChanged(ReleaseNotesVisibilityPropertyName);
                }
            }
        }

        /// <summary>
        /// Set to true by CancelDownloadUPGCommand; this class only stores and announces the flag
        /// and never clears it.
        /// </summary>
        public bool IsCanceled
        {
            get
            {
                return this.isCanceled;
            }
            set
            {
                if (this.isCanceled != value)
                {
                    this.isCanceled = value;
                    this.OnPropertyChanged(IsCanceledPropertyName);
                }
            }
        }

        public bool IsInUpgradeState
        {
            get
            {
                return this.isInUpgradeState;
            }
            set
            {
                if (this.isInUpgradeState != value)
                {
                    this.isInUpgradeState = value;
                    this.OnPropertyChanged(IsInUpgradeStatePropertyName);
                }
            }
        }

        public string LocalFileName
        {
            get
            {
                return this.localFileName;
            }
            set
            {
                //if value is different
                if (this.localFileName != value)
                {
                    localFileName = value;
                    // Recomputes UpgSavePath from the new name before LocalFileName listeners are
                    // notified.
                    this.SetUPGSavePath();
                    this.OnPropertyChanged(LocalFileNamePropertyName);
                }
            }
        }

        public string NewVersionUpgURL
        {
            get
            {
                return this.newVersionUpgURL;
            }
            set
            {
                //if value is different
                if (this.newVersionUpgURL != value)
                {
                    this.newVersionUpgURL = value;
                    this.OnPropertyChanged(NewVersionUpgURLPropertyName);
                }
            }
        }

        public bool PasswordOK
        {
            get
            {
                return this.passwordOK;
            }
            set
            {
                if (this.passwordOK != value)
                {
                    this.passwordOK = value;
                    this.OnPropertyChanged(PasswordOKPropertyName);
                }
            }
        }

        public bool PasswordNeeded
        {
            get
            {
                return this.passwordNeeded;
            }
            set
            {
                if (this.passwordNeeded != value)
                {
                    this.passwordNeeded = value;
                    this.OnPropertyChanged(PasswordNeededPropertyName);
                }
            }
        }

        public int ProgressPercentage
        {
            get
            {
                return this.progressPercentage;
            }
            set
            {
                if (this.progressPercentage != value)
                {
                    progressPercentage = value;
                    this.OnPropertyChanged(ProgressPercentagePropertyName);
                }
            }
        }

        public string ReleaseNotesURL
        {
            get
            {
                return this.releaseNotesURL;
            }
            set
            {
                //if value is different
                if (this.releaseNotesURL != value)
                {
                    this.releaseNotesURL = value;
                    this.OnPropertyChanged(ReleaseNotesURLPropertyName);
                }
            }
        }
        
        public UpdateSystemReportData ReportData { get; set; }

        public bool RequiresAuthentication
        {
            get
            {
                return this.requiresAuthentication;
            }
            set
            {
                if (this.requiresAuthentication != value)
                {
                    this.requiresAuthentication = value;
                    this.OnPropertyChanged(RequiresAuthenticationPropertyName);
                }
            }
        }


        public bool SendReport
        {
            get;
            set;
        }

        public bool SendUPGError
        {
            get
            {
                return this.sendUPGError;
            }
            set
            {
                if (this.sendUPGError != value)
                {
                    this.sendUPGError = value;
                    // Rebuilds the status text; SendUPGFailed outranks DownloadFailed because
                    // SetUpdateStatusMessage checks it later.
                    this.SetUpdateStatusMessage();
                    this.OnPropertyChanged(SendUPGErrorPropertyName);
                }
            }
        }


        /// <summary>
        /// Written by CompareVersions and the constructor; CompareVersions moves to ReadyForUpgrade
        /// only while this is still true.
        /// </summary>
        public bool SoftwareUpToDate
        {
            get
            {
                return this.softwareUpToDate;
            }
            set
            {
                if (this.softwareUpToDate != value)
                {
                    this.softwareUpToDate = value;
                    this.OnPropertyChanged(SoftwareUpToDatePropertyName);
                }
            }
        }

        public string SpecialMessage
        {
            get
            {
                return this.specialMessage;
            }
            set
            {
                if (this.specialMessage != value)
                {
                    this.specialMessage = value;
                    this.OnPropertyChanged(SpecialMessagePropertyName);
                }
            }
        }

        public bool SystemAuthenticated
        {
            get
            {
                return this.systemAuthenticated;
            }
            set
            {
                if (this.systemAuthenticated != value)
                {
                    this.systemAuthenticated = value;
                    this.OnPropertyChanged(SystemAuthenticatedPropertyName);
                }
            }
        }

        public string TargetVersion
        {
            get
            {
                return this.targetVersion;
            }
            set
            {
                //if value is different
                if (this.targetVersion != value)
                {
                    this.targetVersion = value;
                    // Every new target, placeholders included, reruns CompareVersions before
                    // listeners are told.
                    this.CompareVersions();
                    this.OnPropertyChanged(TargetVersionPropertyName);
                }
            }
        }

        public bool TestMode
        {
            get
            {
                return this.testMode;
            }
            set
            {
                //if value is different
                if (this.testMode != value)
                {
                    this.testMode = value;
                    this.OnPropertyChanged(TestModePropertyName);
                }
            }
        }

        public string UpdateProgressStatus
        {
            get
            {
                return this.updateProgressStatus;
            }
            set
            {
                if (this.updateProgressStatus != value)
                {
                    this.updateProgressStatus = value;
                    this.OnPropertyChanged(UpdateProgressStatusPropertyName);
                }
            }
        }

        public bool UpdateButtonEnabled
        {
            get
            {
                return this.updateButtonEnabled;
            }
            set
            {
                if (this.updateButtonEnabled != value)
                {
                    this.updateButtonEnabled = value;
                    this.OnPropertyChanged(UpdateButtonEnabledPropertyName);
                }
            }
        }

        public bool UpdateComplete
        {
            get
            {
                return this.updateComplete;
            }
            set
            {
                if (this.updateComplete != value)
                {
                    this.updateComplete = value;
                    this.OnPropertyChanged(UpdateCompletePropertyName);
                }
            }
        }

        public string UpgSavePath
        {
            get
            {
                return this.upgSavePath;
            }
            set
            {
                // if value is different
                if (this.upgSavePath != value)
                {
                    this.upgSavePath = value;
                    this.OnPropertyChanged(UpgSavePathPropertyName);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reloads everything derived from the status item: the Update button state, the current
        /// version, the six attribute lookups for this printer type and version, and finally the
        /// status text. It runs from the constructor and from every PropertyChanged of the status
        /// item.
        /// </summary>
        private void UpdateProperties()
        {
            // The button is enabled only while the printer reports "Upgrade" and no update has
            // completed; "Upgrade" with UpdateComplete true leaves it disabled.
            if ((this.StatusItem.StatusString == "Upgrade") && !this.UpdateComplete)
            {
                this.UpdateButtonEnabled = true;
            }
            else
            {
                this.UpdateButtonEnabled = false;
            }

            try
            {
                // Lookups are skipped when the printer is "Offline", still shows the "..."
                // placeholder, has an empty controller version, or no version information is
                // loaded; a null controller version passes this test but is cleaned to an empty
                // string below and stopped at the next check.
                if (this.StatusItem.StatusString != "Offline" && this.StatusItem.StatusString != "..." && this.StatusItem.CurrentControllerVersion != "" && SoftwareVersionInfo.VersionInfoAvailable)
                {
                    // Runs CompareVersions against the target from the previous lookup before the
                    // new target is fetched.
                    this.CurrentVersion = StatusItem.CurrentControllerVersion;
                    if (this.CurrentVersion != "")
                    {
                        // The lookup key is the cleaned version with a "v" prefix, e.g. "5.2"
                        // becomes "v5.2", paired with the printer type's ToString text.
                        string s = "v" + this.CurrentVersion;
                        // Setting the target reruns CompareVersions; a target that cannot be
                        // parsed as a Version is traced there and leaves the state unchanged.
                        this.TargetVersion = SoftwareVersionInfo.GetXMLUpdateAttribute(this.StatusItem.Printer.Gender.Type.ToString(), s, UpdateAttributes.NewVersion, IsOnMaintenance);
                        // The server base URL is prefixed to the looked-up path, so an empty or
                        // null result leaves ReleaseNotesURL equal to the base URL alone.
                        this.ReleaseNotesURL = Resources.HTTPUpdateServerURL + SoftwareVersionInfo.GetXMLUpdateAttribute(this.StatusItem.Printer.Gender.Type.ToString(), s, UpdateAttributes.ReleaseNotesUrl, IsOnMaintenance);
                        this.NewVersionUpgURL = Resources.FTPUpdateServerURL + SoftwareVersionInfo.GetXMLUpdateAttribute(this.StatusItem.Printer.Gender.Type.ToString(), s, UpdateAttributes.NewVersionUpgURL, IsOnMaintenance);
                        // Setting LocalFileName also rebuilds UpgSavePath.
                        this.LocalFileName = SoftwareVersionInfo.GetXMLUpdateAttribute(this.StatusItem.Printer.Gender.Type.ToString(), s, UpdateAttributes.LocalFileName, IsOnMaintenance);

                        this.SpecialMessage = SoftwareVersionInfo.GetXMLUpdateAttribute(this.StatusItem.Printer.Gender.Type.ToString(), s, UpdateAttributes.SpecialMessage, IsOnMaintenance);
                        string reqAuth = SoftwareVersionInfo.GetXMLUpdateAttribute(this.StatusItem.Printer.Gender.Type.ToString(), s, UpdateAttributes.RequiresAuthentication, IsOnMaintenance);
                        // Only "0" turns authentication off, for this lookup's entry alone.
                        if (reqAuth == "0")
                        {
                            this.RequiresAuthentication = false;
                        }
                        else
                        {
                            this.RequiresAuthentication = true;
                        }

                        // Only ever sets the flag to true here; leaving the "Upgrade" status does
                        // not clear it.
                        if (this.StatusItem.StatusString == "Upgrade")
                        {
                            this.IsInUpgradeState = true;
                        }

                        // True only when the release-notes lookup returned text.
                        if (this.ReleaseNotesURL != Resources.HTTPUpdateServerURL)
                        {
                            ReleaseNotesVisibility = Visibility.Visible;
                        }

                        // collect some data for the test case tracking report
                        this.ReportData.FromVersion = this.CurrentVersion;
                        this.ReportData.SystemSerialNumber = this.StatusItem.Printer.SerialNumber;
                        this.ReportData.SystemType = this.StatusItem.Printer.Gender.GenderShortString;
                        // Testmode is only written as "1"; when TestMode is false the report field
                        // keeps its previous value.
                        if (this.TestMode)
                        {
                            this.ReportData.Testmode = "1";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("PrinterUpdateProperties.UpdateProperties:  {0}" + ex.ToString());
            }

            // Runs even after a lookup exception, and is what refreshes the message after
            // UpdateButtonEnabled changes, since that setter does not rebuild it; it picks between
            // the click-to-update and put-in-upgrade-state texts.
            this.SetUpdateStatusMessage();

        }

        /// <summary>
        /// Decides from the two version strings whether the printer needs an update. Placeholders
        /// or empty strings count as up to date; otherwise both are parsed as System.Version, which
        /// compares component by component, so target "5.10" is newer than current "5.2".
        /// </summary>
        private void CompareVersions()
        {
            // Null values pass this check and make the Version constructor throw, which the catch
            // below traces without changing any state.
            if (CurrentVersion == "..." || CurrentVersion == "" || TargetVersion == "..." || TargetVersion == "")
            {
                this.SoftwareUpToDate = true;
                this.CurrentUpdateState = UpdateState.UpToDate;
                return;
            }

            try
            {
                // A single number such as "5" or text like "5.x" throws here and is only traced.
                Version current = new Version(CurrentVersion);
                Version target = new Version(TargetVersion);

                // Taken only while the item still counts as up to date. If SoftwareUpToDate is
                // already false, a higher target leaves the state as it is.
                if (target > current && this.SoftwareUpToDate)
                {
                    // The system is out of date.
                    // Don't change the state to "Ready For Upgrade" if the state is currently "UpgSentToSystem".
                    if (this.CurrentUpdateState != UpdateState.UpgSentToSystem)
                    {     
                        this.CurrentUpdateState = UpdateState.ReadyForUpgrade;
                    }

                    // collect some data for the test case tracking report
                    this.ReportData.ToVersion = this.TargetVersion;

                    this.SoftwareUpToDate = false;
                }
                else
                    if (this.UpdateComplete && target == current)
                    {
                        // Equal versions right after a completed update only clear UpdateComplete;
                        // SoftwareUpToDate and CurrentUpdateState stay as they were, and the
                        // UpdateComplete setter does not rebuild the status text.
                        this.UpdateComplete = false;
                    }
                    else if (target <= current)
                    {
                        // Reached when the target is equal or older, e.g. current "5.2" with
                        // target "5.2" and no completed update, or with target "5.1".
                        this.SoftwareUpToDate = true;
                        this.CurrentUpdateState = UpdateState.UpToDate;
                    }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("*** Exception in CompareVersions:  {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Places the file under the all-users application-data folder as
        /// CommonApplicationData\Brisavia\LorbeBex\LocalFileName; a rooted LocalFileName replaces
        /// the folder entirely, as Path.Combine does, and a null one makes Path.Combine throw,
        /// which is traced and leaves UpgSavePath unchanged.
        /// </summary>
        private void SetUPGSavePath()
        {
            StringBuilder folderPath = new StringBuilder();
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            try
            {
                folderPath.Append(Path.Combine(appData, "Brisavia", "LorbeBex"));
                
                this.UpgSavePath = Path.Combine(folderPath.ToString(), this.LocalFileName);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("*** Exception in SetUPGSavePath:  {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Builds UpdateProgressStatus in two passes: a message picked by CurrentUpdateState, then
        /// overrides checked in order, so the last matching one wins. With DownloadError and
        /// UpdateComplete both true the update-complete text remains, and an offline printer shows
        /// the no-information text even during a download error.
        /// </summary>
        private void SetUpdateStatusMessage()
        {
            // A state without a case here keeps the previous text unless an override below
            // applies.
            switch (this.CurrentUpdateState)
            {
                case UpdateState.UpToDate:
                    this.UpdateProgressStatus = Resources.SystemIsUpToDate;
                    break;
                case UpdateState.ReadyForUpgrade:
                    if (this.CurrentUpdateState != UpdateState.UpgSentToSystem)
                    {
                         // Depends on UpdateButtonEnabled, which reflects the printer status only
                         // after UpdateProperties has run.
                         if (this.UpdateButtonEnabled)
                        {
                            this.UpdateProgressStatus = Resources.ClickUpdateToApplyUpdate;
                        }
                        else
                        {
                            this.UpdateProgressStatus = Resources.PutSystemInUpgradeState;
                        }
                    }
                break;
                case UpdateState.NeedsPassword:
                    // No text is shown while a password is needed.
                    this.UpdateProgressStatus = "";
                    break;
                case UpdateState.AuthenticationFailed:
                    // Shows whatever AuthenticationResult held at the moment this ran.
                    this.UpdateProgressStatus = this.AuthenticationResult;
                    break;
                case UpdateState.IsDownloadingUPG:
                    this.UpdateProgressStatus = Resources.DownloadingSoftware;
                    break;
                case UpdateState.UpgDownloaded:
                    this.UpdateProgressStatus = Resources.DownloadComplete;
                    break;
                case UpdateState.IsSendingUPGToSystem:
                    this.UpdateProgressStatus = Resources.SendingSoftwareToSystem;
                    break;
                case UpdateState.UpgSentToSystem:
                    this.UpdateProgressStatus = Resources.UpdateComplete;
                    break;
            }


            if (this.DownloadError)
            {
                this.UpdateProgressStatus = Resources.DownloadFailed;
            }

            if (this.SendUPGError)
            {
                this.UpdateProgressStatus = Resources.SendUPGFailed;
            }

            // Missing version information or an offline printer both replace any state or error
            // text with the no-information message.
            if(!SoftwareVersionInfo.VersionInfoAvailable)
            {
                this.UpdateProgressStatus = Resources.NoUpdateInformation;
            }
            if (this.StatusItem.StatusString == "Offline")
            {
                this.UpdateProgressStatus = Resources.NoUpdateInformation;
            }
            // Checked last, so a completed update outranks every other message.
            if (this.UpdateComplete)
            {
                this.UpdateProgressStatus = Resources.UpdateComplete;
            }
        } 
        #endregion

        #region PropertyChanged Event

        #region PropertyName Constants

        /// <summary>
        /// Names passed to PropertyChanged; each must match its property's name exactly, or
        /// bindings to that property will not refresh.
        /// </summary>
        private const string AuthenticationResultPropertyName = "AuthenticationResult";
        private const string currentUpdateStatePropertyName = "CurrentUpdateState";
        private const string CurrentVersionPropertyName = "CurrentVersion";
        private const string DownloadErrorPropertyName = "DownloadError";
        private const string ReleaseNotesVisibilityPropertyName = "ReleaseNotesVisibility";
        private const string IsCanceledPropertyName = "IsCanceled";
        private const string IsInUpgradeStatePropertyName = "IsInUpgradeState";
        private const string LocalFileNamePropertyName = "LocalFileName";
        private const string NewVersionUpgURLPropertyName = "NewVersionUpgURL";
        private const string PasswordOKPropertyName = "PasswordOK";
        private const string PasswordNeededPropertyName = "PasswordNeeded";
        private const string ProgressPercentagePropertyName = "ProgressPercentage";
        private const string ReleaseNotesURLPropertyName = "ReleaseNotesURL";
        private const string RequiresAuthenticationPropertyName = "RequiresAuthentication";
        private const string SendUPGErrorPropertyName = "SendUPGError";
        private const string SoftwareUpToDatePropertyName = "SoftwareUpToDate";
        private const string SpecialMessagePropertyName = "SpecialMessage";
        private const string SystemAuthenticatedPropertyName = "SystemAuthenticated";
        private const string TargetVersionPropertyName = "TargetVersion";
        private const string TestModePropertyName = "TestMode";
        private const string UpdateProgressStatusPropertyName = "UpdateProgressStatus";
        private const string UpdateButtonEnabledPropertyName = "UpdateButtonEnabled";
        private const string UpdateCompletePropertyName = "UpdateComplete";
        private const string UpgSavePathPropertyName = "UpgSavePath";
        #endregion

        /// <summary>
        /// Invokes the handlers synchronously on the calling thread, so a change raised from a
        /// worker thread reaches listeners on that same thread.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        /// <summary>
        /// Starts with an empty handler, so OnPropertyChanged can invoke the event without a null
        /// check even before anyone subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (sender, e) => { return; };
        #endregion


        #region Plugin Event Handlers

        /// <summary>
        /// Copies the percentage from a download progress report; repeated values raise nothing.
        /// </summary>
        public void OnDownloadProgressChangedHandler(object sender, ProgressChangedEventArgs e)
        {   
            if (this.ProgressPercentage != e.ProgressPercentage)
            {
                this.ProgressPercentage = e.ProgressPercentage;
            }
        }

        /// <summary>
        /// Subscribed to the status item's PropertyChanged, so any status-item property change,
        /// whatever its name, reruns all six lookups.
        /// </summary>
        public void OnPrinterStatusChanged(object sender, EventArgs e)
        {
            this.UpdateProperties();
        }

        /// <summary>
        /// Copies the state-manager state; the setter rebuilds the status text only when the state
        /// actually differs.
        /// </summary>
        public void OnStateManagerStateChangeHandler(object sender, StateManagerEventArgs e)
        {
            this.CurrentUpdateState = e.State;
        }

        #endregion
    }
}
