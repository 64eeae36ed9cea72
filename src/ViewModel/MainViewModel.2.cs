namespace Telnedex.GUI.Apps.TelnedexUpdater.ViewModel
{
    using Telnedex.GUI.Apps.TelnedexUpdater.Commands;
    using Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources;
    using Telnedex.GUI.Apps.TelnedexUpdater.Model.Reminder;
    using Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction;
    using Telnedex.GUI.Apps.TelnedexUpdater.Model.TelnedexInterop;
    using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;
    using Telnedex.Logic.Util;
    using Telnedex.ServiceLayer.General;
    using Telnedex.ServiceLayer.PrinterStatus;
    using Telnedex.ServiceTypes.PrinterStatus;
    using System;
    using System.Collections.ObjectModel;   // for ObservableCollection
    using System.ComponentModel;            // for INotifyPropertyChanged
    using System.Diagnostics;               // for Trace
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;                   // for Application.Current.Shutdown()
    using System.Windows.Input;             // for ICommand
    using System.Windows.Threading;         // for Dispatcher
    using VersionTupleType = System.Tuple<string, string>;  // Gender, version

    // This is the ViewModel for the main Updater window.
    // Public pieces consist of the following:
    //    Constructor - constructs the view model, initializes stuff as necessary
    //    Commands - elements that allow UI to call methods and perform actions
    //    Properties for GUI to set and get
    //    ShowGuiChanged event to call when main gui needs to be updated

    // I have defined these here (internal):
    //    Delegate - ShowGuiEventHandler
    //    Method - OnShowGuiChanged 


    /// <summary>
    /// This is the view model for the telnedex updating tool
    /// </summary>
    internal class MainViewModel : INotifyPropertyChanged
    {
        #region Delegates

        /// <summary>
        /// Event handler for the OnShowGui event.
        /// </summary>
        public delegate void ShowGuiEventHandler(object source, EventArgs e);

        #endregion

        #region Events 
        /// <summary>
        /// Starts with an empty handler so raising the event needs no null check. The accessors
        /// below never remove that handler, so the field never becomes null.
        /// </summary>
        private ShowGuiEventHandler onShowGuiChanged = delegate { };
        /// <summary>
        /// Show changed event.
        /// </summary>
        public event ShowGuiEventHandler ShowGuiChanged
        {
            add
            {
                // Lock-free subscribe. Build the combined list from a snapshot, then publish it
                // with CompareExchange only if the field still holds that snapshot. If another
                // thread changed it in between, retry with the value CompareExchange returned.
                ShowGuiEventHandler tmp1 = onShowGuiChanged;

                ShowGuiEventHandler tmp2;
                do
                {
                    tmp2 = tmp1;
                    ShowGuiEventHandler tmp3 = (ShowGuiEventHandler)Delegate.Combine(tmp2, value);
                    tmp1 = System.Threading.Interlocked.CompareExchange(ref onShowGuiChanged, tmp3, tmp2);
                }
                while(tmp1 != tmp2);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove. Removing a handler that was never
                // added leaves the list as it was.
                ShowGuiEventHandler tmp1 = onShowGuiChanged;

                ShowGuiEventHandler tmp2;
                do
                {
                    tmp2 = tmp1;
                    ShowGuiEventHandler tmp3 = (ShowGuiEventHandler)Delegate.Remove(tmp2, value);
                    tmp1 = System.Threading.Interlocked.CompareExchange(ref onShowGuiChanged, tmp3, tmp2);
                }
                while(tmp1 != tmp2);
            }
        }
        /// <summary>
        /// Sends show gui changed event.
        /// </summary>
        private void OnShowGuiChanged(string prop)
        {
            // Raised on the calling thread. The ShowGUI setter raises the same event through the
            // dispatcher instead.
            onShowGuiChanged(this, new EventArgs());
        }
        /// <summary>
        /// Same empty-handler start as onShowGuiChanged, so subscribers may come and go without the
        /// field ever being null.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged = delegate( object e, PropertyChangedEventArgs g ) { return; };
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Same CompareExchange retry loop as the ShowGuiChanged accessors.
                PropertyChangedEventHandler tmp1 = propertyChanged;

                PropertyChangedEventHandler tmp2;
                do
                {
                    tmp2 = tmp1;
                    PropertyChangedEventHandler tmp3 = (PropertyChangedEventHandler)Delegate.Combine(tmp2, value);
                    tmp1 = System.Threading.Interlocked.CompareExchange(ref propertyChanged, tmp3, tmp2);
                }
                while(tmp1 != tmp2);
            }
            remove
            {
                PropertyChangedEventHandler tmp1 = propertyChanged;

                PropertyChangedEventHandler tmp2;
                do
                {
                    tmp2 = tmp1;
                    PropertyChangedEventHandler tmp3 = (PropertyChangedEventHandler)Delegate.Remove(tmp2, value);
                    tmp1 = System.Threading.Interlocked.CompareExchange(ref propertyChanged, tmp3, tmp2);
                }
                while(tmp1 != tmp2);
            }
        }
        private void OnPropertyChanged(string prop)
        {

            if(propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
        #endregion

        #region private vars
        /// <summary>
        /// These must match the property names exactly, because bindings match PropertyChanged by
        /// name.
        /// </summary>
        private const string ReminderPromptHiddenPropertyName = "ReminderPromptHidden";
        private const string TopPanelStringPropertyName       = "TopPanelString";

        private ObservableCollection<PrinterStatusItem> printerStatusList;
        private PrinterStatusService ss;
        private GeneralService gs;
        private Dispatcher disp;
        private ReminderManager rm;
        /// <summary>
        /// Set before CleanUp so status events raised during shutdown return early in
        /// OnStatusChangedHandler.
        /// </summary>
        private bool appIsExiting;
        /// <summary>
        /// Guards SendUpdateReports so reports go out at most once per run.
        /// </summary>
        private bool reportsSent;
        private bool versionInfoAvailable;

        private string product;
        private string version;
        private string strataDir;
        private string strataDataDir;
        private TelnedexApplication p3DApp;

        private bool allUpdatesTaken;
        private bool allSystemsAdded;
        private string buildNumberString;       // descriptive version number of this program
        private string copyrightString;         // descriptive copyright of this program from assembly
        private bool isSilent;                  // are we running in silent mode (i.e. from Autorun)?
        private ObservableCollection<PrinterUpdateItem> printerUpdateList;  // list of GUI printer stuff
        private ObservableCollection<ReminderManager> reminderList;         // list of reminder checkboxes
        private bool reminderPromptHidden;      // are we showing the "remind me in a week or less frequently" prompt?
        private bool showGUI;                   // are we showing the GUI?
        private string topPanelString;          // what message are we showing at the top of the window?
        private bool updateAvailable;           // do we have a newer version available
        private string versionString;           // descriptive version of this program

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for Main ViewModel. This is used to initialize all the properties, commands, etc,.
        /// </summary>
        public MainViewModel( Dispatcher dispatcher )
        {
            // The dispatcher may be null. In that case no printer items are added, ShowGUI never
            // raises ShowGuiChanged, and ExitApp shuts down only when the GUI is hidden.
            disp = dispatcher;        // The dispatcher is used to invoke on the UI thread later on.s

            // Exact, case-sensitive match on a whole argument, so "/Silent" or "-silent" does not
            // count.
            IsSilent = Environment.GetCommandLineArgs().Contains("/silent");   // launched from Autorun CD? 
            versionInfoAvailable = SoftwareVersionInfo.VersionInfoAvailable;

            // Did we not retrieve version info our of the database?
            if(!versionInfoAvailable)
            {
                // Shown only until StartServices runs, which always overwrites TopPanelString with
                // the up-to-date text.
                TopPanelString = Resources.TopPanel_NoUpdateData;
            }

            p3DApp = TelnedexApplication.FromProduct( TelnedexProducts.PRO );

            product = p3DApp.RootProgDataDirectoryName;

            // get the version of this app from the executing assembly
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            Version assemblyVersion    = executingAssembly.GetName().Version;
            version                    = string.Format( "{0}.{1}", assemblyVersion.Major, assemblyVersion.Minor, CultureInfo.InvariantCulture );

            // build dir variables for st[r]ata main and data install dirs
            strataDir     = Path.GetDirectoryName( executingAssembly.Location );

            string commonAppData = Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData );
            // For example, CommonApplicationData\<Brand>\<RootProgDataDirectoryName>\5.2.
            strataDataDir = Path.Combine( commonAppData, p3DApp.Brand, p3DApp.RootProgDataDirectoryName, version );

            // initialize reminder stuff
            rm = new ReminderManager();
            // The view binds to a one-item list that holds the same manager the handlers use.
            reminderList = new ObservableCollection<ReminderManager>();
            reminderList.Add( rm );

            // initialize commands
            UpdateButtonClickCommand = new UpdatePrinterCommand();
            ReleaseNotesClickCommand = new ReleaseNotesCommand();
            CancelSendUPGClickCommand = new CancelSendUPGCommand();
            CancelDownloadUPGClickCommand = new CancelDownloadUPGCommand();
            PasswordOKClickCommand = new PasswordOKCommand();
            PasswordCancelClickCommand = new PasswordCancelCommand();
            CloseClickCommand = new CloseCommand();
            ReminderCancelClickCommand = new ReminderCancelCommand();
            ReminderOKClickCommand = new ReminderOKCommand();
            AboutUpdaterClickCommand = new AboutUpdaterCommand();

            // initialize data stuff
            ReminderPromptHidden = true;
            UpdateAvailable = false;
            appIsExiting = false;
            allUpdatesTaken = true;         // don't un-hide close button right away - wait for info to determine
            ShowGUI = !IsSilent;            // hide GUI only if silent parameter is present
            reportsSent = false;
            AllSystemsAdded = false;            

            // build version strings and such
            SetVersionStrings();        

        }// ****** end MainViewModel constructor ******

        /// <summary>
        /// Starts Telnedex services and updates GUI
        /// </summary>
        public void StartServices()
        {
            // we're performing a full fledged gui update, so we're up to date
            // until status updates say otherwise - if we are current, then we'll
            // also use this topPanelString to display "no update data" below.
            TopPanelString = Resources.TopPanel_UpToDate;

            // The services need product and version, which the constructor has already set.
            gs = new GeneralService( product, version );

            ss = new PrinterStatusService( disp, product, version, 5, true, 0.1 );

            // This is the list CreatePrinterUpdateList walks. CleanUp clears it and drops it.
            printerStatusList = ss.GetPrinterStatus();

            // Created here, not in the constructor, so PrinterUpdateList stays null until
            // StartServices runs.
            printerUpdateList = new ObservableCollection<PrinterUpdateItem>();

            CreatePrinterUpdateList();

        }// ****** end StartServices ******


        /// <summary>
        /// Current list to populated upon start up and is sync to printerStatusList.
        /// </summary>
        private void CreatePrinterUpdateList()
        {
            // Each item is built, added and subscribed on the UI thread, because the view is bound
            // to printerUpdateList. Invoke blocks, so every item is in the list once the loop
            // ends.
            foreach( var statusItem in printerStatusList )
            {
                if( disp != null )
                {
                    disp.Invoke
                    (
                        DispatcherPriority.Normal,
                        new Action
                        (
                            delegate
                            {
                                PrinterUpdateItem printerUpdateItem = new PrinterUpdateItem( statusItem, versionInfoAvailable );
                                printerUpdateList.Add( printerUpdateItem );
                                // Subscribed after Add, so when the handler runs its item is
                                // already in PrinterUpdateList and Last() has something to return.
                                printerUpdateItem.PropertyChanged += new PropertyChangedEventHandler( OnStatusChangedHandler );
                            }
                        )
                    ); // *** end disp Invoke

                } // *** end if disp

            } // *** end foreach

            // Checked on the status list, not the update list. Without a dispatcher the update
            // list stays empty even when printers exist.
            if( printerStatusList.Count < 1 )
            {
                // we're coming up empty, so we don't want the "up to date" message showing for now
                TopPanelString = Resources.TopPanel_NoSystems;

                // No item will report, so a hidden run ends here.
                if( !ShowGUI )
                {
                    ExitApp();
                }
            }

            // Set only after every item has been added. Until then OnStatusChangedHandler
            // refreshes UpdateAvailable but does not decide whether to exit or show the window.
            AllSystemsAdded = true;

        } // ****** end CreatePrinterUpdateList ******
        #endregion

        #region Event Handlers

        /// <summary>
        /// Checks the reminder status upon shut down event by initializing the reminder class  
        /// which also looks up printer objects and check versions against current firmware 
        /// installed in st[r]ata.
        /// </summary>
        private void CheckReminderStatus()
        {
                // Initialize runs before the subscription, so any PropertyChanged that rm raises
                // inside Initialize does not reach the handler.
                rm.Initialize( printerUpdateList );

                rm.PropertyChanged += new PropertyChangedEventHandler( OnReminderManagerPropertyChangedHandler );

        }// ****** end CheckReminderStatus ******

        /// <summary>
        /// Assigns string values to GUI display variables
        /// </summary>
        private void SetVersionStrings()
        {
            // the application version
            Assembly executingAssembly  = Assembly.GetExecutingAssembly();
            Version  assemblyVersion    = executingAssembly.GetName().Version;
            // VersionNumber takes {0}=major and {1}=minor, e.g. 5.2 gives "Version 5.2".
            // BuildNumber takes {0}=revision, e.g. 1.0.4821.13001 gives "Build 13001".
            VersionString     = string.Format( Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources.Resources.VersionNumber,   assemblyVersion.Major, assemblyVersion.Minor );
            BuildNumberString = string.Format( Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources.Resources.BuildNumber,    assemblyVersion.Revision );

            // the application copyright
            // get list of attributes for this assembly
            object[] attributes = executingAssembly.GetCustomAttributes( typeof( AssemblyCopyrightAttribute ), false );
            string copyright = "";
            // If there was no Copyright attribute, return empty string.
            if( attributes.Length > 0 )
            {
                // note: there is only one copyright attribute in the scope of this method.
                copyright = ((AssemblyCopyrightAttribute)(attributes[0])).Copyright;
            }
            CopyrightString = copyright;
        }// ****** end SetVersionStrings ******

        /// <summary>
        /// Event Handler for printer status updates.
        /// </summary>
        public void OnStatusChangedHandler( object sender, PropertyChangedEventArgs e )
        {
            // This handler only moves UpdateAvailable from false to true. Once it is true, later
            // status changes do not re-check it, and the top text keeps the with-updates message.
            if( !UpdateAvailable )
            {
                CheckForUpdateAvailable();
                if( UpdateAvailable )   // now there is one
                {
                    TopPanelString = Resources.TopPanel_WithUpdates;
                }
            }

            // Visible window, shutdown in progress, or list still filling: stop here. The rest
            // applies only to a hidden run that must decide whether to exit or show itself.
            if( ShowGUI || appIsExiting || !AllSystemsAdded )
            {
                return;
            }

            // is the state still "..." or "" because it doesn't really exist or is not complete yet?
            if( PrinterUpdateList.Last<PrinterUpdateItem>().StatusItem.StatusString == "..." ||
                PrinterUpdateList.Last<PrinterUpdateItem>().StatusItem.StatusString == "" )
            {               
                // Still waiting. The last printer's status is taken as the sign that every printer
                // has reported.
                return;
            }

            // once we've determined that we are no longer updating we can run these code 
            // blocks once.
            if( !UpdateAvailable )
            {

                // exit now because we don't have updates
                ExitApp();

                // Nothing to offer, so a hidden run exits without ever showing the window.
                return;

            }// *** end if !UpdateAvailable

            // The window appears only if the user earlier asked for a reminder next week, or if rm
            // overrides a never-remind choice. Otherwise the run ends quietly.
            CheckReminderStatus();

            if( rm.SavedRemindNextWeek )
            {
                // show gui
                ShowGUI = true;
            }
            else if( rm.OverrideNeverRemind )
            {
                ShowGUI = true;
            }
            else
            {
                ExitApp(); // it was launched from CD so, shut down           
            }

        } // ****** end OnStatusChangedHandler ******

        /// <summary>
        /// Event handler for any changes to the ReminderManager.
        /// </summary>
        public void OnReminderManagerPropertyChangedHandler( object sender, PropertyChangedEventArgs e )
        {            
            // Did we cancel?
            if( e.PropertyName == "IsCanceled" )
            {
                // Setting ReminderPromptHidden clears rm.IsCanceled. If rm raises IsCanceled again
                // for that, this check sees false and does nothing.
                if( rm.IsCanceled )
                {
                    ReminderPromptHidden = true;
                }
            }
            else if( e.PropertyName == "OptionSelected" )
            {
                                // Did a user choose a reminder
                
                rm.SaveVersionList();

                // we want to exit as programs running from CD should be shutting down
                ExitApp();
            }

        } // ****** end OnReminderManagerPropertyChangedHandler ******

        /// <summary>
        /// Checks for newer updates available based on the target version of a printer from 
        /// the database for a certain gender.
        /// </summary>
        private void CheckForUpdateAvailable()
        {
            // Version comparison is numeric per component: 10.1 > 9.5, unlike a string comparison.
            // Missing parts count as lower, so "5.2.0" is newer than "5.2". "" and "..." are
            // excluded first because Version cannot parse them.
            foreach( PrinterUpdateItem printerUpdateItem in PrinterUpdateList )
            {
                // When a system's TargetVersion > CurrentVersion and we can poll it -> a new update exists.
                if(printerUpdateItem.TargetVersion != ""                                            && 
                   printerUpdateItem.TargetVersion != "..."                                         &&
                   printerUpdateItem.CurrentVersion != ""                                           &&
                   printerUpdateItem.CurrentVersion != "..."                                        &&
           new Version(printerUpdateItem.TargetVersion) > new Version(printerUpdateItem.CurrentVersion) &&
                   !printerUpdateItem.UpdateComplete )
                {
                    UpdateAvailable = true; // one has be found
                }

            }// *** end foreach

        }// ****** end CheckForUpdateAvailable ******      

        /// <summary>
        /// Checks for updates not taken by users.
        /// </summary>
        public void CheckForUpdatesNotTaken()
        {
            // Returns with allUpdatesTaken unchanged, which is true from the constructor, when
            // there are no printers or no version data.
            if( PrinterUpdateList.Count < 1 || !versionInfoAvailable )
            {
                return;
            }

            allUpdatesTaken = true; // innocent until proven guilty

            // Same test as CheckForUpdateAvailable, plus SoftwareUpToDate must be false.
            foreach( PrinterUpdateItem printerUpdateItem in PrinterUpdateList )
            {
                // A software update has not been taken on a system when 
                // TargetVersion > CurrentVersion and we can poll it.
                if(!printerUpdateItem.SoftwareUpToDate               &&
                    printerUpdateItem.TargetVersion     != "..."     &&
                    printerUpdateItem.TargetVersion     != ""        &&
                    printerUpdateItem.CurrentVersion    != "..."     &&
                    printerUpdateItem.CurrentVersion    != ""        &&
            new Version(printerUpdateItem.TargetVersion) > new Version(printerUpdateItem.CurrentVersion) &&
                    !printerUpdateItem.UpdateComplete )
                {
                    allUpdatesTaken = false; // we're guilty after all
                }

            }// *** end foreach

        }// ****** end CheckForUpdatesNotTaken ******

        /// <summary>
        /// Sends the system reports on a printer/system upon update completion.
        /// </summary>
        private void SendUpdateReports()
        {
            // only send reports once
            if( reportsSent )
            {
                return;
            }

            // The flag is set before anything is sent, so a failure partway through is never
            // followed by a second pass that resends the earlier reports.
            reportsSent = true;

            // go through the list of printers and send reports as they become available
            foreach( PrinterUpdateItem printerUpdateItem in PrinterUpdateList )
            {
                // Only items flagged for reporting are sent, e.g. once release notes were opened.
                if( printerUpdateItem.SendReport )
                {
                    UpdateSystemReport.SendSystemReport( printerUpdateItem.ReportData );                    
                }

            }// ****** end foreach

        }// ****** end SendUpdateReports ******

        /// <summary>
        /// Gracefully shuts down updater.
        /// </summary>
        public void ExitApp()
        {            
            // Shutdown runs on the UI thread. Invoke blocks the caller until CleanUp and Shutdown
            // return. Without a dispatcher, the app exits only if the window is hidden.
            if( disp != null )
            {
                disp.Invoke
                (
                    DispatcherPriority.Normal,
                    new Action
                    (
                        delegate
                        {
                            // Set first so status events raised during CleanUp stop early in
                            // OnStatusChangedHandler.
                            appIsExiting = true;
                            CleanUp();
                            Application.Current.Shutdown();
                        }
                    )
                );
            }
            else if(!ShowGUI)
            {
                appIsExiting = true;
                CleanUp();
                Application.Current.Shutdown();
            }

        }// ****** end ExitApp ******

        /// <summary>
        /// Cleans up any threads.
        /// </summary>
        public void CleanUp()
        {
            // A non-null ss means StartServices ran and CleanUp has not. ss is cleared at the end,
            // so this block runs at most once.
            if( ss != null )
            {
                // before we cleanup services, tell API to stop, so we don't head into press release hell.
                TelnedexInteropAPI.CancelAsync();
                printerStatusList.Clear();
                printerStatusList = null;
                gs = null;
                ss.Shutdown();
                // Reads PrinterUpdateList, which CleanUp does not clear, so each item's report
                // data is still available after printerStatusList is dropped.
                SendUpdateReports();
                ss = null;
            }
        }// ****** end CleanUp ******

        #endregion

        #region public members

        #region Commands

        public ICommand UpdateButtonClickCommand { get; private set; }
        public ICommand ReleaseNotesClickCommand { get; private set; }
        public ICommand CancelSendUPGClickCommand { get; private set; }
        public ICommand CancelDownloadUPGClickCommand { get; private set; }
        public ICommand PasswordOKClickCommand { get; private set; }
        public ICommand PasswordCancelClickCommand { get; private set; }
        public ICommand CloseClickCommand { get; private set; }
        public ICommand ReminderCancelClickCommand { get; private set; }
        public ICommand ReminderOKClickCommand { get; private set; }
        public ICommand AboutUpdaterClickCommand { get; private set; }

        #endregion

        #region  Properties

        /// <summary>
        /// Gets whether each item in the update list has its update complete.
        /// </summary>
        public bool AllUpdatesTaken
        {
            get
            {
                return allUpdatesTaken;
            }
            // No change notification; the view is not told when this changes.
            // CheckForUpdatesNotTaken writes the field directly.
            private set
            {
                allUpdatesTaken = value;
            }
        }

        /// <summary>
        /// Gets whether all the systems have been added.
        /// </summary>
        public bool AllSystemsAdded
        {
            get
            {
                return allSystemsAdded;
            }
            private set
            {
                allSystemsAdded = value;
            }
        }

        /// <summary>
        /// String indicating the build number of this program.
        /// This will have a string like "Build 130001", to be displayed on the title bar.
        /// It is automatically derived from the AssemblyInfo.cs file.
        /// at attribute: AssemblyVersion("1.0.*")
        /// </summary>
        public string BuildNumberString
        {
            get
            {
                return buildNumberString;
            }
            private set
            {
                buildNumberString = value;
            }
        }

        /// <summary>
        /// String indicating the copyright info of this program,
        /// to be displayed on the title bar. It is automatically derived from the
        /// AssemblyInfo.cs file, though any edits to that file are not
        /// reflected in it until Build is selected from the menu.
        /// </summary>
        public string CopyrightString
        {
            get
            {
                return copyrightString;
            }
            private set
            {
                copyrightString = value;
            }
        }

        /// <summary>
        /// Did we get run in silent mode?
        /// </summary>
        public bool IsSilent
        {
            get
            {
                return isSilent;
            }
            private set
            {
                isSilent = value;
            }
        }

        /// <summary>
        /// List of updates for printers.
        /// </summary>
        public ObservableCollection<PrinterUpdateItem> PrinterUpdateList
        {
            get 
            { 
                return printerUpdateList; 
            }
            private set
            {
                printerUpdateList = value;
            }
        }
        /// <summary>
        /// List of reminder manager checkboxes.
        /// </summary>
        public ObservableCollection<ReminderManager> ReminderList
        {
            get 
            { 
                return reminderList; 
            }
            private set
            {
                reminderList = value;
            }
        }

        /// <summary>
        /// Gets/Sets whether the reminder manager prompt is hidden.
        /// </summary>
        public bool ReminderPromptHidden
        {
            get
            {
                return reminderPromptHidden;
            }
            set
            {
                if( reminderPromptHidden != value )
                {
                    // rm must already exist here. The constructor creates rm before it first sets
                    // ReminderPromptHidden to true, which differs from the default false and so
                    // always notifies.
                    reminderPromptHidden = value;

                    // we've either pressed x or toggled visibility, so 
                    // clear this variable to false so we can detect true set later.
                    rm.IsCanceled = false;

                    OnPropertyChanged( MainViewModel.ReminderPromptHiddenPropertyName ); //"ReminderPromptHidden"
                }
            }
        }

        /// <summary>
        /// Gets/Sets whether to show the main gui.
        /// </summary>
        public bool ShowGUI
        {
            get
            {                
                return showGUI;
            }
            set
            {

                if( showGUI != value )
                {
                    showGUI = value;
                    
                }
                
                // The event is raised every time true is assigned, even if ShowGUI was already
                // true. Assigning false never raises it.
                if( disp != null )
                {
                    if( ShowGUI )
                    {

                        disp.Invoke
                        (
                            DispatcherPriority.Normal,
                            new Action
                            (
                                delegate
                                {
                                    onShowGuiChanged( this, new EventArgs() ); 
                                }
                            )
                        ); // ** end dispatcher

                    }// ** end if( ShowGUI )

                }// ***** end if disp != null
            }
        }

        /// <summary>
        /// Gets/Sets the text that appears above the printer updates.
        /// </summary>
        public string TopPanelString
        {
            get
            {
                return topPanelString;
            }
            // Notifies on every set, even when the text is unchanged.
            private set
            {
                topPanelString = value;
                OnPropertyChanged( MainViewModel.TopPanelStringPropertyName ); // "TopPanelString"
            }
        }

        /// <summary>
        /// Gets/Sets the boolean to see if an update is available.
        /// </summary>
        public bool UpdateAvailable
        {
            get
            {
                return updateAvailable;
            }
            set
            {
                // No change notification, so bindings do not see UpdateAvailable change.
                if( updateAvailable != value )
                {
                    updateAvailable = value;
                }
            }
        }

        /// <summary>
        /// String indicating the version of this program.
        /// This will have a string like "Version 1.0", to be displayed on the title bar.
        /// It is automatically derived from the AssemblyInfo.cs file.
        /// at attribute: AssemblyVersion("1.0.*")
        /// </summary>
        public string VersionString
        {
            get
            {
                return versionString;
            }
            private set
            {
                versionString = value;
            }
        }

        #endregion

        #endregion

    }// ****** end class MainViewModel ******

}// ****** end Telnedex.GUI.Apps.TelnedexUpdater.ViewModel
