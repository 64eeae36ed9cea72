/*
 * Tracks where one printer's upgrade stands, from ready through download and send to the system,
 * with cancel and failure states along the way. Each transition method checks the current state.
 * If the move is allowed it writes the new state through the property setter, and every write
 * raises StateChanged to subscribers. If the move is not allowed, the method only writes a trace
 * line and leaves the state and event alone. The normal path is ReadyForUpgrade, optionally
 * NeedsPassword, then IsDownloadingUPG, UpgDownloaded, IsSendingUPGToSystem and UpgSentToSystem.
 * Cancelling leads back to ReadyForUpgrade.
 */
namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.Update
{
    using System.Diagnostics;

    using Telnedex.GUI.Apps.TelnedexUpdater.Events;

    public class UpdateStateManager
    {
        public delegate void UpdatePrinterPropertyChangedEventHandler(object source, StateManagerEventArgs e);

        /// <summary>
        /// Starting with an empty handler means the event is never null, so OnStateChanged can
        /// raise it without a check.
        /// </summary>
        public event UpdatePrinterPropertyChangedEventHandler StateChanged = (e, g) => { };

        private const string currentUpdateStatePropertyName = "CurrentUpdateState";
        public UpdateStateManager()
        {
            // Goes through the setter, so StateChanged fires here, before any outside code can
            // have subscribed.
            CurrentUpdateState = UpdateState.ReadyForUpgrade;
            Trace.WriteLine("### USM ctor");
        }

        /// <summary>
        /// Accepted from the start states, from either canceled state, or while downloading or
        /// sending, so a transfer can be abandoned directly. It is refused from UpgDownloaded,
        /// UpgSentToSystem and AuthenticationFailed.
        /// </summary>
        public void ReadyForUpgrade()
        {
            if (CurrentUpdateState == UpdateState.INITIALIZING ||
                CurrentUpdateState == UpdateState.ReadyForUpgrade ||
                CurrentUpdateState == UpdateState.DownloadUPGCanceled ||
                CurrentUpdateState == UpdateState.SendUPGCanceled     ||
                CurrentUpdateState == UpdateState.NeedsPassword ||
                CurrentUpdateState == UpdateState.IsDownloadingUPG ||
                CurrentUpdateState == UpdateState.IsSendingUPGToSystem)  // Can cancel either download or send
            {
                CurrentUpdateState = UpdateState.ReadyForUpgrade;
            }
            else
            {
                Trace.WriteLine("### Invalid state transition in UpdateStateManager.ReadyForUpgrade. CurrentState:  " + CurrentUpdateState);
            }
        }

        public void AuthenticationFailed()
        {
            // This transition has no guard and is accepted from any state.
            CurrentUpdateState = UpdateState.AuthenticationFailed;
        }

        public void NeedsPassword()
        {
            if (CurrentUpdateState == UpdateState.ReadyForUpgrade)
            {
                CurrentUpdateState = UpdateState.NeedsPassword;
            }
            else
            {
                Trace.WriteLine("### Invalid state transition in UpdateStateManager.NeedsPassword.");
            }
        }

        /// <summary>
        /// A password step is optional. Download can start straight from ReadyForUpgrade or after
        /// NeedsPassword.
        /// </summary>
        public void StartDownload()
        {
            if (CurrentUpdateState == UpdateState.ReadyForUpgrade ||
                CurrentUpdateState == UpdateState.NeedsPassword)
            {
                CurrentUpdateState = UpdateState.IsDownloadingUPG;
            }
            else
            {
                Trace.WriteLine("### Invalid state transition in UpdateStateManager.StartDownload.");
            }
        }

        public void UpgDownloaded()
        {
            if (CurrentUpdateState == UpdateState.IsDownloadingUPG)
            {
                CurrentUpdateState = UpdateState.UpgDownloaded;
            }
            else
            {
                Trace.WriteLine("### Invalid state transition in UpdateStateManager.UpgDownloaded.");
            }
        }

        public void DownloadUPGCanceled()
        {
            if (CurrentUpdateState == UpdateState.IsDownloadingUPG)
            {
                CurrentUpdateState = UpdateState.DownloadUPGCanceled;
            }
            else
            {
                Trace.WriteLine("### Invalid state transition in UpdateStateManager.DownloadUPGCanceled.");
            }
        }

        public void StartSendUPG()
        {
            if (CurrentUpdateState == UpdateState.UpgDownloaded)
            {
                CurrentUpdateState = UpdateState.IsSendingUPGToSystem;
            }
            else
            {
                Trace.WriteLine("### Invalid state transition in UpdateStateManager.StartSendUPG.");
            }
        }

        public void SendUPGCanceled()
        {
            if (CurrentUpdateState == UpdateState.IsSendingUPGToSystem)
            {
                CurrentUpdateState = UpdateState.SendUPGCanceled;
            }
            else
            {
                Trace.WriteLine("### Invalid state transition in UpdateStateManager.SendUPGCanceled.");
            }
        }

        public void SendUPGFinished()
        {
            if (CurrentUpdateState == UpdateState.IsSendingUPGToSystem)
            {
                CurrentUpdateState = UpdateState.UpgSentToSystem;
            }
            else
            {
                Trace.WriteLine("### Invalid state transition in UpdateStateManager.FinishSendUPG.");
            }
        }

        private UpdateState currentUpdateState;           // Holds state of UPGDownload stuff
        /// <summary>
        /// The public setter skips the transition checks, so assigning it directly can move to any
        /// state, including out of AuthenticationFailed.
        /// </summary>
        public UpdateState CurrentUpdateState
        {
            get
            {
                return currentUpdateState;
            }
            set
            {
                // The event fires on every assignment, even when the value is unchanged. For
                // example, calling ReadyForUpgrade while already ReadyForUpgrade still notifies
                // subscribers.
                currentUpdateState = value;
                OnStateChanged(CurrentUpdateState);
            }
        }
                
        /// <summary>
        /// Sends this manager as the source and the given state in the event arguments. Being
        /// public, it can re-raise the event without changing the state.
        /// </summary>
        public void OnStateChanged(UpdateState state)
        {
            StateChanged( this, new StateManagerEventArgs(state));
        }
    }
}
