using System;
using System.IO;
using System.Reflection;
using AldaDex;
using Xunit;

namespace SolneNor.Tests.AldaDex
{
    /// <summary>
    /// Job 8: the ABET file the user picks in the Campden dialog is copied beside the data file. SelectTormeraFiles
    /// itself shows the dialog (a WPF window, not made here); the copy step it calls after the dialog is tested.
    /// </summary>
    public class TormeraFileSelectorTests
    {
        private static Tuple<bool, string, string> Copy(string dataFolder, string fileName, string abetFolder)
        {
            // The private method is found by name through reflection. Renaming
            // CopyAbetFileIfNecessary or changing its parameters makes GetMethod return null, and
            // the failure shows only when the test runs. Anything it throws reaches the test
            // wrapped in a TargetInvocationException.
            MethodInfo copy = typeof(TormeraFileSelector).GetMethod("CopyAbetFileIfNecessary", BindingFlags.NonPublic | BindingFlags.Static);
            return (Tuple<bool, string, string>)copy.Invoke(null, new object[] { dataFolder, fileName, abetFolder });
        }

        [Fact]
        public void ChosenAbetFileIsCopiedBesideTheDataFileOnce()
        {
            // A fresh folder for each run keeps runs from sharing or deleting each other's files.
            string root = Path.Combine(Path.GetTempPath(), "SolneNorAbet_" + Guid.NewGuid().ToString("N"));
            string dataFolder = Path.Combine(root, "data");
            string abetFolder = Path.Combine(root, "abet");
            Directory.CreateDirectory(dataFolder);
            Directory.CreateDirectory(abetFolder);
            File.WriteAllText(Path.Combine(abetFolder, "session.csv"), "Database,Mice");
            try
            {
                var copied = Copy(dataFolder, "session.csv", abetFolder);
                string target = Path.Combine(dataFolder, "session.csv");
                Assert.Equal((true, target), (copied.Item1, copied.Item2));
                Assert.Equal("File session.csv copied to " + dataFolder, copied.Item3);
                Assert.Equal("Database,Mice", File.ReadAllText(target));

                // a file of that name beside the data file is used as it is
                File.WriteAllText(Path.Combine(abetFolder, "session.csv"), "changed");
                // The target now exists, so nothing is copied: the result is false with an empty
                // message, and the target keeps its first content although the source changed.
                Assert.Equal(Tuple.Create(false, target, string.Empty), Copy(dataFolder, "session.csv", abetFolder));
                Assert.Equal("Database,Mice", File.ReadAllText(target));

                // the original is used when the data folder cannot take it
                var failed = Copy(Path.Combine(root, "missing"), "session.csv", abetFolder);
                Assert.Equal((false, Path.Combine(abetFolder, "session.csv")), (failed.Item1, failed.Item2));
                Assert.StartsWith("Could not copy ABET file: ", failed.Item3);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
