/*
 * Unit tests of UpdateStateManager's transitions. Each method asks for a move to one state, and
 * StateChanged reports each move that is accepted. A move not allowed from the current state is
 * refused and leaves CurrentUpdateState as it was. The cases cover the full path to
 * UpgSentToSystem, out-of-order calls, and the return to ReadyForUpgrade after a cancel.
 */
using System.Collections.Generic;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;
using Xunit;

namespace TelnedexUpdater.Tests
{
    public class UpdateStateManagerTests
    {
        [Fact]
        public void AnUpdateRunsFromReadyThroughPasswordDownloadAndSendToSent()
        {
            var manager = new UpdateStateManager();
            var seen = new List<UpdateState>();
            // Only accepted moves are recorded, so the joined list spells out the whole path in
            // order.
            manager.StateChanged += (s, e) => seen.Add(e.State);

            manager.NeedsPassword();
            manager.StartDownload();
            manager.UpgDownloaded();
            manager.StartSendUPG();
            manager.SendUPGFinished();

            Assert.Equal("NeedsPassword IsDownloadingUPG UpgDownloaded IsSendingUPGToSystem UpgSentToSystem", string.Join(" ", seen));
        }

        [Fact]
        public void OutOfOrderStepsAreRefusedAndLeaveTheState()
        {
            var manager = new UpdateStateManager();
            // From a fresh ReadyForUpgrade, none of these five calls is accepted.
            manager.UpgDownloaded();
            manager.StartSendUPG();
            manager.SendUPGFinished();
            manager.DownloadUPGCanceled();
            manager.SendUPGCanceled();
            Assert.Equal(UpdateState.ReadyForUpgrade, manager.CurrentUpdateState);

            manager.StartDownload();
            manager.UpgDownloaded();
            // Once at UpgDownloaded, a password request, a new download and a return to
            // ReadyForUpgrade are each refused.
            manager.NeedsPassword();
            manager.StartDownload();
            manager.ReadyForUpgrade();
            Assert.Equal(UpdateState.UpgDownloaded, manager.CurrentUpdateState);
        }

        [Fact]
        public void CanceledStepsReturnToReadyButAFailedAuthenticationStays()
        {
            var manager = new UpdateStateManager();
            manager.StartDownload();
            manager.DownloadUPGCanceled();
            Assert.Equal(UpdateState.DownloadUPGCanceled, manager.CurrentUpdateState);
            // A canceled download stays canceled until ReadyForUpgrade is called explicitly.
            manager.ReadyForUpgrade();
            Assert.Equal(UpdateState.ReadyForUpgrade, manager.CurrentUpdateState);

            manager.StartDownload();
            manager.UpgDownloaded();
            manager.StartSendUPG();
            manager.SendUPGCanceled();
            manager.ReadyForUpgrade();
            Assert.Equal(UpdateState.ReadyForUpgrade, manager.CurrentUpdateState);

            // AuthenticationFailed is accepted from ReadyForUpgrade, but ReadyForUpgrade does not
            // leave it.
            manager.AuthenticationFailed();
            manager.ReadyForUpgrade();
            Assert.Equal(UpdateState.AuthenticationFailed, manager.CurrentUpdateState);
        }
    }
}
