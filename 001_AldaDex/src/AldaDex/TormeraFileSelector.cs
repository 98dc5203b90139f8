using CampdenDataHandling;
using CaldaNor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace AldaDex
{
    /// <summary>
    /// Lets user select Tormera ABET / Video files
    /// </summary>
    public class TormeraFileSelector
    {
        /// <summary>
        /// Lets user selects Tormera Files (if needed).
        /// </summary>
        /// <param name="filePathWithoutExtension">The file path without extension</param>
        /// <param name="experimenterFile">Data file, its name is shown in the dialog title</param>
        /// <param name="pathToAbetFiles">Additional path where ABET Files are stored</param>
        /// <param name="pathToVideoFiles">Path to video files: Base path where wmv and matching mcz files are usually stored. They can also be in subdirectories below this, since these will be searched too</param>
        /// <param name="letUserSelectAbetFile">if set to <c>true</c>: User can select an ABET file for graph display and/ or archiving</param>
        /// <param name="letUserSelectVideoFile">if set to <c>true</c>: User can select a Video file</param>
        /// <param name="forceOpenAbetDialog">if set to <c>true</c>: ABET and video files are listed in any case</param>
        /// <param name="tormeraFile">Tormera Files selected</param>
        /// <returns>
        /// Ok if the user confirmed the dialog, otherwise a fail result
        /// </returns>
        public static ResultTuple SelectTormeraFiles(string filePathWithoutExtension, string experimenterFile, string pathToAbetFiles, string pathToVideoFiles, bool letUserSelectAbetFile, bool letUserSelectVideoFile, bool forceOpenAbetDialog, out Tuple<string, string> tormeraFile)
        {
            ///// First fill form with: File(s); Possibly: Date/Time, Environment and database 
            SelectFilesDialog.DlgSelectTormeraFileViewModel _dlgSelectTormeraFileViewModel = new SelectFilesDialog.DlgSelectTormeraFileViewModel();
            string selectedFileDirectory = Path.GetDirectoryName(filePathWithoutExtension);

            if (letUserSelectAbetFile || forceOpenAbetDialog)
            {
                var listAbetResult        = AbetFileHandling.ListAbetFiles(selectedFileDirectory);
                bool additionalSearchPath = false;

                /// If data and ABET file path are different, search in separated ABET path too
                if (selectedFileDirectory != pathToAbetFiles)
                {
                    var listAbetResultAdd = AbetFileHandling.ListAbetFiles(pathToAbetFiles);
                    if (listAbetResultAdd.Item1.IsOK())
                    {
                        listAbetResult.Item2.AddRange(listAbetResultAdd.Item2);
                        additionalSearchPath = true;
                    }
                }

                // The list is also used when only the separate ABET path could be listed, so files
                // from that path appear even if the data directory listing failed.
                if (listAbetResult.Item1.IsOK() || additionalSearchPath)
                {
                    foreach (var abetFile in listAbetResult.Item2) // File Name, TormeraSessionIdentifier
                    {
                        TormeraFileInfo tormeraFileInfo = new TormeraFileInfo { Filename = abetFile.Item1 };
                        _dlgSelectTormeraFileViewModel.TormeraFileList.Add(tormeraFileInfo);

                        // Each listed file is read here. Information entries with other names are
                        // ignored, and absent ones leave the property unset.
                        var eventFile = LiEvent.Events.FromFile(tormeraFileInfo.Filename);
                        foreach (var information in eventFile.GetInformation())
                        {
                            if (information.Name == "Database")
                            {
                                tormeraFileInfo.Database = information.Value;
                            }
                            else if (information.Name == "Date/Time")
                            {
                                tormeraFileInfo.DateTimeString = information.Value;
                            }
                            else if (information.Name == "Environment")
                            {
                                tormeraFileInfo.Environment = information.Value;
                            }
                        }
                    }
                }
            }

            if (letUserSelectVideoFile || forceOpenAbetDialog)
            {
                var listVideoFiles = AbetFileHandling.ListVideoFiles(selectedFileDirectory, pathToVideoFiles);
                _dlgSelectTormeraFileViewModel.TormeraVideoFileList.AddRange(listVideoFiles);
            }
            if (_dlgSelectTormeraFileViewModel.TormeraFileList.Any() || _dlgSelectTormeraFileViewModel.TormeraVideoFileList.Any())
            {
                //// Let user select ABET/ video file
                var dlgResult = new SelectFilesDialog.DlgSelectTormeraFile
                {
                    DataContext = _dlgSelectTormeraFileViewModel,
                    Title = "Select Abet/Video File. Data File Name: " + Path.GetFileName(experimenterFile)
                }.ShowDialog();

                // ShowDialog returns bool?, so null and false both count as cancel and fall
                // through to the fail result.
                if (dlgResult == true)
                {
                    string selectedAbetFile  = string.Empty;
                    string selectedVideoFile = string.Empty;

                    if (_dlgSelectTormeraFileViewModel.SelectedTormeraFileInfo != null)
                    {
                        string fileName          = Path.GetFileName(_dlgSelectTormeraFileViewModel.SelectedTormeraFileInfo.Filename);
                        string originalFilePath  = Path.GetDirectoryName(_dlgSelectTormeraFileViewModel.SelectedTormeraFileInfo.Filename);

                        //// Check if file must be copied to target (search) Directory
                        if (originalFilePath != selectedFileDirectory)
                        {
                            var copyResult = CopyAbetFileIfNecessary(selectedFileDirectory, fileName, originalFilePath);
                            selectedAbetFile = copyResult.Item2;

                            // The text is empty only when nothing was copied and no error
                            // occurred.
                            if (copyResult.Item3 != string.Empty)
                            {
                                /// Show Message Box telling the result of the copy
                                MessageBox.Show(copyResult.Item3);
                            }
                        }
                        else
                        {
                            selectedAbetFile = _dlgSelectTormeraFileViewModel.SelectedTormeraFileInfo.Filename;
                        }
                    }

                    if (_dlgSelectTormeraFileViewModel.SelectedTormeraVideoFileInfo != null)
                    {
                        selectedVideoFile = _dlgSelectTormeraFileViewModel.SelectedTormeraVideoFileInfo.Filename;
                    }

                    // Either element may be an empty string when the user picked nothing in that
                    // list or the copy failed; the result is still Ok.
                    tormeraFile = new Tuple<string, string>(selectedAbetFile, selectedVideoFile);
                    return ResultTuple.CreateOkTuple();
                }
            }

            // Also reached when neither list has entries, in which case no dialog is shown at all.
            tormeraFile = null;
            return ResultTuple.CreateFailTuple(string.Empty);
        }

        /// <summary>
        /// Returns (copied, path to use, message for the user). The message is empty when there is
        /// nothing to report.
        /// </summary>
        private static Tuple<bool, string, string> CopyAbetFileIfNecessary(string pathToDataFiles, string fileName, string originalFilePath)
        {
            bool copied = false;

            string newFilePath       = Path.Combine(pathToDataFiles, fileName);
            string originalPathName  = Path.Combine(originalFilePath, fileName);

            try
            {
                // An existing file of the same name in the data directory is never overwritten.
                // Its path is returned with an empty message, so no message box is shown.
                if (!File.Exists(newFilePath))
                {
                    File.Copy(originalPathName, newFilePath);
                    string resultText = string.Format("File {0} copied to {1}", fileName, pathToDataFiles);
                    copied = true;
                    return new Tuple<bool, string, string>(copied, newFilePath, resultText);
                }

                return new Tuple<bool, string, string>(copied, newFilePath, string.Empty);
            }
            catch (UnauthorizedAccessException e)
            {
                return new Tuple<bool, string, string>(copied, originalPathName, "Could not copy ABET file: " + e.Message);
            }
            catch (DirectoryNotFoundException e)
            {
                return new Tuple<bool, string, string>(copied, originalPathName, "Could not copy ABET file: " + e.Message);
            }
            catch (IOException e)
            {
                // DirectoryNotFoundException derives from IOException, so it must stay above this
                // handler to keep returning the original path. Any other I/O failure reaches here
                // and returns an empty path, so the caller gets an empty ABET entry while still
                // reporting Ok.
                return new Tuple<bool, string, string>(copied, string.Empty, "Could not copy ABET file: " + e.Message);
            }
        }
    }
}
