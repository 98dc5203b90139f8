/*
 * Lets a user choose, for each headstage, a video file and one event file record per known event
 * type, editing a PanlabSmartEventFiles object in place. FileInfos holds one SmartEventFileRecord
 * per entry of panlabSmartEventTypes. Changing SelectedHeadstage first writes the rows back to the
 * headstage being left through SaveChanges, then rebuilds the rows and fills them from the new
 * headstage's stored infos. The OK command saves the current headstage and then calls CloseAction,
 * which the dialog window sets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Microsoft.Win32;
using WpfTools.MVVM;

namespace ExplorerPlugins.Common.Panlab.PanlabUI
{
	public class DlgSelectSmartEventFilesViewModel : ViewModelBase
	{
		/// <summary>
		/// Shared with the caller, not copied: SaveChanges and the video picker write straight into
		/// it, so a caller that needs to discard edits has to pass a Copy.
		/// </summary>
		private readonly PanlabSmartEventFiles eventFiles;
		public Action CloseAction { get; set; }
		public ICommand CmdOpenVideoFileSelectionDialog { get; set; }
		public ICommand CmdOkButtonClicked { get; set; }
		public string PathToVideoFiles { get; set; }
		public string PathToSmartEventFiles { get; set; }

		public List<string> AvailableHeadstages { get; set; }

		/// <summary>
		/// Sets both the number and the order of rows in FileInfos; stored infos are matched to
		/// rows by an exact EventType string.
		/// </summary>
		public static List<string> panlabSmartEventTypes = new List<string>() { "Activity Episode List", "Association Transition List", "Speed Status", "Zone Transition List", "TriWise Rearing List", "Events List", "Rotation List", "Stretching List" };

		private string selectedHeadstage;
		public string SelectedHeadstage
		{
			get => selectedHeadstage;
			set
			{
				// SaveChanges reads the SelectedHeadstage property, which still returns the old
				// value at this point, so the rows are stored under the headstage being left
				// before the field changes.
				if (selectedHeadstage != null)
				{
					SaveChanges();
				}
				selectedHeadstage = value;
				if (selectedHeadstage != null)
				{
					// Fresh rows are built before loading, so values from the previous headstage
					// do not carry over to event types the new headstage has no info for.
					FileInfos.Clear();
					foreach (var smartEventFileType in panlabSmartEventTypes)
					{
						AddDataFileRecords(smartEventFileType);
					}
					LoadSelectedHeadstage();
				}
				OnChanged(nameof(SelectedHeadstage));
			}
		}

		private string videoFilename;
		public string VideoFilename
		{
			get => videoFilename;
			set
			{
				videoFilename = value;
				OnChanged(nameof(VideoFilename));
			}
		}

		public ObservableCollection<SmartEventFileRecord> FileInfos { get; set; }

		public bool IsFileValid { get; set; }

		public DlgSelectSmartEventFilesViewModel(PanlabSmartEventFiles eventFiles)
		{
			this.eventFiles = eventFiles;
			CmdOpenVideoFileSelectionDialog = new ActionCommand(DoCmdOpenVideoFileSelectionDialog, DoCheckSelectionDialog);
			CmdOkButtonClicked = new ActionCommand(DoCmdOkButtonClicked, DoOkButtonCheck);
			FileInfos = new ObservableCollection<SmartEventFileRecord>();
			foreach (var smartEventFileType in panlabSmartEventTypes)
			{
				AddDataFileRecords(smartEventFileType);
			}
			// With no headstages, SetupData is skipped, leaving AvailableHeadstages null and no
			// headstage selected.
			if (eventFiles.SmartEventFiles.Count>0)
			{ 
				SetupData();
			}
		}

		private bool DoOkButtonCheck(object obj)
		{
			return true;
		}

		private void DoCmdOkButtonClicked(object obj)
		{
			SaveChanges();
			// CloseAction is null unless something sets it; the dialog's constructor does.
			CloseAction();
		}
		
		private void SetupData()
		{

			var dataPath = eventFiles.VideoFilePath;
			var smartEventPath = eventFiles.EventDataFilePath;
			AvailableHeadstages = new List<string>(eventFiles.SmartEventFiles.Keys);
			// Assigns the field, not the property, to skip the setter's save-and-rebuild while the
			// rows are still empty. The first key in dictionary enumeration order is chosen.
			selectedHeadstage = eventFiles.SmartEventFiles.First().Key;
			UseFileEventInfoForSelectedHeadstage();
			VideoFilename = eventFiles.SmartEventFiles[selectedHeadstage].VideoFilename;
			PathToVideoFiles = dataPath;
			PathToSmartEventFiles = smartEventPath;
			// Raised by hand because the field was set directly.
			OnChanged(nameof(SelectedHeadstage));

		}

		private void UseFileEventInfoForSelectedHeadstage()
		{
			// Returns only for a stored null value; a key missing from the dictionary makes the
			// indexer throw.
			if (eventFiles.SmartEventFiles[selectedHeadstage] == null)
			{
				return;
			}
			foreach (var smartEventFileType in panlabSmartEventTypes)
			{
				SmartEventFileRecord existingFileForSelectedHeadstage = null;
				PanlabSmartEventFileInfo existingEventInfoForSelectedHeadstage = null;

				// Only the first stored info of each event type is used; later infos with the same
				// type are ignored.
				foreach (var panlabSmartEventFileInfo in eventFiles.SmartEventFiles[selectedHeadstage].FileInfos)
				{
					if (panlabSmartEventFileInfo.EventType == smartEventFileType)
					{
						existingEventInfoForSelectedHeadstage = panlabSmartEventFileInfo;
						break;
					}
				}

				if (existingEventInfoForSelectedHeadstage != null)
				{
					foreach (var smartEventFileRecord in FileInfos)
					{
						if (smartEventFileRecord.EventType == smartEventFileType)
						{

							smartEventFileRecord.FileName = existingEventInfoForSelectedHeadstage.Filename;
							// The row path comes from EventDataFilePath, not from the stored
							// info's FilePath.
							smartEventFileRecord.FilePath = eventFiles.EventDataFilePath;
							existingFileForSelectedHeadstage = smartEventFileRecord;
							existingFileForSelectedHeadstage.Selected = existingEventInfoForSelectedHeadstage.IsSelected;
							break;
						}
					}

					if (existingFileForSelectedHeadstage!=null)
					{
						// Trial matching runs after Validate and walks TrialInfos; if no trial has
						// the stored TrialID, SelectedTrialInfo keeps its previous value.
						existingFileForSelectedHeadstage.Validate();
						foreach (var panlabTrialInfo in existingFileForSelectedHeadstage.TrialInfos)
						{
							if (panlabTrialInfo.TrialID == existingEventInfoForSelectedHeadstage.TrialID)
							{
								existingFileForSelectedHeadstage.SelectedTrialInfo = panlabTrialInfo;
								break;
							}
						}
					}
				}
			}  
		}

		private void LoadSelectedHeadstage()
		{
			UseFileEventInfoForSelectedHeadstage();
			VideoFilename = eventFiles.SmartEventFiles[SelectedHeadstage].VideoFilename;
		}

		internal void SaveChanges()
		{
			if (SelectedHeadstage == null)
			{
				return;
			}
			// Replaces the headstage's entry with a new object, dropping its previous infos and
			// HeadstageSerialNumber, then adds one info per selected row. Unselected rows are not
			// stored at all.
			eventFiles.SmartEventFiles[SelectedHeadstage] = new PanlabSmartEventFile();
			foreach (var smartEventFileRecord in FileInfos)
			{
				if (!smartEventFileRecord.Selected)
				{
					continue;
				}
				var newEvent = new PanlabSmartEventFileInfo
				{
					EventType = smartEventFileRecord.EventType,
					Filename = smartEventFileRecord.FileName,
					FilePath = smartEventFileRecord.FilePath
				};

				// Only a Validity of 1 sets IsValid; any other value leaves it false, and Write
				// later keeps only IsValid infos.
				if (smartEventFileRecord.Validity == 1)
				{
					newEvent.IsValid = true;
				}

				// A selected row with no SelectedTrialInfo throws NullReferenceException here.
				newEvent.TrialID = smartEventFileRecord.SelectedTrialInfo.TrialID;
				newEvent.TrialName = smartEventFileRecord.SelectedTrialInfo.TrialName;
				newEvent.IsSelected = smartEventFileRecord.Selected;
				eventFiles.SmartEventFiles[SelectedHeadstage].FileInfos.Add(newEvent);
			}
			eventFiles.SmartEventFiles[SelectedHeadstage].VideoFilename = VideoFilename;
		}

		private void AddDataFileRecords(string eventType)
		{
			var fileRecordElement = new SmartEventFileRecord { EventType = eventType, FilePath = eventFiles.EventDataFilePath };
			fileRecordElement.FilePath = eventFiles.EventDataFilePath;
			FileInfos.Add(fileRecordElement);
		}

		private bool DoCheckSelectionDialog(object arg)
		{
			return true;
		}
		private void DoCmdOpenVideoFileSelectionDialog(object obj)
		{
			var dialog = new OpenFileDialog
			{
				Filter = "Video Files|*.avi;*.mpg;*.mp4|All files (*.*)|*.*",
				InitialDirectory = PathToVideoFiles
			};
			if (dialog.ShowDialog() == true)
			{
				// Only the file name is kept; GetVideoFilenameWithPath supplies the folder later
				// from VideoFilePath.
				VideoFilename = Path.GetFileName(dialog.FileName);
				if (SelectedHeadstage != null)
				{
					// Also written into the model at once, without waiting for SaveChanges.
					eventFiles.SmartEventFiles[SelectedHeadstage].VideoFilename = VideoFilename;
				}
			}
		}
	}
}
