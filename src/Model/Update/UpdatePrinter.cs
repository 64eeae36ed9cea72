/*
 * Runs one update attempt for a printer item through authentication, password check, download and
 * send, moving from step to step on state changes instead of calling the steps in sequence. The
 * constructor subscribes to the state manager, the printer item, a DownloadUpgrade instance and
 * the shared interop job. Each step advances the state manager, whose StateChanged callback starts
 * the next step. ResetUpdateProcess and the successful send path detach these subscriptions and
 * set AttemptCompleted. A user cancel arrives as the printer item's IsCanceled property and,
 * depending on the current state, cancels the download, cancels the send or just resets.
 */
using Telnedex.GUI.Apps.TelnedexUpdater.Events;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.TelnedexInterop;
using Telnedex.Insight.Interop;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.Update
{
	internal class UpdatePrinter : INotifyPropertyChanged
	{
		private PrinterUpdateItem pui;
		/// <summary>
		/// Created once per instance; its property events carry the download outcome into
		/// OnDownloadPropertyChangedHandler.
		/// </summary>
		private DownloadUpgrade downloadUpgradeItem;
		private UpdateStateManager StateManager;

		private const string CurrentUpdateStatePropertyName = "CurrentUpdateState";
		private UpdateState currentUpdateState;
		private const string IsCanceledPropertyName = "IsCanceled";
		private bool isCanceled;
		private const string AttemptCompletedPropertyName = "AttemptCompleted";
		private bool attemptCompleted;

		public event PropertyChangedEventHandler PropertyChanged = delegate { };

		// Constructor
		public UpdatePrinter(PrinterUpdateItem printerUpdateItem)
		{
			IsCanceled = false;
			pui = printerUpdateItem;
			AttemptCompleted = false;

			if (pui != null)
			{
				pui.DownloadError = false;
				pui.SendUPGError = false;
			}

			// Update State Manager
			StateManager = new UpdateStateManager();
			StateManager.StateChanged += OnStateManagerChangedHandler;

			// Printer Item property changed hook
			pui.PropertyChanged += OnPrinterItemPropertyChangedHandler;

			// Download Upgrade Item
			downloadUpgradeItem = new DownloadUpgrade();
			downloadUpgradeItem.ProgressChanged += pui.OnDownloadProgressChangedHandler;
			downloadUpgradeItem.PropertyChanged += OnDownloadPropertyChangedHandler;

			// Upgrade Send Events
			TelnedexInteropAPI.apiJob.AdminProgressChanged += pui.OnDownloadProgressChangedHandler;
			TelnedexInteropAPI.apiJob.SendUPGCompleted += OnSendUPGCompletedHandler;
		}

		public void newStartUpdateProcess()
		{
			CheckAuthentication();
		}

		// Start update process.
		private void CheckAuthentication()
		{
			// Authentication is tried only while the item is unauthenticated; an item that is
			// already authenticated goes straight to the password check.
			if (pui.SystemAuthenticated == false)
			{
				pui.AuthenticationResult =
					AuthenticateSerial.AuthenticateBySerialNumber(pui);

				if (pui.AuthenticationResult == "OK")
				{
					// System is now authenticated.
					pui.SystemAuthenticated = true;
					pui.ReportData.Authenticated = "1";
					CheckPassword();
				}
				else if (!pui.AuthenticationResult.Contains("Reason 6") && !pui.RequiresAuthentication)
				{
					pui.SystemAuthenticated = true;
					CheckPassword();
				}
				else
				{
					StateManager.AuthenticationFailed();
					ResetUpdateProcess();
					pui.UpdateButtonEnabled = false;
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
			Trace.WriteLine($@"*** UpdatePrinter - Checking password...");

			string password = TelnedexInteropAPI.GetPassword(pui);

			// An empty password goes straight to upgrade. Otherwise the item waits in
			// NeedsPassword until PasswordOK turns true, which OnPrinterItemPropertyChangedHandler
			// turns into ReadyForUpgrade.
			if (password != "" && !pui.PasswordOK)
				StateManager.NeedsPassword();
			else
				StateManager.ReadyForUpgrade();
		}

		// Start Download
		public void DownloadUPG()
		{
			// A previous download error blocks further downloads until the flag is cleared, as the
			// constructor does.
			if (!pui.DownloadError)
			{
				Trace.WriteLine($@"***  Start Downloading UPG.  Current system:  {pui.StatusItem.Printer.Name}");

				StateManager.StartDownload();
				// When a full-size file is already present, AlreadyDownloaded is raised during
				// this call, so the counter below is not incremented for a reused file.
				downloadUpgradeItem.DownloadUpgFile(pui.NewVersionUpgURL, pui.UpgSavePath);

				// No network traffic if this UPG has been downloaded already.
				if (!downloadUpgradeItem.AlreadyDownloaded)
					pui.ReportData.DownloadAttempts++;
			}
		}

		// Cancel Download UPG
		private void CancelDownloadUPG()
		{
			Trace.WriteLine($@"***  Cancel Downloading UPG.  Current system:  {pui.StatusItem.Printer.Name}");

			downloadUpgradeItem.CancelDownload();
			ResetUpdateProcess();
		}

		// Send UPG
		private void SendUPG()
		{
			Trace.WriteLine($@"***  Start Sending UPG.  Current system:  {pui.StatusItem.Printer.Name}");

			// Sending needs both the downloaded file and a printer status of "Upgrade"; if either
			// is missing, the attempt ends.
			if (File.Exists(pui.UpgSavePath)
				&& pui.StatusItem.StatusString == "Upgrade")
			{
				// On success the state moves to sending, and the result is then awaited from
				// SendUPGCompleted.
				bool UpgSent = TelnedexInteropAPI.sendUPG(pui);

				// Error in sending UPG.
				if (!UpgSent)
				{
					ResetUpdateProcess();
				}
				else
				{
					StateManager.StartSendUPG();
					pui.ReportData.UpgSendAttempts++;
				}
			}
			else // UPG Either not found or system not in upgrade mode.
			{
				Trace.WriteLine($@"*** UPG not sent. ***");
				ResetUpdateProcess();
			}
		}

		// Cancel Send UPG
		private void CancelSendUPG()
		{
			Trace.WriteLine($@"***  Cancel Sending UPG.  Current system:  {pui.StatusItem.Printer.Name}");

			TelnedexInteropAPI.apiJob.CancelAsync();
			ResetUpdateProcess();
		}

		// Clean-up
		private void ResetUpdateProcess()
		{
			Trace.WriteLine($@"*** Resetting Update Process...");

			if (StateManager.CurrentUpdateState != UpdateState.AuthenticationFailed)
				StateManager.ReadyForUpgrade();

			pui.PropertyChanged -= OnPrinterItemPropertyChangedHandler;
			StateManager.StateChanged -= OnStateManagerChangedHandler;
			downloadUpgradeItem.ProgressChanged -= pui.OnDownloadProgressChangedHandler;
			downloadUpgradeItem.PropertyChanged -= OnDownloadPropertyChangedHandler;

			TelnedexInteropAPI.apiJob.AdminProgressChanged -= pui.OnDownloadProgressChangedHandler;
			TelnedexInteropAPI.apiJob.SendUPGCompleted -= OnSendUPGCompletedHandler;

			pui.ProgressPercentage = 0;
			pui.IsCanceled = false;

			AttemptCompleted = true;
			IsCanceled = false;
		}

		/// <summary>
		/// Copies each state onto this instance and the printer item, then starts the step that
		/// follows it. ReadyForUpgrade downloads, UpgDownloaded sends, and the two canceled states
		/// run the matching cancel; the cancel and error flags keep a step from starting.
		/// </summary>
		public void OnStateManagerChangedHandler(object sender, StateManagerEventArgs e)
		{
			CurrentUpdateState = e.State;
			pui.CurrentUpdateState = e.State;

			if (e.State == UpdateState.ReadyForUpgrade && !IsCanceled && !pui.DownloadError && !pui.SendUPGError)
				DownloadUPG();

			if (e.State == UpdateState.UpgDownloaded && !IsCanceled && !pui.SendUPGError)
				SendUPG();

			if (e.State == UpdateState.SendUPGCanceled)
				CancelSendUPG();

			if (e.State == UpdateState.DownloadUPGCanceled)
				CancelDownloadUPG();
		}

		public void OnDownloadPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			// Completion is ignored once this instance is canceled.
			if (e.PropertyName == "DownloadComplete" && !IsCanceled)
			{
				pui.ProgressPercentage = 0;
				StateManager.UpgDownloaded();
			}
			else if (e.PropertyName == "DownloadCanceled")
			{
				ResetUpdateProcess();
			}
			else if (e.PropertyName == "DownloadError")
			{
				pui.DownloadError = true;
				ResetUpdateProcess();
			}
			else if (e.PropertyName == "DownloadDuration")
			{
				// A positive duration arrives only after a successful download, and it marks the
				// report's download as complete. The reset to 0 at the start of a download also
				// arrives here but leaves DownloadComplete untouched.
				pui.ReportData.DownloadDuration = downloadUpgradeItem.DownloadDuration;

				if (pui.ReportData.DownloadDuration > 0)
					pui.ReportData.DownloadComplete = "1";
			}
			else if (e.PropertyName == "AlreadyDownloaded")
			{
				pui.ProgressPercentage = 0;
				StateManager.UpgDownloaded();
			}
		}

		public void OnSendUPGCompletedHandler(object sender, SendUPGCompletedEventArgs e)
		{
			// A non-empty command result means the send failed. If the user had canceled, the
			// attempt is reset without setting the send error.
			if (e.CmdResult.Length > 0 && !IsCanceled)
			{
				pui.SendUPGError = true;
				ResetUpdateProcess();
			}
			else if (this.IsCanceled)
			{
				ResetUpdateProcess();
			}
			else
			{
				pui.ProgressPercentage = 0;
				pui.UpdateComplete = true;

				// Detach from TelnedexInterop Event, the printer item and the download.
				TelnedexInteropAPI.apiJob.AdminProgressChanged -= pui.OnDownloadProgressChangedHandler;
				TelnedexInteropAPI.apiJob.SendUPGCompleted -= OnSendUPGCompletedHandler;
				pui.PropertyChanged -= OnPrinterItemPropertyChangedHandler;
				downloadUpgradeItem.ProgressChanged -= pui.OnDownloadProgressChangedHandler;
				downloadUpgradeItem.PropertyChanged -= OnDownloadPropertyChangedHandler;

				this.StateManager.SendUPGFinished();
				AttemptCompleted = true;

				pui.UpdateButtonEnabled = false;
				pui.ReportData.UpgSentToSystem = "1";
				Trace.WriteLine("*** Send UPG Completed ***");
			}
		}

		/// <summary>
		/// PasswordOK resumes an attempt waiting in NeedsPassword. A user cancel marks this
		/// instance canceled, then acts by state: during download or send it tells the state
		/// manager to cancel, which OnStateManagerChangedHandler turns into the cancel call; in any
		/// other state it resets directly.
		/// </summary>
		public void OnPrinterItemPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "PasswordOK" &&
				this.StateManager.CurrentUpdateState == UpdateState.NeedsPassword &&
				pui.PasswordOK == true)
				this.StateManager.ReadyForUpgrade();

			// Update cancelled by user.
			if (e.PropertyName == IsCanceledPropertyName && pui.IsCanceled)
			{
				this.IsCanceled = true;

				if (this.StateManager.CurrentUpdateState == UpdateState.IsDownloadingUPG)
					StateManager.DownloadUPGCanceled();
				else if (this.StateManager.CurrentUpdateState == UpdateState.IsSendingUPGToSystem)
					StateManager.SendUPGCanceled();
				else
					ResetUpdateProcess();
			}
		}

		/// <summary>
		/// These setters raise PropertyChanged only on a real change, so assigning the same value
		/// again is silent.
		/// </summary>
		public UpdateState CurrentUpdateState
		{
			get { return this.currentUpdateState; }
			set
			{
				if (this.currentUpdateState != value)
				{
					this.currentUpdateState = value;
					OnPropertyChanged(CurrentUpdateStatePropertyName);
				}
			}
		}

		public bool IsCanceled
		{
			get { return this.isCanceled; }
			set
			{
				if (this.isCanceled != value)
				{
					this.isCanceled = value;
					OnPropertyChanged(IsCanceledPropertyName);
				}
			}
		}

		public bool AttemptCompleted
		{
			get { return this.attemptCompleted; }
			set
			{
				if (this.attemptCompleted != value)
				{
					this.attemptCompleted = value;
					OnPropertyChanged(AttemptCompletedPropertyName);
				}
			}
		}

		private void OnPropertyChanged(string prop)
		{
			if (PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
		}
	}
}
