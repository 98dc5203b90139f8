/*
 * Round-trips a VideoSyncFile, with its camera video paths and frame rate, through
 * VideoSyncFileHandling.Write and Read under a recording GUID. It also checks that Read reports a
 * failure, instead of throwing, when a file lacks the sync header. Each test works in its own
 * temporary folder, which Dispose deletes.
 */
using System;
using System.IO;
using Branelor.VideoControl.Sync;
using Xunit;

namespace SolneNor.Tests.VideoSync
{
    public class VideoSyncFileTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "SolneNorVideoSync" + Guid.NewGuid().ToString("N"));

        public VideoSyncFileTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void WrittenSyncFileReadsBackCameraFilesAndFrameRate()
        {
            var recordingGuid = new Guid("AE8414A9-B657-494F-89C5-11FE3818FCB6");
            // The name is built with the handler's own extension constant, so the test follows
            // whatever extension the handler uses.
            var syncFile = new VideoSyncFile { FileName = Path.Combine(folder, "recording" + VideoSyncFileHandling.VideoSyncFileExtension), FrameRate = 30 };
            // The video paths are stored as text, and after the read they are compared as strings.
            syncFile.VideoFileNames.Add(@"E:\Projekte\VideoControl\Data\Camera0\AE8414A9-B657-494F-89C5-11FE3818FCB6.avi");
            syncFile.VideoFileNames.Add(@"E:\Projekte\VideoControl\Data\Camera1\AE8414A9-B657-494F-89C5-11FE3818FCB6.avi");

            Assert.True(VideoSyncFileHandling.Write(syncFile, recordingGuid).IsOK());
            var result = VideoSyncFileHandling.Read(syncFile.FileName, out VideoSyncFile read);

            Assert.True(result.IsOK(), result.Message);
            Assert.Equal(syncFile.VideoFileNames, read.VideoFileNames);
            Assert.Equal(30, read.FrameRate);
            Assert.Equal(recordingGuid, read.Header.FileGuid);
            // The header read back carries the GUID passed to Write and file version 1.
            Assert.Equal(1, read.Header.FileVersion);
        }

        [Fact]
        public void ReadFailsWithoutThrowingOnAFileWithoutTheSyncHeader()
        {
            string fileName = Path.Combine(folder, "other.msrv");
            // The root, file list and frame rate look like a sync file, but the header element is
            // VideoAnnotationHeader, so Read must fail.
            File.WriteAllText(fileName, "<BranelorVideoSyncFiles Version=\"1\"><VideoAnnotationHeader /><VideoFileNames><VideoFile>a.avi</VideoFile></VideoFileNames><Framerate>25</Framerate></BranelorVideoSyncFiles>");

            var result = VideoSyncFileHandling.Read(fileName, out VideoSyncFile read);

            Assert.False(result.IsOK());
            // After the failed read the out value is still an object with an empty list, so a
            // caller can use it without a null check.
            Assert.Empty(read.VideoFileNames);
        }
    }
}
