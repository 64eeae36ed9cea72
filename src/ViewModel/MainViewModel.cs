using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Telnedex.GUI.Apps.TelnedexUpdater.Commands;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Reminder;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.TelnedexInterop;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;
using Telnedex.ServiceLayer.General;
using Telnedex.ServiceLayer.PrinterStatus;
using Telnedex.ServiceTypes.PrinterStatus;

namespace Telnedex.GUI.Apps.TelnedexUpdater.ViewModel
{
	/// <summary>
	/// View model for the main window. It lists each printer's update state and closes itself in
	/// silent mode once every printer's target is known.
	/// </summary>
	internal class MainViewModel : INotifyPropertyChanged
	{
		#region Fields
		private ObservableCollection<PrinterStatusItem> printerStatusList;
		private PrinterStatusService ss;
		private GeneralService gs;
		private Dispatcher disp;
		private ReminderManager rm;
		private bool appIsExiting;
		private bool reportsSent;
		private bool versionInfoAvailable;
		private DateTime startTime;
		private string product;
		private string version;
		private string strataDir;
		private string strataDataDir;
		private TelnedexApplication p3DApp;
		private const int TIME_OUT_IN_MINUTES = 30;
		#endregion

		#region Construction/Initialization
		/// <summary>
		/// The dispatcher may be null. In that case no update items are created and ExitApp only
		/// shuts down a hidden app.
		/// </summary>
		public MainViewModel(Dispatcher dispatcher)
		{
			startTime = DateTime.Now;
			disp = dispatcher;

			// Determine if this is being run in silent mode 
			IsSilent = Environment.GetCommandLineArgs().Contains("/silent");

			// Determine if version info was communicated successfully to the updater
			versionInfoAvailable = SoftwareVersionInfo.VersionInfoAvailable;

			// Check if Software Versions could not be retrieved
			if (!versionInfoAvailable)
			{
				TopPanelString = Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources.Resources.TopPanel_NoUpdateData;
			}

			// Initialize app/version info
			p3DApp = TelnedexApplication.FromProduct(TelnedexProducts.PreFix);
			product = p3DApp.RootProgDataDirectoryName;
			Assembly a = Assembly.GetExecutingAssembly();
			Version v = a.GetName().Version;
			version = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", v.Major, v.Minor);

			strataDir = Path.GetDirectoryName(a.Location);
			string progDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			strataDataDir = Path.Combine(progDataDir, p3DApp.Brand, p3DApp.RootProgDataDirectoryName, version);

			// Setup Reminder Prompt
			rm = new ReminderManager();
			reminderList = new ObservableCollection<ReminderManager>();
			reminderList.Add(rm);


			// Setup command event handlers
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
			BasicURLClickCommand = new BasicURLCommand();

			// Initialize properties/variables
			ReminderPromptHidden = true;
			UpdateAvailable = false;
			appIsExiting = false;
			allUpdatesTaken = true;
			ShowGUI = !IsSilent;
			reportsSent = false;
			AllSystemsAdded = false;
			SetVersionStrings();
		}

		// Start communication with printers
		public void StartServices()
		{
			TopPanelString = Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources.Resources.TopPanel_UpToDate;

			gs = new GeneralService(product, version);
			ss = new PrinterStatusService(disp, product, version, 5, true, 0.10);
			printerStatusList = ss.GetPrinterStatus();

			printerUpdateList = new ObservableCollection<PrinterUpdateItem>();
			CreatePrinterUpdateList();
		}

