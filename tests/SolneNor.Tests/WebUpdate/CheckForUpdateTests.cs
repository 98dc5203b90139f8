/*
 * Runs the WebUpdate check against LocalUpdateServer. The software path file served there lists
 * products with an update-info URL and a website, and the analyzer's update-info file lists
 * versions with an update level and release notes. The tests check how newer versions and the
 * highest level are found. They also check what a Custom dialog receives when the product entry,
 * the server or the update-info file is missing. Every test that starts a server disposes it in a
 * using block, which releases the port and ends its loop.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Branelor.WebUpdate;
using Branelor.WebUpdate.Dialog;
using Xunit;

namespace SolneNor.Tests.WebUpdate
{
    /// <summary>
    /// "Check for updates" against a local update server (no request leaves 127.0.0.1).
    /// </summary>
    public class CheckForUpdateTests
    {
        /// <summary>
        /// Every await is bounded with WaitAsync, so a hung request fails the test after 20 seconds
        /// instead of blocking the run.
        /// </summary>
        private static readonly TimeSpan Limit = TimeSpan.FromSeconds(20);

        // what the vendor server holds: the software path file, one update-info file per product
        private static string SoftwareInfo(LocalUpdateServer server, string productName)
        {
            // Count matches the two SoftwareURL entries. The HiClamp entry makes the check select
            // its entry by name, and BaseUrl makes every URL point back at the same local server.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                   "<BranelorSoftwareURLs><SoftwareURLs Count=\"2\">" +
                   "<SoftwareURL><Name>HiClamp</Name><UpdateInfo>" + server.BaseUrl + "hiclamp.xml</UpdateInfo><Website>" + server.BaseUrl + "hiclamp</Website></SoftwareURL>" +
                   "<SoftwareURL><Name>" + productName + "</Name><UpdateInfo>" + server.BaseUrl + "analyzer.xml</UpdateInfo><Website>" + server.BaseUrl + "analyzer</Website></SoftwareURL>" +
                   "</SoftwareURLs></BranelorSoftwareURLs>";
        }

        private static string Version(string version, string level, string notes)
        {
            // The CDATA section keeps the newlines and special characters of the notes as text.
            return "<VersionInfo><Version>" + version + "</Version><UpdateLevel>" + level + "</UpdateLevel>" +
                   "<ReleaseNotes><![CDATA[" + notes + "]]></ReleaseNotes></VersionInfo>";
        }

        private static string UpdateInfoFile(params string[] versions)
        {
            // Count is taken from the number of versions passed in, so it always matches the
            // entries.
            return "<BranelorUpdateInfo><UpdateInfo Count=\"" + versions.Length + "\">" + string.Concat(versions) + "</UpdateInfo></BranelorUpdateInfo>";
        }

        // as the analyzer's "check for updates" command sets it up, the path file pointed at this machine;
        // showProxyErrors: false where a download fails: else the WinForms proxy dialog is loaded to look at
        // the error, and WinForms does not run here (without a proxy both ways give the same error)
        private static Branelor.WebUpdate.WebUpdate AnalyzerUpdate(string softwarePathUrl, string currentVersion, bool showProxyErrors = true)
        {
            // The served files name the product SolneNorAnalyzer, which VersionAndNameTests shows
            // is the same product as Analyzer.
            var settings = new WebUpdateSettings(SoftwareName.enSoftwareName.Analyzer);
            settings.SoftwarePathUrl = softwarePathUrl;
            return new Branelor.WebUpdate.WebUpdate(settings, currentVersion, showProxyErrors);
        }

        [Fact]
        public async Task NewerServedVersionIsFoundWithHighestLevelAndReleaseNotes()
        {
            using (var server = new LocalUpdateServer())
            {
                server.Serve("SoftwareInfo.xml", SoftwareInfo(server, "SolneNorAnalyzer"));
                // unsorted on purpose; the older forced update must not count for 1.0.0
                server.Serve("analyzer.xml", UpdateInfoFile(
                    Version("1.2.0", "Regular", "Faster spike sorting.\nNew burst export."),
                    Version("0.9.0", "ForcedUpdate", "Old fix."),
                    Version("1.1.0", "Critical", "Fixes data loss."),
                    Version("1.0.0", "Regular", "First release.")));
                server.Serve("hiclamp.xml", UpdateInfoFile(Version("9.0.0", "ForcedUpdate", "Other product.")));

                // With current version 1.0.0, only 1.1.0 and 1.2.0 are newer. The highest level
                // among them is Critical, from 1.1.0. The ForcedUpdate of 0.9.0 is older, so
                // HasForcedUpdate is false.
                UpdateInfo info = await AnalyzerUpdate(server.BaseUrl + "SoftwareInfo.xml", "1.0.0").CheckForUpdate().WaitAsync(Limit);

                Assert.True(info.HasNewerVersion());
                Assert.Equal("1.2.0.0", info.NewestVersion.Version.ToString());
                // The newer versions come back in ascending order even though they were served
                // unsorted, and all printed with four parts.
                Assert.Equal(new[] { "1.1.0.0", "1.2.0.0" }, info.GetNewerVersions().ConvertAll(v => v.Version.ToString()));
                Assert.Equal(VersionInfo.enUpdateLevel.Critical, info.GetHighestUpdateLevel());
                Assert.True(info.HasCritialUpdate());
                Assert.False(info.HasForcedUpdate());
                Assert.Equal("Faster spike sorting.\nNew burst export.", info.NewestVersion.ReleaseNotes);
                // The website comes from the entry named for this product, not from the HiClamp
                // entry.
                Assert.Equal(new Uri(server.BaseUrl + "analyzer"), info.SoftwareUrls.Website);
            }
        }

        [Fact]
        public async Task SameServedVersionIsNoUpdate()
        {
            using (var server = new LocalUpdateServer())
            {
                server.Serve("SoftwareInfo.xml", SoftwareInfo(server, "SolneNorAnalyzer"));
                // The Critical level belongs to an older version, so it does not count; with no
                // newer version the highest level is Regular.
                server.Serve("analyzer.xml", UpdateInfoFile(Version("0.9.0", "Critical", "Old."), Version("1.0.0", "Regular", "First release.")));

                UpdateInfo info = await AnalyzerUpdate(server.BaseUrl + "SoftwareInfo.xml", "1.0.0").CheckForUpdate().WaitAsync(Limit);

                Assert.False(info.HasNewerVersion());
                Assert.Empty(info.GetNewerVersions());
                Assert.False(info.HasNonRegularUpdate());
                Assert.Equal(VersionInfo.enUpdateLevel.Regular, info.GetHighestUpdateLevel());
            }
        }

        /// <summary>
        /// Records what the update check hands to its dialog (the dialog style Custom takes it).
        /// </summary>
        private sealed class RecordingDialog : IUpdateCheckDialog
        {
            public event EventHandler<FileDownloadFinishedEventArgs> EvtFileDownloadFinished;
            public bool Shown;
            public bool Initialized;
            public UpdateInfo Info;
            public bool IsError;
            public string Message;

            public void Show()
            {
                Shown = true;
            }

            public bool ShowDialog()
            {
                Shown = true;
                return true;
            }

            public void Initialize(UpdateInfo info, bool modal, bool isError, string msg)
            {
                Initialized = true;
                Info = info;
                IsError = isError;
                Message = msg;
            }
        }

        /// <summary>
        /// The Custom style makes the update hand over the given dialog instead of creating a
        /// window. Both flags are asserted because the dialog has to be shown as well as filled in.
        /// </summary>
        private static async Task<RecordingDialog> ShowDialogAndCheck(Branelor.WebUpdate.WebUpdate update)
        {
            update.Settings.DialogStyle = WebUpdateSettings.enDialogStyle.Custom;
            var dialog = new RecordingDialog();
            await update.ShowDialogAndCheck(dialog).WaitAsync(Limit);
            Assert.True(dialog.Shown);
            Assert.True(dialog.Initialized);
            return dialog;
        }

        [Fact]
        public async Task ProductMissingFromSoftwareInfoIsReported()
        {
            using (var server = new LocalUpdateServer())
            {
                // The path file lists CmosMeaTools instead of the analyzer, so the lookup fails
                // even though analyzer.xml is served.
                server.Serve("SoftwareInfo.xml", SoftwareInfo(server, "CmosMeaTools"));
                server.Serve("analyzer.xml", UpdateInfoFile(Version("1.2.0", "Regular", "x")));

                var update = AnalyzerUpdate(server.BaseUrl + "SoftwareInfo.xml", "1.0.0");
                // CheckForUpdate throws a WebException. ShowDialogAndCheck on the same object
                // passes that message to the dialog as an error, with no info.
                var thrown = await Assert.ThrowsAsync<WebException>(() => update.CheckForUpdate().WaitAsync(Limit));
                Assert.Equal("Software URL File not found", thrown.Message);

                var dialog = await ShowDialogAndCheck(update);
                Assert.True(dialog.IsError);
                Assert.Null(dialog.Info);
                Assert.Equal("Software URL File not found", dialog.Message);
            }
        }

        [Fact]
        public async Task UnreachableServerIsReported()
        {
            // FreePort returns a port whose probe listener was already stopped, so nothing answers
            // the request.
            var update = AnalyzerUpdate("http://127.0.0.1:" + LocalUpdateServer.FreePort() + "/SoftwareInfo.xml", "1.0.0", false);

            var dialog = await ShowDialogAndCheck(update);

            Assert.True(dialog.IsError);
            Assert.Null(dialog.Info);
            Assert.StartsWith("Software URL File Error: ", dialog.Message);
        }

        [Fact]
        public async Task MissingUpdateInfoFileIsReportedAsUpdateInfoError()
        {
            using (var server = new LocalUpdateServer())
            {
                // analyzer.xml is not served, so the server answers 404. The message gets the
                // "Update Info Error: " prefix and contains the status.
                server.Serve("SoftwareInfo.xml", SoftwareInfo(server, "SolneNorAnalyzer"));

                var update = AnalyzerUpdate(server.BaseUrl + "SoftwareInfo.xml", "1.0.0", false);
                var dialog = await ShowDialogAndCheck(update);

                Assert.True(dialog.IsError);
                Assert.StartsWith("Update Info Error: ", dialog.Message);
                Assert.Contains("404", dialog.Message);
            }
        }
    }
}
