/*
 * Writes video annotation files with AnnotationFileHandling into a temporary folder for each test
 * and reads them back, both as the annotation list and as events. It also checks how the
 * annotation file that belongs to a recording is picked from a list by recording GUID and
 * extension. WriteAnnotations asserts that each write succeeded, so every test starts from files
 * known to be on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TorlaNia;
using Xunit;

namespace SolneNor.Tests.VideoSync
{
    public class AnnotationFileTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "SolneNorAnnotations" + Guid.NewGuid().ToString("N"));

        public AnnotationFileTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string WriteAnnotations(string name, Guid fileGuid, params VideoAnnotation[] annotations)
        {
            string fileName = Path.Combine(folder, name);
            Assert.True(AnnotationFileHandling.Write(fileName, fileGuid, new List<VideoAnnotation>(annotations)).IsOK());
            return fileName;
        }

        [Fact]
        public void WrittenAnnotationsReadBackAsEventsWithDuration()
        {
            // The second text holds markup characters and the CDATA end sequence, so the round
            // trip tests escaping.
            string fileName = WriteAnnotations("mouse1.msra", Guid.NewGuid(),
                new VideoAnnotation(1000000, 4000000, "rearing"),
                new VideoAnnotation(6000000, 6500000, "grooming <a]]>b>"));

            // Read returns From and To as written, while GetAllEvents turns each entry into start
            // and duration. For example, 4000000 − 1000000 gives 3000000 and 6500000 − 6000000
            // gives 500000.
            var result = AnnotationFileHandling.Read(fileName, out List<VideoAnnotation> annotations);
            var events = AnnotationFileHandling.GetAllEvents(fileName);

            Assert.True(result.IsOK(), result.Message);
            Assert.Equal(2, annotations.Count);
            Assert.Equal((1000000L, 4000000L, "rearing"), (annotations[0].From, annotations[0].To, annotations[0].Annotation));
            // "]]>" would end the CDATA section: it is written as "]] >"
            Assert.Equal(new[]
            {
                Tuple.Create(1000000L, 3000000L, "rearing"),
                Tuple.Create(6000000L, 500000L, "grooming <a]] >b>")
            }, events);
        }

        [Fact]
        public void CorrespondingAnnotationFileIsFoundByRecordingGuidAndExtension()
        {
            var recordingGuid = Guid.NewGuid();
            string other = WriteAnnotations("other.msra", Guid.NewGuid(), new VideoAnnotation(0, 1, "a"));
            string wrongExtension = WriteAnnotations("same.xml", recordingGuid, new VideoAnnotation(0, 1, "b"));
            string match = WriteAnnotations("same.msra", recordingGuid, new VideoAnnotation(0, 1, "c"));
            // The list holds a path that does not exist, a file with another GUID, the right GUID
            // under the .xml extension, and the match. Only the last qualifies, so the search must
            // pass over the first three without failing.
            var files = new List<string> { Path.Combine(folder, "missing.msra"), other, wrongExtension, match };

            Assert.True(AnnotationFileHandling.IsCorrespondingAnnotationFile(files, recordingGuid, out string found));
            Assert.Equal(match, found);
            Assert.False(AnnotationFileHandling.IsCorrespondingAnnotationFile(files, Guid.NewGuid(), out found));
            // With no match the out value is string.Empty, not null.
            Assert.Equal(string.Empty, found);
        }
    }
}
