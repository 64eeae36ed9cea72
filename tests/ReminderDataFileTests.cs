/*
 * Tests ReminderDataFile against a throwaway settings folder. Each test instance points
 * XDG_CONFIG_HOME at a fresh random path before touching any file, and deletes that path's parent
 * afterwards, so no Options.xml carries over between tests. One test saves a choice with two
 * gender versions and loads it back. The other feeds the loader a truncated XML file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telnedex.GUI.Apps.TelnedexUpdater.Model.Reminder;
using Xunit;

namespace TelnedexUpdater.Tests
{
    /// <summary>Mono keeps ApplicationData under XDG_CONFIG_HOME, pointed here at a temporary folder.</summary>
    public class ReminderDataFileTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config");

        public ReminderDataFileTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }

        public void Dispose()
        {
            // Deletes the random parent, not just config. Directory.Delete throws if the folder
            // was never made; each test here makes it, by saving or by writing Options.xml.
            Directory.Delete(Path.GetDirectoryName(folder), true);
        }

        [Fact]
        public void TheSavedChoiceAndVersionsLoadBack()
        {
            // With no file yet, loading gives null rather than an empty choice.
            Assert.Null(new ReminderDataFile().LoadReminderFile());

            new ReminderDataFile().SaveReminderData(new List<LatestGenderVersion> { new LatestGenderVersion("mc360mc400", "2.20"), new LatestGenderVersion("_200mc", "1.9") }, false);
            ReminderData loaded = new ReminderDataFile().LoadReminderFile();

            Assert.True(File.Exists(Path.Combine(folder, "Options.xml")));
            Assert.False(loaded.RemindNextWeek);
            Assert.Equal(new[] { "mc360mc400=2.20", "_200mc=1.9" }, loaded.GenderVersionList.ConvertAll(g => g.Gender + "=" + g.LatestVersion));
        }

        [Fact]
        public void ACorruptFileLoadsAsAnEmptyChoice()
        {
            Directory.CreateDirectory(folder);
            // The elements are left unclosed, so the XML cannot be parsed; the loader still
            // returns an object with default fields.
            File.WriteAllText(Path.Combine(folder, "Options.xml"), "<ReminderData><RemindNextWeek>");

            ReminderData loaded = new ReminderDataFile().LoadReminderFile();

            Assert.NotNull(loaded);
            Assert.Null(loaded.GenderVersionList);
            Assert.False(loaded.RemindNextWeek);
        }
    }
}