		// Build the printer update list from the printer status list
		private void CreatePrinterUpdateList()
		{
			foreach (PrinterStatusItem p in printerStatusList)
			{
				if (disp != null)
				{
					// Items are added to the bound collection synchronously on the dispatcher
					// thread. With no dispatcher nothing is added, so the list counts compared in
					// OnStatusChangedHandler never match.
					disp.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						var pu = new PrinterUpdateItem(p, versionInfoAvailable);
						printerUpdateList.Add(pu);

						// Setup monitoring for existing (and soon to be existing) printers
						pu.PropertyChanged += OnStatusChangedHandler;
					}));
				}
			}

			// Check if no connection with any printers was established/found
			if (printerStatusList.Count < 1)
			{
				TopPanelString = Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources.Resources.TopPanel_NoSystems;

				// No item will report, so a hidden run ends here.
				if (!ShowGUI)
				{
					ExitApp();
				}
			}
		}
		#endregion

		#region Event Handlers
		// If user(s) have selected We'll Remind You Next Week option, this list is referenced when the GUI comes up
		// to reduce the amount of updates to be listed.
		private void CheckReminderStatus()
		{
			rm.Initialize(printerUpdateList);
			// Subscribes on each call, so each call adds another handler.
			rm.PropertyChanged += OnReminderManagerPropertyChangedHandler;
		}

		// Get strings that reference GUI Versioning
		private void SetVersionStrings()
		{
			// Retrieve assembly and version data from associated assembly
			var a = Assembly.GetExecutingAssembly();
			var v = a.GetName().Version;

			// Get Version #, and Build #
			VersionString = string.Format(Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources.Resources.VersionNumber, v.Major, v.Minor);
			BuildNumberString = string.Format(Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources.Resources.BuildNumber, v.Build);

			// Get Copyright data
			object[] copyrightAttributes = a.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
			string copyright = "";
			if (copyrightAttributes.Length != 0)
			{
				copyright = ((AssemblyCopyrightAttribute)copyrightAttributes[0]).Copyright;
			}

			CopyrightString = copyright;
		}

		// Update is displayed if:
		//  (1) Insight determines an update is available for the integrated system(s)
		// This indicates to the user that an update may be available.  Not all
		// systems in the list may have updates.
		public void OnStatusChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			// Check for available updates
			if (!UpdateAvailable)
			{
				// UpdateAvailable is only ever set from false to true here. Once true it is not
				// re-evaluated.
				CheckForUpdateAvailable();

				if (UpdateAvailable)
				{
					TopPanelString = Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources.Resources.TopPanel_WithUpdates;
				}
			}

			// Check for app-timeout
			if (DateTime.Now - startTime > TimeSpan.FromMinutes(TIME_OUT_IN_MINUTES))
			{
				if (!ShowGUI)
				{
					Trace.WriteLine("SUM:  Time limit reached.  Exiting application.");
					ExitApp();
				}
			}

			// Check if all systems have been added
			if (!AllSystemsAdded)
			{
				// Compare if all systems are being monitored in case other props changed first
				if (printerStatusList.Count == PrinterUpdateList.Count)
				{
					foreach (PrinterUpdateItem p in PrinterUpdateList)
					{
						// Check if any systems haven't determined whether an update is available
						if (!p.TargetDetermined)
						{
							return;
						}
					}

					// If all systems have been added and no updates are required, auto-close the GUI application
					// needed when initialized with GUI already hidden and a version-change fires before all systems can be added.
					AllSystemsAdded = true;
				}
			}

			// Check if no updates are available and GUI isn't currently visible, exit the application if not
			if (!ShowGUI && !appIsExiting && AllSystemsAdded)
			{
				// A last item showing "..." or "" is treated as still pending, so the silent-mode
				// decision waits for a later change event.
				if (PrinterUpdateList.Last().StatusItem.StatusString == "..." || PrinterUpdateList.Last().StatusItem.StatusString == "")
				{
					return;
				}

				if (!UpdateAvailable)
				{
					// No updates available on any systems, closing application
					ExitApp();
					return;
				}

				// Otherwise, updates are available.  if needed... display the gui
				CheckReminderStatus();
				// Either reminder flag brings up the window instead of exiting silently.
				if(rm.SavedRemindNextWeek)
				{
					// Transition to GUI mode
					ShowGUI = true;
					return;
				}

				if(rm.OverrideNeverRemind)
				{
					// Transition to GUI mode
					ShowGUI = true;
					return;
				}

				// Still no updates come up - either because 
				// (1) Never remind is selected (both tag and override)
				// (2) Remind Next Week is selected, but there are no unconfigured systems where they had to override
				//        and show UI for confirmation.
				ExitApp();
			}
		}

		public void OnReminderManagerPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "IsCanceled":
					if (rm.IsCanceled)
					{
						ReminderPromptHidden = true;
					}
					break;
				// A chosen reminder option saves the version list before exiting, so it is stored
				// before CleanUp runs.
				case "OptionSelected":
					rm.SaveVersionList();
					ExitApp();
					break;
			}
		}

		// Check if an update(s) is available 
		private void CheckForUpdateAvailable()
		{
			// Check if current version numbers are different
			foreach (PrinterUpdateItem p in PrinterUpdateList)
			{
				// "" and "..." are placeholders that new Version cannot parse, so they are
				// skipped, as is a current version not known yet. Parsed versions compare by
				// component: "1.10" is newer than "1.9", and "2.1" is older than "2.1.0".
				if (p.TargetVersion != "" && p.TargetVersion != "..." && p.CurrentVersion != "" && p.CurrentVersion != "...")
				{
					// Check version numbers
					if (new Version(p.TargetVersion) > new Version(p.CurrentVersion))
					{
						// Version number is higher, has update been taken?
						if (p.UpdateComplete == false)
						{
							UpdateAvailable = true;
						}
					}
				}
			}
		}

		// Check if all updates are taken
		public void CheckForUpdatesNotTaken()
		{
			// Ignore if no detected systems found or Version Info could not be retrieved
			if (PrinterUpdateList.Count < 1 || !versionInfoAvailable)
			{
				return;
			}

			// Recomputed from true on every call. The early return above leaves the previous
			// value, which starts as true.
			allUpdatesTaken = true;
			foreach (PrinterUpdateItem p in PrinterUpdateList)
			{
				if (!p.SoftwareUpToDate)
				{
					if (p.TargetVersion != "..." && p.TargetVersion != "" && p.CurrentVersion != "" && p.CurrentVersion != "...")
					{
						if (new Version(p.TargetVersion) > new Version(p.CurrentVersion))
						{
							// Version number is higher, has update been taken?
							if (p.UpdateComplete == false)
							{
								allUpdatesTaken = false;
							}
						}
					}
				}
			}
		}

		private void SendUpdateReports()
		{
			if (reportsSent)
			{
				return;
			}

			// The flag is set before sending, so reports go out at most once even if CleanUp runs
			// again.
			reportsSent = true;
			foreach (PrinterUpdateItem p in PrinterUpdateList)
			{
				if (p.SendReport)
				{
					UpdateSystemReport.SendSystemReport(p.ReportData);
				}
			}
		}

		public void ExitApp()
		{
			if (disp != null)
			{
				// Invoke blocks until shutdown has run on the dispatcher thread. appIsExiting is
				// set first so later status events skip the silent-exit block.
				disp.Invoke(DispatcherPriority.Normal, new Action(() =>
				{
					appIsExiting = true;
					CleanUp();
					Application.Current.Shutdown();
				}));
			}
			else
			{
				// Without a dispatcher the app shuts down only while the window is hidden.
				if (!ShowGUI)
				{
					appIsExiting = true;
					CleanUp();
					Application.Current.Shutdown();
				}
			}
		}

		public void CleanUp()
		{
			// Check if services were started
			if (ss != null)
			{
				// Close any ongoing communications
				TelnedexInteropAPI.CancelAsync();

				// Finished with data 
				printerStatusList.Clear();
				printerStatusList = null;
				gs = null;

				// Shutting down communication service with printers
				ss.Shutdown();

				//Send any update reports if available
				SendUpdateReports();

				ss = null;
			}
		}
		#endregion

		#region Public Properties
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
		public ICommand BasicURLClickCommand { get; private set; }

		public bool AllUpdatesTaken
		{
			get { return allUpdatesTaken; }
			private set { allUpdatesTaken = value; }
		}

		public bool AllSystemsAdded
		{
			get { return allSystemsAdded; }
			private set { allSystemsAdded = value; }
		}

		public string BuildNumberString
		{
			get { return buildNumberString; }
			private set { buildNumberString = value; }
		}

		public string CopyrightString
		{
			get { return copyrightString; }
			private set { copyrightString = value; }
		}

		public bool IsSilent
		{
			get { return isSilent; }
			private set { isSilent = value; }
		}

		public ObservableCollection<PrinterUpdateItem> PrinterUpdateList
		{
			get { return printerUpdateList; }
			private set { printerUpdateList = value; }
		}

		public ObservableCollection<ReminderManager> ReminderList
		{
			get { return reminderList; }
			private set { reminderList = value; }
		}

		public bool ReminderPromptHidden
		{
			get { return reminderPromptHidden; }
			set
			{
				if(reminderPromptHidden != value)
				{
					reminderPromptHidden = value;
					// Every change clears rm.IsCanceled, so rm must exist before this setter runs.
					// The constructor creates it before setting ReminderPromptHidden.
					rm.IsCanceled = false;
					OnPropertyChanged(ReminderPromptHiddenPropertyName);
				}
			}
		}

		public bool ShowGUI
		{
			get { return showGUI; }
			set
			{
				if (showGUI != value)
				{
					showGUI = value;
				}

				// ShowGuiChanged is raised on every set to true, even when already true. This
				// includes the constructor, before any subscriber can attach.
				if ((disp != null) && ShowGUI)
				{
					disp.Invoke(DispatcherPriority.Normal, new Action(() =>
					{
						ShowGuiChanged(this, new EventArgs());
					}));
				}
			}
		}

		public string TopPanelString
		{
			get { return topPanelString; }

			private set
			{
				// Notifies on every set, even when the text is unchanged.
				topPanelString = value; 
				OnPropertyChanged(TopPanelStringPropertyName);
			}
		}

		public bool UpdateAvailable
		{
			get { return updateAvailable; }
			// No change notification is raised for this property.
			set
			{
				if (updateAvailable != value)
				{
					updateAvailable = value;
				}
			}
		}

		public string VersionString
		{
			get { return versionString; }
			private set { versionString = value; }
		}
		#endregion

		#region UI changes (promptchanges) observable collections
		const string ReminderPromptHiddenPropertyName = "ReminderPromptHidden";
		#endregion

		#region UI properties observing changes
		const string TopPanelStringPropertyName = "TopPanelString";
		#endregion
		
		#region Event handlers
		/// <summary>
		/// The empty default delegate lets the event be raised without a null check.
		/// </summary>
		public event ShowGuiEventHandler ShowGuiChanged = delegate { };
		public delegate void ShowGuiEventHandler(object source, EventArgs e);
		private void OnShowGuiChanged(string prop)
		{
			ShowGuiChanged(this, new EventArgs());
		}

		public event PropertyChangedEventHandler PropertyChanged = delegate { };
		private void OnPropertyChanged(String prop)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(prop));
			}
		}
		#endregion

		#region Fields (Private)
		private bool allUpdatesTaken;
		private bool allSystemsAdded;
		private string buildNumberString;
		private string copyrightString;
		private bool isSilent;
		private ObservableCollection<PrinterUpdateItem> printerUpdateList;
		private ObservableCollection<ReminderManager> reminderList;
		private bool reminderPromptHidden;
		private bool showGUI;
		private string topPanelString;
		private bool updateAvailable;
		private string versionString;
		#endregion
	}
}
