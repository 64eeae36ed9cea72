using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.ServerInteraction;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;
using Xunit;

namespace TelnedexUpdater.Tests
{
    [Collection("update server")]
    public class UpdateServerTests
    {
        readonly UpdateServerFixture server;

        public UpdateServerTests(UpdateServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void TheVersionTableGivesTheTargetAndUpgradeFileForAPrintersVersion()
        {
            // The lookups below assume the table loaded and TestMode is off.
            Assert.True(SoftwareVersionInfo.VersionInfoAvailable);
            Assert.False(SoftwareVersionInfo.TestMode);

            // A gender key and the printer's version with its "v" prefix select the entry. The
            // last argument, false, reads the regular entry and not the maintenance one.
            Assert.Equal("2.20", SoftwareVersionInfo.GetXMLUpdateAttribute("mc360mc400", "v2.14", UpdateAttributes.NewVersion, false));
            Assert.Equal("mc360mc400/telnedex-mc-2.20.upg", SoftwareVersionInfo.GetXMLUpdateAttribute("mc360mc400", "v2.14", UpdateAttributes.NewVersionUpgURL, false));
            Assert.Equal("ConnectNetwork", SoftwareVersionInfo.GetXMLUpdateAttribute("_200mc", "v1.8", UpdateAttributes.Action, false));
            Assert.Equal("0", SoftwareVersionInfo.GetXMLUpdateAttribute("_200mc", "v1.8", UpdateAttributes.RequiresAuthentication, false));
        }

        [Fact]
        public void The360mcAnd400mcGendersReadTheSharedEntry()
        {
            // Each of these four genders must give the same file name as the mc360mc400 entry.
            foreach (string gender in new[] { "mc360", "mc360l", "vt2s", "vt2l" })
            {
                Assert.Equal("telnedex-mc-2.20.upg", SoftwareVersionInfo.GetXMLUpdateAttribute(gender, "v2.14", UpdateAttributes.LocalFileName, false));
            }
        }

        [Fact]
        public void TheMaintenanceEntryIsReadOnlyOnMaintenance()
        {
            // With maintenance false the message comes back empty; only the maintenance lookup
            // returns the text.
            Assert.Equal("", SoftwareVersionInfo.GetXMLUpdateAttribute("mc360", "v2.14", UpdateAttributes.Message, false));
            Assert.Equal("Maintenance release.", SoftwareVersionInfo.GetXMLUpdateAttribute("mc360", "v2.14", UpdateAttributes.Message, true));
        }

        [Fact]
        public void AVersionOrGenderTheTableLacksGivesNothing()
        {
            // An unknown version, an unknown gender, and a version without the "v" prefix each
            // give an empty string rather than an exception.
            Assert.Equal("", SoftwareVersionInfo.GetXMLUpdateAttribute("mc360", "v9.99", UpdateAttributes.NewVersion, false));
            Assert.Equal("", SoftwareVersionInfo.GetXMLUpdateAttribute("mc500", "v2.14", UpdateAttributes.NewVersion, false));
            Assert.Equal("", SoftwareVersionInfo.GetXMLUpdateAttribute("mc360", "2.14", UpdateAttributes.NewVersion, false));
        }

        [Fact]
        public void ThePrinterIsNotOnMaintenance()
        {
            // Only checks that the answer is not "OK"; the refusal text itself is not asserted.
            Assert.NotEqual("OK", AuthenticateSerial.GetIsOnMaintenance("360mc Small", "2.14", "M360-10231"));
        }

        [Fact]
        public void TheUpgradeFileDownloadsOnceThenIsFoundDownloaded()
        {
            // A random folder per run keeps an earlier run's download from being found.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "telnedex-mc-2.20.upg");
            string url = Resources.FTPUpdateServerURL + "mc360mc400/telnedex-mc-2.20.upg";
            try
            {
                // The downloaded length must equal that of the server's copy under its ftp folder.
                Assert.Equal("DownloadComplete", Download(url, file));
                Assert.Equal(new FileInfo(Path.Combine(server.Folder, "ftp", "mc360mc400", "telnedex-mc-2.20.upg")).Length, new FileInfo(file).Length);

                // A second download onto the complete file reports AlreadyDownloaded as its first
                // outcome.
                Assert.Equal("AlreadyDownloaded", Download(url, file));

                // Once the file no longer matches the server's copy, the same call downloads it
                // again.
                File.WriteAllText(file, "partial");
                Assert.Equal("DownloadComplete", Download(url, file));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(file), true);
            }
        }

        [Fact]
        public void AMissingUpgradeFileEndsInADownloadError()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "missing.upg");
            try
            {
                Assert.Equal("DownloadError", Download(Resources.FTPUpdateServerURL + "mc360mc400/missing.upg", file));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(file), true);
            }
        }

        /// <summary>Returns the first outcome that DownloadUpgrade reports.</summary>
        static string Download(string url, string file)
        {
            var download = new DownloadUpgrade();
            string outcome = null;
            var done = new ManualResetEventSlim();
            download.PropertyChanged += (s, e) =>
            {
                // Progress and duration notices are skipped. The first other property name becomes
                // the outcome, and later ones are ignored.
                if (e.PropertyName != "ProgressPercentage" && e.PropertyName != "DownloadDuration" && outcome == null)
                {
                    outcome = e.PropertyName;
                    // The handler may run on another thread; the event hands the outcome to the
                    // waiting test.
                    done.Set();
                }
            };
            download.DownloadUpgFile(url, file);
            // Fails the test if no outcome arrives within 30 s.
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            return outcome;
        }

        [Fact]
        public void AUsageReportReachesTheServerWithItsFields()
        {
            // DownloadDuration is sent as 25000000, yet the server's line is expected to hold "2";
            // the unit is not checked here.
            var report = new UpdateSystemReportData { SystemSerialNumber = "M360-10231", FromVersion = "2.14", ToVersion = "2.20", DownloadAttempts = 2, DownloadDuration = 25000000 };

            UpdateSystemReport.SendSystemReport(report);

            // Reads the whole reports file right after the call, so the report must already have
            // been written. Each Contains only needs the field somewhere in it.
            string line = File.ReadAllText(server.ReportsFile);
            Assert.Contains("\"SystemSerialNumber\": \"M360-10231\"", line);
            Assert.Contains("\"ToVersion\": \"2.20\"", line);
            Assert.Contains("\"DownloadAttempts\": \"2\"", line);
            Assert.Contains("\"DownloadDuration\": \"2\"", line);
            // LaunchMethod is never set on the report, yet "Manual" is expected.
            Assert.Contains("\"LaunchMethod\": \"Manual\"", line);
        }
    }
}
