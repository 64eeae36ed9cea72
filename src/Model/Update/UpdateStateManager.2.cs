/*
 * Tracks the stages of one printer update as a guarded state machine. The stages are ready,
 * password needed, downloading the upgrade file, downloaded, sending it to the system and sent,
 * plus the canceled and failed states. Each transition method moves CurrentUpdateState only from
 * the states it accepts, and any other call is traced and leaves the state unchanged. Every
 * assignment to CurrentUpdateState, including the public setter and a move to the same state,
 * raises StateChanged with the new state.
 */
using System.ComponentModel;
using System.Security;
using Telnedex.GUI.Apps.TelnedexUpdater.Events;
using System.Windows.Controls;
using System.Diagnostics;

namespace Telnedex.GUI.Apps.TelnedexUpdater.Model.Update
{
    public class UpdateStateManager
    {

        #region Constructor

        /// <summary>
        /// Starts in ReadyForUpgrade. The StateChanged raised here reaches no subscriber, since
        /// none can attach before the constructor returns.
        /// </summary>
        public UpdateStateManager()
        {
            CurrentUpdateState = UpdateState.ReadyForUpgrade;
            Trace.WriteLine("### USM ctor");
        }
        #endregion Constructor


        #region State Transitions

        public void ReadyForUpgrade()
        {
            // Returns to ready from the start, from either cancel, from a password prompt, or
            // straight out of a download or send in progress. It does not return from
            // UpgDownloaded, UpgSentToSystem or AuthenticationFailed.
            if ((CurrentUpdateState == UpdateState.Start) || (CurrentUpdateState == UpdateState.ReadyForUpgrade) ||
                (CurrentUpdateState == UpdateState.DownloadUPGCanceled) || (CurrentUpdateState == UpdateState.SendUPGCanceled) ||
                (CurrentUpdateState == UpdateState.NeedsPassword) || (CurrentUpdateState == UpdateState.IsDownloadingUPG) || 
                (CurrentUpdateState == UpdateState.IsSendingUPGToSystem))
            {
                CurrentUpdateState = UpdateState.ReadyForUpgrade;
            }
            else
            {
                Trace.WriteLine("### Invalid state transition in UpdateStateManager.ReadyForUpgrade. CurrentState:  " + 
                    CurrentUpdateState);
            }
        }

        public void AuthenticationFailed()
        {
            // Unguarded, so it is reachable from any state.
            CurrentUpdateState = UpdateState.AuthenticationFailed;
        }

        public void NeedsPassword()
        {
            // A password can be requested only while ready.
            if ((CurrentUpdateState == UpdateState.ReadyForUpgrade))
            {
                CurrentUpdateState = UpdateState.NeedsPassword;
            }
            else
            {
                Trace.WriteLine("### Invalid state transition in UpdateStateManager.NeedsPassword.");
            }
        }

        public void StartDownload()
        {
            // A download may begin from ready or after the password prompt.
            if ((CurrentUpdateState == UpdateState.ReadyForUpgrade) || (CurrentUpdateState == UpdateState.NeedsPassword))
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
            // Sending needs a finished download, so a canceled download must go back through
            // ReadyForUpgrade and StartDownload first.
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
                // The only way to reach UpgSentToSystem. From there, only AuthenticationFailed or
                // a direct setter call change the state.
                CurrentUpdateState = UpdateState.UpgSentToSystem;
            }
            else
            {
                Trace.WriteLine("### Invalid state transition in UpdateStateManager.FinishSendUPG.");
            }
        }
        #endregion State Transitions
        
        #region Bindable Property

        UpdateState currentUpdateState;
        const string currentUpdateStatePropertyName = "CurrentUpdateState";
        public UpdateState CurrentUpdateState
        {
            get
            {
                return currentUpdateState;
            }

            set
            {
                // There is no equality check, so assigning the current value still raises
                // StateChanged.
                currentUpdateState = value;                    
                OnStateChanged(CurrentUpdateState);                    
                
            }
        }
        #endregion Bindable Property
        
        #region Events
        public delegate void UpdatePrinterPropertyChangedEventHandler(object source, StateManagerEventArgs e);
        /// <summary>
        /// The empty delegate spares OnStateChanged a null check. Handlers run synchronously on the
        /// thread that changed the state.
        /// </summary>
        public event UpdatePrinterPropertyChangedEventHandler StateChanged = delegate { };

        /// <summary>
        /// Public, so callers can re-announce a state without changing it.
        /// </summary>
        public void OnStateChanged(UpdateState state)
        {
            StateChanged(this, new StateManagerEventArgs(state));
        }
        #endregion Events
    }
}
