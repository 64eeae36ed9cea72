/*
 * Downloads an upgrade file over FTP to a local path and reports progress and outcome through
 * progress and property-change events. DownloadUpgFile first asks the server for the remote size
 * with an FTP SIZE request. If a local file of exactly that size already exists, it stops there;
 * otherwise it deletes any stale copy, creates the target directory with world read rights, and
 * starts an asynchronous download. The client's progress and completion callbacks set the
 * private-setter properties, and each property raises PropertyChanged under its own name.
 * totalBytesToReceive is shared between the size query and the progress handler, and -1 in it
 * marks an unknown size.
 */
using Telnedex.GUI.Apps.TelnedexUpdater.Model.TelnedexInterop;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction
{
	internal class DownloadUpgrade : INotifyPropertyChanged
	{
		#region Data

		private string upgFileName;
		private FtpWebClient client;
		private Uri uri;
		private string userName;
		private string password;
		private string upgUrl;
		private long bytesReceived;
		/// <summary>
		/// Remote size from the last SIZE request, or -1 when that request failed; it is compared
		/// with the local file length and used as the progress denominator.
		/// </summary>
		private long totalBytesToReceive;
		/// <summary>
		/// Set when a download begins; DownloadDuration is measured from it in ticks.
		/// </summary>
		private DateTime startTime; 

		private const string ProgressPercentagePropertyName = "ProgressPercentage";
		private int progressPercentage;
		private const string DownloadCompletePropertyName = "DownloadComplete";
		private bool downloadComplete;
		private const string DownloadCanceledPropertyName = "DownloadCanceled";
		private bool downloadCanceled;
		private const string DownloadErrorPropertyName = "DownloadError";
		private bool downloadError;
		private const string DownloadDurationPropertyName = "DownloadDuration";
		private long downloadDuration;
		private const string AlreadyDownloadedPropertyName = "AlreadyDownloaded";
		private bool alreadyDownloaded;
		#endregion

		/// <summary>
		/// An empty delegate is attached from the start, so raising the event needs no null check
		/// when nobody has subscribed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = delegate { };

		public event ProgressChangedEventHandler ProgressChanged = delegate { };

		/// <summary>
		/// The credentials are fixed here and reused by every SIZE request, and the same client
		/// instance serves each call to DownloadUpgFile.
		/// </summary>
		public DownloadUpgrade()
		{
			userName = "ftp-download-user";
			password = TelnedexInteropAPI.GetUpdatePassword();
			client = new FtpWebClient();
		}

		/// <summary>
		/// Returns before any transfer when the file is already present at full size. Otherwise the
		/// outcome arrives later through the event handlers, or at once through DownloadError if
		/// starting the download throws.
		/// </summary>
		public void DownloadUpgFile(string url, string fileName)
		{
			upgFileName = fileName;
			upgUrl = url;
			uri = new Uri(url);
			startTime = DateTime.Now;
			// Resetting to 0 raises DownloadDuration only when an earlier download left a nonzero
			// value.
			DownloadDuration = 0;

			// Must run before the existence check so that totalBytesToReceive holds the current
			// remote size.
			GetFileSize();

			// Don't re-download file if previously downloaded.
			try
			{
				if (File.Exists(fileName))
				{
					FileInfo f = new FileInfo(fileName);
					long length = f.Length;
					Trace.WriteLine($@"### Existing file size:  {length}");

					// Example: a remote SIZE of 1048576 and a local length of 1048576 skip the
					// download. If SIZE failed, totalBytesToReceive is -1, which never matches a
					// length, so the existing file is deleted.
					if (length == totalBytesToReceive)
					{
						AlreadyDownloaded = true;
						return;
					}
					else
					{
						File.Delete(fileName);
					}
				}
			}
			catch (IOException e)
			{
			Trace.WriteLine($@"*** IO Exception in DownloadUpgrade:  {e.ToString()}");
			}
			catch (Exception e)
			{
				Trace.WriteLine($@"*** Exception in DownloadUpgrade:  {e.ToString()}");
			}

			DownloadComplete = false;
			DownloadCanceled = false;

			// Completion and progress from the asynchronous download come back through these two
			// handlers.
			client.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileFinishedHandler);
			client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressHandler);

			string directory = Path.GetDirectoryName(fileName);

			// The world SID is given read, list and execute rights that inherit to child folders
			// and files, so any local account can read the downloaded file. A failure here is
			// traced, and the download is still attempted.
			if (!Directory.Exists(directory))
			{
				try
				{
					Trace.WriteLine(@"### Creating directory:  " + directory);
					Directory.CreateDirectory(directory);

					DirectorySecurity s = Directory.GetAccessControl(directory);
					SecurityIdentifier sid = 
						new SecurityIdentifier(WellKnownSidType.WorldSid, null);
					s.AddAccessRule(new FileSystemAccessRule(
						sid,
						FileSystemRights.ReadData
						| FileSystemRights.ReadExtendedAttributes
						| FileSystemRights.ExecuteFile
						| FileSystemRights.ReadAttributes
						| FileSystemRights.ReadPermissions
						| FileSystemRights.Synchronize,
						InheritanceFlags.ContainerInherit
						| InheritanceFlags.ObjectInherit,
						PropagationFlags.None,
						AccessControlType.Allow));
					Directory.SetAccessControl(directory, s);
				}
				catch (Exception e)
				{
					Trace.WriteLine($@"*** Exception creating directory in DownloadUpgrade:  {e.ToString()}");
				}
			}

			try
			{
				// Refreshes the remote size just before starting, so progress percentages use the
				// latest value.
				GetFileSize();
				// Returns immediately; the file is written to upgFileName in the background.
				client.DownloadFileAsync(uri, upgFileName);
				Trace.WriteLine("**********************DownloadUPGFile*****************************");
			}
			catch (Exception e)
			{
				Trace.WriteLine($@"*** Exception in DownloadUpgrade:  {e.ToString()}");
				DownloadError = true;
			}
		}

		/// <summary>
		/// Cancellation is asynchronous, so the partial file may still be open. Deletion is retried
		/// up to five times with 100 ms pauses, and a successful delete ends the loop because
		/// File.Exists then returns false.
		/// </summary>
		public void CancelDownload()
		{
			if (client != null)
			{
				client.CancelAsync();
				int tries = 0;
				int maxTries = 5;

				while (tries < maxTries && File.Exists(upgFileName))
				{
					try
					{
						File.Delete(upgFileName);
						Trace.WriteLine("*** UPG deleted.");
					}
					catch (IOException e)
					{
						Trace.WriteLine($@"*** IO Exception in Cancel Download:  {e.ToString()}");
						System.Threading.Thread.Sleep(100);
						tries++;
					}
					catch (Exception e)
					{
						Trace.WriteLine($@"*** Exception in Cancel Download:  {e.ToString()}");
						System.Threading.Thread.Sleep(100);
						tries++;
					}
				}
			}
		}

		/// <summary>
		/// Any failure, such as a missing file or a refused login, leaves totalBytesToReceive at -1
		/// instead of throwing.
		/// </summary>
		private void GetFileSize()
		{
			try
			{
				FtpWebRequest request =
					(FtpWebRequest)FtpWebRequest.Create(new Uri(upgUrl));

				request.Credentials = new NetworkCredential(userName, password);
				request.Method = "SIZE";
				request.UseBinary = true;

				FtpWebResponse response = (FtpWebResponse)request.GetResponse();

				totalBytesToReceive = response.ContentLength;
				response.Close();
			}
			catch (Exception e)
			{
				totalBytesToReceive = -1;
				Trace.WriteLine($@"***Exception in GetFileSize:  {e.ToString()}***");
			}
		}

		#region Event Handlers

		/// <summary>
		/// Success is checked first, and cancellation before error, so a canceled download that
		/// also carries an error reports only DownloadCanceled. Progress goes back to 0 in every
		/// case.
		/// </summary>
		public void DownloadFileFinishedHandler(object sender, AsyncCompletedEventArgs e)
		{
			ProgressPercentage = 0;

			if (!e.Cancelled && e.Error == null)
			{
				DownloadComplete = true;
				// Elapsed time in 100-nanosecond ticks; for example, 2.5 seconds gives 25,000,000.
				DownloadDuration = DateTime.Now.Ticks - startTime.Ticks;
				Trace.WriteLine($@"*** DownloadFileFinishedHandler - Download successful.");
			}
			else if (e.Cancelled)
			{
				DownloadCanceled = true;
				Trace.WriteLine($@"*** DownloadFileFinishedHandler - Download canceled.");
			}
			else if (e.Error != null)
			{
				DownloadError = true;
				Trace.WriteLine($@"*** DownloadFileFinishedHandler - Download error:  {e.Error.ToString()}");
			}
		}

		public void DownloadProgressHandler(object sender,
			DownloadProgressChangedEventArgs e)
		{
			bytesReceived = e.BytesReceived;

			// While the size is unknown (-1) or zero, no progress is reported and the SIZE request
			// is retried on each callback.
			if ((totalBytesToReceive != -1 &&
				totalBytesToReceive != 0)	
				&& !DownloadCanceled)
			{
				// Integer truncation: 262143 of 1048576 bytes gives 24.99, which becomes 24, so an
				// event fires only when the whole-number percentage changes.
				int percentComplete = (int)(((double)bytesReceived / totalBytesToReceive) * 100);

				// only update if the percentage has changed
				if (totalBytesToReceive > 0 && ProgressPercentage != percentComplete)
				{
					ProgressPercentage = percentComplete;
					OnProgressChanged(sender, new System.ComponentModel.ProgressChangedEventArgs(
						ProgressPercentage, e.UserState));
					Trace.WriteLine($@"*** DLU {e.UserState}  downloaded {e.BytesReceived} of {totalBytesToReceive} bytes. {ProgressPercentage} % complete...");
				}
			}
			else
			{
				GetFileSize();
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Raises PropertyChanged only when the value actually changes.
		/// </summary>
		public int ProgressPercentage
		{
			get { return this.progressPercentage; }
			private set
			{
				if (this.progressPercentage != value)
				{
					this.progressPercentage = value;
					OnPropertyChanged(ProgressPercentagePropertyName);
				}
			}
		}

		/// <summary>
		/// Setting true raises the event every time, even if it was already true; setting false
		/// stays silent. DownloadCanceled, DownloadError and AlreadyDownloaded follow the same
		/// rule.
		/// </summary>
		public bool DownloadComplete
		{
			get { return this.downloadComplete; }
			private set
			{ 
				this.downloadComplete = value;
				if (downloadComplete)
				{
					OnPropertyChanged(DownloadCompletePropertyName);
					Trace.WriteLine($@"### DU - Download finished event.");
				}
			}
		}

		public bool DownloadCanceled
		{
			get { return this.downloadCanceled; }
			private set
			{
				this.downloadCanceled = value;
				if (downloadCanceled)
					OnPropertyChanged(DownloadCanceledPropertyName);
			}
		}

		public bool DownloadError
		{
			get { return this.downloadError; }
			private set
			{
				this.downloadError = value;
				if (downloadError)
				{
					OnPropertyChanged(DownloadErrorPropertyName);
					Trace.WriteLine($@"### DU - Download error event.");
				}
			}
		}

		public long DownloadDuration
		{
			get { return this.downloadDuration; }
			private set
			{
				if (this.downloadDuration != value)
				{
					this.downloadDuration = value;
					OnPropertyChanged(DownloadDurationPropertyName);
				}
			}
		}

		public bool AlreadyDownloaded
		{
			get { return this.alreadyDownloaded; }
			private set
			{
				this.alreadyDownloaded = value;
				if (alreadyDownloaded)
					OnPropertyChanged(AlreadyDownloadedPropertyName);			
			}
		}

		private void OnPropertyChanged(string prop)
		{
			this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
		}

		private void OnProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
		{
			this.ProgressChanged(sender, e);
		}
		#endregion
	}
}
