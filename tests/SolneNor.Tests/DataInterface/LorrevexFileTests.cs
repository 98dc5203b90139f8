/*
 * Checks that opening a four-byte .mcd file through LorrevexFileHandler fails with a fixed
 * message, returns no file info and leaves the stream settings empty.
 */
using System.IO;
using Branelor.DataInterface;
using CaldaNor;
using Xunit;

namespace SolneNor.Tests.DataInterface
{
    public class LorrevexFileTests
    {
        [Fact]
        public void McRackFileCannotBeOpenedHere()
        {
            using var folder = new SettingsRecording();
            File.WriteAllBytes(Path.Combine(folder.Folder, "rack.mcd"), new byte[] { 0x4D, 0x43, 0x53, 0x00 });
            var handler = new LorrevexFileHandler(folder.Folder, folder.Folder);

            // On failure the out parameter is null, and the stream settings the handler reports
            // afterwards hold no streams.
            ResultTuple result = handler.OpenLorrevexFile(new ExperimentFileInfo { FileName = "rack.mcd", FileDirectory = folder.Folder }, true, out LorrevexFileInfo info);

            Assert.False(result.IsOK());
            Assert.Equal("Failed to open lorrevex file.", result.Message);
            Assert.Null(info);
            handler.GetStreamSettings(out StreamSettingsPersistent settings);
            Assert.Empty(settings.AllSettings);
        }
    }
}
