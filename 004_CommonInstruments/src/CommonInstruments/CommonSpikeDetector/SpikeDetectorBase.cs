/*
 * Detects spikes in multi-channel integer sample data from one analog in-port and describes the
 * results for two out-ports: one carries spike cutouts as segments, the other carries spike
 * timestamps. Thresholds come either from manual values or from a running per-channel mean and
 * standard deviation. AddDataToStatisticalValEstimates gathers those statistics and
 * CalcAbsolutThresholdsFromStatistics turns them into thresholds; a slope mode instead compares
 * samples a set distance apart. DetectSpikes handles one entry of rawDataPackets per call, reads
 * its neighbours to complete cutouts, and keeps per-channel state in detectionDataStore between
 * calls. The stream-setting handlers keep the in-port copy, the out-port channel maps and the
 * out-port info entities consistent with each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.DataStream;
using Branelor.MeaConfigurations;

using NorneMex.Core;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;
using NorneMex.Core.Ports;

using WelraTra.Helper;

using CyriVan;


namespace CommonInstruments.CommonSpikeDetector
{
	/// <summary>
	/// Derived classes supply the per-array detector parameters, the view model, the display update
	/// and the redraw; this base holds the shared detection and stream bookkeeping.
	/// </summary>
	public abstract class SpikeDetectorBase : DataProcessingInstrument
	{
		#region Members
		/// <summary>
		/// Out-port settings created in InitializeStreams; MakeInfoFromChannelStateMap rebuilds
		/// their info entities whenever the channel selection changes.
		/// </summary>
		protected SampledDataStreamSettings spikeDetectorSegmentStreamSettings = null;
		protected StreamSettings spikeDetectorTimestampStreamSettings = null;

		/// <summary>
		/// Per-channel state that survives across packets: statistics estimates, the earliest time
		/// the next spike may be detected, and the last sample of the previous packet.
		/// </summary>
		protected DetectionDataStore detectionDataStore;

		/// <summary>
		/// DetectSpikes reads entries index-1 and index+1 next to the one it processes, so
		/// neighbouring packets must still be in this list when a packet is processed.
		/// </summary>
		protected List<RawDataPacket<int>> rawDataPackets;

		/// <summary>
		/// One detected spike: its timestamp and the samples around it, pre-trigger plus
		/// post-trigger plus the trigger sample itself.
		/// </summary>
		protected class SpikeCutout
		{
			public long Timestamp { get; set; }

			public List<int> Data { get; set; }
		}

		/// <summary>
		/// Map a hardware channel ID to the consecutive entity ID given to it in the out-port info
		/// streams; both maps are cleared and refilled by MakeInfoFromChannelStateMap.
		/// </summary>
		protected Dictionary<int, int> mapChannelIdToTimestampId;
		protected Dictionary<int, int> mapChannelIdToSegmentId;
		protected Dictionary<int, long> mapTimestampIdtoTimestampFrom;

		/// <summary>
		/// When true, statistics and thresholds cover every selected channel rather than only the
		/// selected array. CalcAbsolutThresholdsFromStatistics resets it to false after one use;
		/// GetSelectedChannels only reads it, so it stays set while statistics are being gathered.
		/// </summary>
		protected bool forAllArrays = false;
		protected long? tsBeginStatEstimation = null;

		private bool estimateStatisticalValues;

		protected SpikeDetectorViewModelBase spikeDetectorViewModel = null;
		#endregion


		public abstract SpikeDetectorParameter GetDetectorSettings(int arrayIndex);
		public abstract void RemeasureStatisticalValues(Boolean forAllArrays);
		protected abstract void UpdateDisplayLayoutTo(DisplayElectrodeArrayLayout displayLayout, string arrayName);

		public abstract void RecalculateAndDrawSpikes();
		public abstract void UpdateSpikeDetectorSettings();


		/// <summary>
		/// The setter posts the view-model update through UIAction.BeginInvoke, so the UI flag
		/// follows the field asynchronously; the lambda captures value, not the field.
		/// </summary>
		protected bool EstimateStatisticalValues
		{
			get
			{
				return estimateStatisticalValues;
			}
			set
			{
				estimateStatisticalValues = value;
				WelraTra.Helper.UIAction.BeginInvoke((System.Action)(() =>
				{
					spikeDetectorViewModel.NotEstimatingStatisticalValues = !value;
				}));
			}
		}


		/// <summary>
		/// The as-cast yields null when Settings holds some other type, so callers that dereference
		/// this assume the derived class stored a SpikeDetectorSettings.
		/// </summary>
		public SpikeDetectorSettings SpikeDetectorSettings
		{
			get { return Settings as SpikeDetectorSettings; }
			set { Settings = value; }
		}

		public long? TsBeginStatEstimation
		{
			get { return tsBeginStatEstimation; }
		}

		#region Setup

		/// <summary>
		/// Creates one analog in-port and two integer out-ports. Both out-ports start with
		/// DoesNotSendProgress set; MakeInfoFromChannelStateMap clears it once at least one channel
		/// is selected.
		/// </summary>
		protected void InitializeStreams()
		{
			SampledDataStreamSettings rawDataInPort = new SampledDataStreamSettings(EnStreamType.Analog,
			                                                                        EnStreamSpecificType.Analog,
			                                                                        "Raw Data",
			                                                                        true)
			{ InfoStream = new InfoStreamAnalog() };
			AddDataInPort(rawDataInPort);

			spikeDetectorSegmentStreamSettings = new SampledDataStreamSettings(EnStreamType.Segment,
			                                                                   EnStreamSpecificType.IntegerSegment,
			                                                                   "Spike Data",
			                                                                   true)
			{ InfoStream = new InfoStreamSegment(), DoesNotSendProgress = true };
			AddDataOutPort(spikeDetectorSegmentStreamSettings);

			spikeDetectorTimestampStreamSettings = new StreamSettings(EnStreamType.TimeStamp,
			                                                          EnStreamSpecificType.IntegerTimeStamp,
			                                                          "Spike Timestamps",
			                                                          true)
			{ InfoStream = new InfoStreamTimeStamp(), DoesNotSendProgress = true };
			AddDataOutPort(spikeDetectorTimestampStreamSettings);
		}

		/// <summary>
		/// Only the first stream attached to the analog in-port is used throughout this class; null
		/// means nothing is connected yet, and most callers check for it first.
		/// </summary>
		protected StreamSettings GetInPortStreamSettings()
		{
			if (Ports.GetDataInPort(EnStreamType.Analog).InPortStreamSettings.Count > 0)
			{
				return Ports.GetDataInPort(EnStreamType.Analog).InPortStreamSettings[0];
			}
			return null;
		}

		/// <summary>
		/// Synchronises the saved settings, the in-port channel map and the channel-selection
		/// buttons after the in-port layout changes. On a fresh connection (isFromDeserialize
		/// false) the in-port map wins. After loading saved settings, the saved map is pushed onto
		/// the in-port only when isSameMeaAndChannelMap accepts it; otherwise the in-port map
		/// replaces it.
		/// </summary>
		protected void SetLayout(bool isFromDeserialize)
		{
			if (GetInPortStreamSettings() != null)
			{
				MeaLayout meaLayout = GetInPortStreamSettings().MeaLayout;
				if (meaLayout != null)
				{
					SampledDataStreamSettings analogInfo =
						(SampledDataStreamSettings)GetInPortStreamSettings();
					SetSelectedElectrodeArray(analogInfo.SelectedArrayIndex);

					// Compared before MeaID is overwritten two lines below; after that assignment
					// the comparison would always be true.
					bool isSameMEA = (SpikeDetectorSettings.MultiwellLayoutSettings.MeaID == meaLayout.MeaID);
					var isSameChannelMap = isSameMeaAndChannelMap(isSameMEA, analogInfo);

					SpikeDetectorSettings.MultiwellLayoutSettings.MeaID = meaLayout.MeaID;
					SpikeDetectorSettings.MultiwellLayoutSettings.SelecteArrayColumn = 0;
					SpikeDetectorSettings.MultiwellLayoutSettings.SelecteArrayRow = 0;
					SpikeDetectorSettings.MultiwellLayoutSettings.SelectedArrayIndex = analogInfo.SelectedArrayIndex;

					// A layout with one array takes the first branch; otherwise only the hardware
					// IDs of the selected well get buttons, and IDs missing from the in-port map
					// are shown as Unselected.
					if (meaLayout.GetNumberOfArrays() == 1)
					{
						MeaLayout singleMeaLayout = MeaLayout.GetMeaLayoutForArray(analogInfo.SelectedArrayIndex, meaLayout);
						singleMeaLayout.IsSingleWellFromMultiWell = false;
						if (!isFromDeserialize)
						{
							SpikeDetectorSettings.MultiwellLayoutSettings.InitButtonStates(singleMeaLayout, ButtonPanelItem.EnMeaButtonState.Selected);
							spikeDetectorViewModel.MultiwellLayoutViewModel.InitializeLayout(false, singleMeaLayout, SpikeDetectorSettings.MultiwellLayoutSettings,
							                                                                 ButtonPanelViewModel.EnButtonPanelType.ChannelSelection, ButtonPanelItem.EnMeaButtonState.Selected);
							if (analogInfo.ChannelStateMap != null)
							{
								foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> item in analogInfo.ChannelStateMap.ChannelIDs)
								{
									spikeDetectorViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, item.Key, (ButtonPanelItem.EnMeaButtonState)item.Value);
								}
							}
							// Assigns the same ChannelStateMap object, not a copy, so later edits
							// through either settings object are seen by both.
							SpikeDetectorSettings.ChannelStateMap = analogInfo.ChannelStateMap;
						}
						else
						{
							spikeDetectorViewModel.MultiwellLayoutViewModel.InitializeLayout(!isSameChannelMap, singleMeaLayout, SpikeDetectorSettings.MultiwellLayoutSettings,
							                                                                 ButtonPanelViewModel.EnButtonPanelType.ChannelSelection, ButtonPanelItem.EnMeaButtonState.Selected);
							// The true argument to InitializeLayout is passed only when the maps
							// differ, that is !isSameChannelMap.
							if (isSameChannelMap)
							{
								analogInfo.ChannelStateMap = SpikeDetectorSettings.ChannelStateMap;
							}
							else
							{
								SpikeDetectorSettings.ChannelStateMap = analogInfo.ChannelStateMap;
							}
							foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> item in SpikeDetectorSettings.ChannelStateMap.ChannelIDs)
							{
								spikeDetectorViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, item.Key, (ButtonPanelItem.EnMeaButtonState)item.Value);
							}
						}
					}
					else
					{
						MeaLayout singleWellLayout = MeaLayout.GetMeaLayoutForArray(analogInfo.SelectedArrayIndex, meaLayout);
						if (!isFromDeserialize)
						{
							SpikeDetectorSettings.MultiwellLayoutSettings.InitButtonStates(singleWellLayout, ButtonPanelItem.EnMeaButtonState.Selected);
							spikeDetectorViewModel.MultiwellLayoutViewModel.InitializeLayout(false, singleWellLayout, SpikeDetectorSettings.MultiwellLayoutSettings,
							                                                                 ButtonPanelViewModel.EnButtonPanelType.ChannelSelection, ButtonPanelItem.EnMeaButtonState.Selected);
							foreach (int hwid in singleWellLayout.GetHardwareIDsForArray(0))
							{
								if (analogInfo.ChannelStateMap != null && analogInfo.ChannelStateMap.ChannelIDs.ContainsKey(hwid))
								{
									spikeDetectorViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, hwid, (ButtonPanelItem.EnMeaButtonState)analogInfo.ChannelStateMap.ChannelIDs[hwid]);
								}
								else
								{
									spikeDetectorViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, hwid, ButtonPanelItem.EnMeaButtonState.Unselected);
								}
							}
							SpikeDetectorSettings.ChannelStateMap = analogInfo.ChannelStateMap;
						}
						else
						{
							spikeDetectorViewModel.MultiwellLayoutViewModel.InitializeLayout(!isSameChannelMap, singleWellLayout, SpikeDetectorSettings.MultiwellLayoutSettings,
							                                                                 ButtonPanelViewModel.EnButtonPanelType.ChannelSelection, ButtonPanelItem.EnMeaButtonState.Selected);
							if (isSameChannelMap)
							{
								analogInfo.ChannelStateMap = SpikeDetectorSettings.ChannelStateMap;
							}
							else
							{
								SpikeDetectorSettings.ChannelStateMap = analogInfo.ChannelStateMap;
							}
							// After the assignment above, both settings refer to the same map
							// object, so checking analogInfo's map and reading
							// SpikeDetectorSettings' map look at the same entries.
							foreach (int hwid in singleWellLayout.GetHardwareIDsForArray(0))
							{
								if (analogInfo.ChannelStateMap != null && analogInfo.ChannelStateMap.ChannelIDs.ContainsKey(hwid))
								{
									spikeDetectorViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, hwid, (ButtonPanelItem.EnMeaButtonState)SpikeDetectorSettings.ChannelStateMap.ChannelIDs[hwid]);
								}
								else
								{
									spikeDetectorViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, hwid, ButtonPanelItem.EnMeaButtonState.Unselected);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// False when the MEA differs. If either map is null, the result is false only when the
		/// in-port map exists and the saved one does not. Otherwise the maps must have the same
		/// channel count, and CompareSelectedHwIDs must return two empty collections.
		/// </summary>
		private bool isSameMeaAndChannelMap(bool isSameMEA, SampledDataStreamSettings analogInfo)
		{
			if (!isSameMEA)
			{
				return false;
			}
			else
			{
				if (analogInfo.ChannelStateMap == null || SpikeDetectorSettings.ChannelStateMap == null)
				{
					return SpikeDetectorSettings.ChannelStateMap != null || analogInfo.ChannelStateMap == null;
				}
				if (analogInfo.ChannelStateMap.GetNumberOfChannels() != SpikeDetectorSettings.ChannelStateMap.GetNumberOfChannels())
				{
					return false;
				}
				var comparedMaps = analogInfo.ChannelStateMap.CompareSelectedHwIDs(SpikeDetectorSettings.ChannelStateMap);
				if (comparedMaps.Item1.Count > 0 || comparedMaps.Item2.Count > 0)
				{
					return false;
				}
			}
			return true;
		}
		#endregion


		#region Statistical values

		/// <summary>
		/// Scales a raw sample value by the in-port conversion factor and divides by 1,000,000;
		/// with a factor of 100000, an ASU of 50 gives 5. ConvertUvToAsu is the inverse, apart from
		/// rounding.
		/// </summary>
		private double ConvertAsuToUv(double ASU)
		{
			decimal conversionFactor = ((SampledDataStreamSettings)GetInPortStreamSettings()).PhysicalUnitInfoHandler.GetConversionFactor();
			return ASU * (double)conversionFactor / 1000000;
		}

		/// <summary>
		/// Fills the per-channel threshold dictionaries of each array's detector parameters, for
		/// all selected channels or only those of the selected array depending on forAllArrays.
		/// Manual mode only adds a default of 120 or -120 where no value exists yet, so user edits
		/// survive. Statistical mode overwrites the value with mean + factor × standard deviation,
		/// but only for channels that already have estimates. A disabled direction has its entry
		/// removed, which is how DetectSpikes learns to skip it.
		/// </summary>
		public void CalcAbsolutThresholdsFromStatistics(bool calculateRisingThresholds, bool calculateFallingThresholds)
		{
			if (GetInPortStreamSettings() != null)
			{
				SampledDataStreamSettings sampledDataStreamSettings = GetInPortStreamSettings() as SampledDataStreamSettings;
				List<int> hwIDs;
				if (forAllArrays)
				{
					hwIDs =
						(from channel in sampledDataStreamSettings.ChannelStateMap.ChannelIDs
						 where channel.Value == ChannelStateMap.EnChannelState.Selected
						 select channel.Key).ToList();
					// One-shot flag: the next call falls back to the selected array unless
					// RemeasureStatisticalValues or a derived class sets it again.
					forAllArrays = false;
				}
				else
				{
					hwIDs =
						(from hwid
						 in sampledDataStreamSettings.MeaLayout.GetHardwareIDsForArray(
							 spikeDetectorViewModel.SelectedArray)
						 where
							 sampledDataStreamSettings.ChannelStateMap.ChannelIDs[hwid] == ChannelStateMap.EnChannelState.Selected
						 select hwid).ToList();
				}

				foreach (int hwid in hwIDs)
				{
					int array = sampledDataStreamSettings.MeaLayout.GetArrayFromHardwareID(hwid);
					var detectorSettings = GetDetectorSettings(array);

					if (calculateRisingThresholds)
					{
						if (detectorSettings.RisingThreshold)
						{
							if (detectorSettings.Detection == DetectionType.ManualThreshold)
							{
								if (!detectorSettings.RisingThresholdValue.ContainsKey(hwid))
								{
									detectorSettings.RisingThresholdValue[hwid] = 120;
								}
							}
							else if (detectorSettings.Detection == DetectionType.StatisticalValues)
							{
								if (detectionDataStore.statValEstimates.ContainsKey(hwid))
								{
									// Worked through with mean 0, standard deviation 10 ASU and
									// factor 5: 0 + 5 × 10 = 50 ASU, which a conversion factor of
									// 100000 turns into 5.
									double threshold =
										detectionDataStore.statValEstimates[hwid].Mean +
										(double)detectorSettings.RisingStdDevFactor *
										detectionDataStore.statValEstimates[hwid].StandardDeviation;
									detectorSettings.RisingThresholdValue[hwid] = (decimal)ConvertAsuToUv(threshold);
								}
							}
						}
						else
						{
							if (detectorSettings.RisingThresholdValue.ContainsKey(hwid))
							{
								detectorSettings.RisingThresholdValue.Remove(hwid);
							}
						}
					}

					if (calculateFallingThresholds)
					{
						if (detectorSettings.FallingThreshold)
						{
							if (detectorSettings.Detection == DetectionType.ManualThreshold)
							{
								if (!detectorSettings.FallingThresholdValue.ContainsKey(hwid))
								{
									detectorSettings.FallingThresholdValue[hwid] = -120;
								}
							}
							else if (detectorSettings.Detection == DetectionType.StatisticalValues)
							{
								if (detectionDataStore.statValEstimates.ContainsKey(hwid))
								{
									// Uses the same sum as the rising case, so a falling threshold
									// lies below the mean only when FallingStdDevFactor is
									// negative.
									double threshold =
										detectionDataStore.statValEstimates[hwid].Mean +
										(double)detectorSettings.FallingStdDevFactor *
										detectionDataStore.statValEstimates[hwid].StandardDeviation;
									detectorSettings.FallingThresholdValue[hwid] = (decimal)ConvertAsuToUv(threshold);
								}
							}
						}
						else
						{
							if (detectorSettings.FallingThresholdValue.ContainsKey(hwid))
							{
								detectorSettings.FallingThresholdValue.Remove(hwid);
							}
						}
					}
				}
				spikeDetectorViewModel.RefreshGui();
			}
		}


		/// <summary>
		/// Feeds one packet into the per-channel estimates, ignoring channels of the packet that
		/// are not in the current selection.
		/// </summary>
		protected void AddDataToStatisticalValEstimates(RawDataPacket<int> data)
		{
			List<int> hwIDs = GetSelectedChannels();

			AddDataToStatVals(data.Data, hwIDs);
		}

		private List<int> GetSelectedChannels()
		{
			SampledDataStreamSettings streamSettings = GetInPortStreamSettings() as SampledDataStreamSettings;
			List<int> hwIDs;
			if (forAllArrays)
			{
				hwIDs =
					(from channel in streamSettings.ChannelStateMap.ChannelIDs
					 where channel.Value == ChannelStateMap.EnChannelState.Selected
					 select channel.Key).ToList();
			}
			else
			{
				hwIDs =
					(from hwid in streamSettings.MeaLayout.GetHardwareIDsForArray(spikeDetectorViewModel.SelectedArray)
					 where streamSettings.ChannelStateMap.ChannelIDs[hwid] == ChannelStateMap.EnChannelState.Selected
					 select hwid).ToList();
			}
			return hwIDs;
		}

		private void AddDataToStatVals(Dictionary<int, DataChunk<int>> data, List<int> hwIDs)
		{
			foreach (KeyValuePair<int, DataChunk<int>> kvp in data)
			{
				if (hwIDs.Contains(kvp.Key))
				{
					if (!detectionDataStore.statValEstimates.ContainsKey(kvp.Key))
					{
						// Estimators are created on first data for a channel, so a channel without
						// any gathered data has no entry; CalcAbsolutThresholdsFromStatistics and
						// the slope mode both check for that.
						detectionDataStore.statValEstimates[kvp.Key] = new GalteLio.Numerics.DescriptiveStatistics();
					}
					// Adds the whole chunk at once; the estimates are in raw sample units, not
					// converted.
					detectionDataStore.statValEstimates[kvp.Key].Add(kvp.Value.Data);
				}
			}
		}
		#endregion


		#region Spike detection
		/// <summary>
		/// Finds spikes in rawDataPackets[index] for each selected channel whose dead time has
		/// ended before the packet's To. Outputs a timestamp list per channel and a cutout list per
		/// channel; both dictionaries hold an entry for every channel in the packet, empty when
		/// nothing was found. Updates nextDetectionTimeStamp and lastMeasuredValue so that the next
		/// packet continues where this one stopped.
		/// </summary>
		protected void DetectSpikes(int index,
		                            out Dictionary<int, List<long>> spikeTimeStamps,
		                            out Dictionary<int, List<SpikeCutout>> spikeCutouts)
		{
			bool isRisingThreshold = false;
			int risingThreshold = 0;
			bool isFallingThreshold = false;
			int fallingThreshold = 0;

			int minSlopeRaiseSamples = 0;
			int maxSlopeRaiseSamples = 0;
			int minAmplitude = 0;

			SampledDataStreamSettings sampledDataStreamSettings = GetInPortStreamSettings() as SampledDataStreamSettings;

			// This is the sample period in microseconds, truncated to an int: 20000 Hz gives 50,
			// 30000 Hz gives 33. All time-to-sample conversions below divide by it with integer
			// division.
			int sampleRateInMicroSec = (int)(1000000 / sampledDataStreamSettings.PhysicalUnitInfoHandler.GetSampleRate());

			spikeTimeStamps = new Dictionary<int, List<long>>();
			spikeCutouts = new Dictionary<int, List<SpikeCutout>>();
			foreach (int hwid in rawDataPackets[index].Data.Keys)
			{
				spikeTimeStamps[hwid] = new List<long>();
				spikeCutouts[hwid] = new List<SpikeCutout>();
			}

			foreach (KeyValuePair<int, DataChunk<int>> kvp in rawDataPackets[index].Data)
			{
				int hwid = kvp.Key;

				if (sampledDataStreamSettings.ChannelStateMap.ChannelIDs[hwid] == ChannelStateMap.EnChannelState.Selected &&
				    detectionDataStore.nextDetectionTimeStamp[hwid] < rawDataPackets[index].To)
				{
					int array = sampledDataStreamSettings.MeaLayout.GetArrayFromHardwareID(hwid);
					SpikeDetectorParameter currDetectorSetting = GetDetectorSettings(array);

					// Dead time, pre-trigger and post-trigger are converted to whole sample
					// counts; at a 50 µs period, 1000 gives 20 samples and 1020 also gives 20.
					int deadTimeSamples = (int)currDetectorSetting.DeadTime / sampleRateInMicroSec;
					int preTriggerSamples = (int)currDetectorSetting.PreTrigger / sampleRateInMicroSec;
					int postTriggerSamples = (int)currDetectorSetting.PostTrigger / sampleRateInMicroSec;

					// Offset of the first allowed detection inside this packet. With From
					// 1,000,000, next detection 1,001,000 and a period of 50, start is 20; a
					// next-detection time at or before From gives 0.
					long time = detectionDataStore.nextDetectionTimeStamp[hwid] - rawDataPackets[index].From;
					int start = time <= 0 ? 0 : (int)(time / sampleRateInMicroSec);

					if (currDetectorSetting.Detection == DetectionType.ManualThreshold || currDetectorSetting.Detection == DetectionType.StatisticalValues)
					{
						isRisingThreshold = currDetectorSetting.RisingThresholdValue.ContainsKey(hwid);
						if (isRisingThreshold)
						{
							risingThreshold = ConvertUvToAsu((double)currDetectorSetting.RisingThresholdValue[hwid]);
						}

						isFallingThreshold = currDetectorSetting.FallingThresholdValue.ContainsKey(hwid);
						if (isFallingThreshold)
						{
							fallingThreshold = ConvertUvToAsu((double)currDetectorSetting.FallingThresholdValue[hwid]);
						}

						// With neither threshold present, the channel is skipped entirely,
						// including the lastMeasuredValue update at the end of the loop.
						if (!(isRisingThreshold || isFallingThreshold))
						{
							continue;
						}
					}
					else if (currDetectorSetting.Detection == DetectionType.Slope)
					{
						minSlopeRaiseSamples = (int)currDetectorSetting.MinSlopeRaiseTime / sampleRateInMicroSec;
						maxSlopeRaiseSamples = (int)currDetectorSetting.MaxSlopeRaiseTime / sampleRateInMicroSec;
						if (currDetectorSetting.SlopeDetection == SlopeDetectionType.Amplitude)
						{
							minAmplitude = ConvertUvToAsu((double)currDetectorSetting.MinSlopeAmplitude);
						}
						else if (currDetectorSetting.SlopeDetection == SlopeDetectionType.SlopeStdDev)
						{
							if (detectionDataStore.statValEstimates.ContainsKey(hwid))
							{
								// Here the threshold stays in raw units, because the estimates
								// were built from raw samples; no ConvertUvToAsu is applied.
								minAmplitude =
									(int)Math.
										Round(detectionDataStore.statValEstimates[hwid].Mean + ((double)currDetectorSetting.MinSlopeStdDev * detectionDataStore.statValEstimates[hwid].StandardDeviation));
							}
							else
							{
								continue;
							}
						}
					}

					List<int> spikeTimes;

					if (currDetectorSetting.Detection == DetectionType.ManualThreshold || currDetectorSetting.Detection == DetectionType.StatisticalValues)
					{
						spikeTimes = FindSpikes(kvp.Value.Data,
						                        risingThreshold, isRisingThreshold, fallingThreshold, isFallingThreshold,
						                        deadTimeSamples, start, detectionDataStore.lastMeasuredValue[hwid]);
					}
					else if (currDetectorSetting.Detection == DetectionType.Slope)
					{
						spikeTimes = FindSpikes(index, hwid, minSlopeRaiseSamples, maxSlopeRaiseSamples, minAmplitude,
						                        deadTimeSamples, start);
					}
					else
					{
						spikeTimes = new List<int>();
					}

					foreach (int spikeTime in spikeTimes)
					{
						// A spike index inside the packet becomes an absolute time: From + index ×
						// period, so index 40 at 50 µs lies 2000 after From.
						long timeStamp = rawDataPackets[index].From + (spikeTime * sampleRateInMicroSec);
						spikeTimeStamps[hwid].Add(timeStamp);

						// The cutout window runs from spikeTime - preTrigger to spikeTime +
						// postTrigger. The branches below take it from the current packet alone,
						// from the current and next, from the previous and current, or from all
						// three. If the needed neighbour is missing or too short, the cutout stays
						// empty and is dropped, although its timestamp is still reported.
						SpikeCutout spikeCutout = new SpikeCutout() { Data = new List<int>(preTriggerSamples + postTriggerSamples + 1) };
						if (spikeTime - preTriggerSamples >= 0)
						{
							int[] currDataArray = rawDataPackets[index].Data[hwid].Data;
							if (spikeTime + postTriggerSamples <= currDataArray.Length - 1)
							{
								for (int i = spikeTime - preTriggerSamples; i <= spikeTime + postTriggerSamples; i++)
								{
									spikeCutout.Data.Add(currDataArray[i]);
								}
							}
							else if (index < rawDataPackets.Count - 1)
							{
								int[] nextDataArray = rawDataPackets[index + 1].Data[hwid].Data;
								// Spilling into the next packet: with 1000 samples, spikeTime 990,
								// pre 10 and post 20, indices 980..999 come from this packet and
								// 0..10 from the next, giving 31 = 10 + 20 + 1 samples.
								if (spikeTime + postTriggerSamples - currDataArray.Length <= nextDataArray.Length - 1)
								{
									for (int i = spikeTime - preTriggerSamples; i < currDataArray.Length; i++)
									{
										spikeCutout.Data.Add(currDataArray[i]);
									}
									for (int i = 0; i <= spikeTime + postTriggerSamples - currDataArray.Length; i++)
									{
										spikeCutout.Data.Add(nextDataArray[i]);
									}
								}
							}
						}
						else if (index > 0)
						{
							int[] prevDataArray = rawDataPackets[index - 1].Data[hwid].Data;
							int[] currDataArray = rawDataPackets[index].Data[hwid].Data;
							if (spikeTime + postTriggerSamples <= currDataArray.Length - 1 &&
							    prevDataArray.Length + spikeTime - preTriggerSamples >= 0)
							{
								// Negative offsets are counted from the end of the previous
								// packet: spikeTime 3 with pre 10 takes its last 7 samples and
								// then indices 0..23 of the current packet.
								for (int i = spikeTime - preTriggerSamples; i <= -1; i++)
								{
									spikeCutout.Data.Add(prevDataArray[prevDataArray.Length + i]);
								}
								for (int i = 0; i <= spikeTime + postTriggerSamples; i++)
								{
									spikeCutout.Data.Add(currDataArray[i]);
								}
							}
							else if (index < rawDataPackets.Count - 1)
							{
								int[] nextDataArray = rawDataPackets[index + 1].Data[hwid].Data;
								if (prevDataArray.Length + spikeTime - preTriggerSamples >= 0 &&
								    spikeTime + postTriggerSamples - currDataArray.Length <= nextDataArray.Length - 1)
								{
									for (int i = spikeTime - preTriggerSamples; i <= -1; i++)
									{
										spikeCutout.Data.Add(prevDataArray[prevDataArray.Length + i]);
									}
									for (int i = 0; i <= currDataArray.Length - 1; i++)
									{
										spikeCutout.Data.Add(currDataArray[i]);
									}
									for (int i = 0; i <= spikeTime + postTriggerSamples - currDataArray.Length; i++)
									{
										spikeCutout.Data.Add(nextDataArray[i]);
									}
								}
							}
						}
						if (spikeCutout.Data.Count != 0)
						{
							spikeCutout.Timestamp = timeStamp;
							spikeCutouts[hwid].Add(spikeCutout);
						}

						// DeadTime is added in microseconds, so channels in this packet and later
						// packets cannot trigger again until that time has passed.
						detectionDataStore.nextDetectionTimeStamp[hwid] = timeStamp + currDetectorSetting.DeadTime;
					}

					// Kept so that FindSpikes can test a threshold crossing between the last
					// sample of this packet and the first sample of the next.
					detectionDataStore.lastMeasuredValue[hwid] = kvp.Value.Data[kvp.Value.Data.Length - 1];
				}
			}
		}

		/// <summary>
		/// Returns indices where the signal crosses a threshold between sample j-1 and sample j.
		/// After a hit, the loop skips deadTimeSamples and then steps once more, so a hit at 100
		/// with a dead time of 20 resumes by comparing samples 120 and 121.
		/// </summary>
		private List<int> FindSpikes(int[] dataBuffer,
		                             int risingThreshold, bool isRisingThreshold, int fallingThreshold, bool isFallingThreshold,
		                             int deadTimeSamples, int start, int? lastMeasuredVal)
		{
			List<int> spikeTimes = new List<int>();
			// A dead time of zero becomes one sample, so at least one index is skipped after each
			// hit.
			if (deadTimeSamples == 0)
			{
				deadTimeSamples = 1;
			}
			// Index 0 has no predecessor in this buffer, so it is tested against the previous
			// packet's last value instead. Without that value (no earlier packet), index 0 is
			// never reported.
			if (start == 0)
			{
				start = 1;
				if (lastMeasuredVal != null)
				{
					if (IsRisingFallingThreshold(isRisingThreshold, isFallingThreshold, (int)lastMeasuredVal, dataBuffer[0], risingThreshold, fallingThreshold))
					{
						spikeTimes.Add(0);
						start = deadTimeSamples;
					}
				}
			}
			for (int j = start; j < dataBuffer.Length; j++)
			{
				if (IsRisingFallingThreshold(isRisingThreshold, isFallingThreshold, dataBuffer[j - 1], dataBuffer[j], risingThreshold, fallingThreshold))
				{
					spikeTimes.Add(j);
					j = j + deadTimeSamples;
				}
			}
			return spikeTimes;
		}

		/// <summary>
		/// Slope mode: tests each index from start onward with IsSlopeSpikeDetected and uses the
		/// same dead-time skip as the threshold search.
		/// </summary>
		private List<int> FindSpikes(int index, int hwid, int minSlopeRaiseSamples, int maxSlopeRaiseSamples,
		                             int minAmplitude, int deadTimeSamples, int start)
		{
			List<int> spikeTimes = new List<int>();
			if (deadTimeSamples == 0)
			{
				deadTimeSamples = 1;
			}
			// In the first packet, indices below maxSlopeRaiseSamples would need samples from a
			// previous packet that does not exist, so the search begins at maxSlopeRaiseSamples.
			// In later packets the look-back reaches into rawDataPackets[index - 1].
			if (start == 0 && index == 0)
			{
				start = maxSlopeRaiseSamples;
			}
			for (int j = start; j < rawDataPackets[index].Data[hwid].Data.Length; j++)
			{
				if (IsSlopeSpikeDetected(index, hwid, j, minSlopeRaiseSamples, maxSlopeRaiseSamples, minAmplitude))
				{
					spikeTimes.Add(j);
					j = j + deadTimeSamples;
				}
			}
			return spikeTimes;
		}

		/// <summary>
		/// Reads two earlier samples: sampleBefore at pos - max and sampleAfter at pos - max + min,
		/// which are min samples apart. A spike needs a rise from sampleBefore to sampleAfter
		/// greater than minAmplitude, and the sample at pos must again be below sampleBefore +
		/// minAmplitude. With max 10 and min 2 at pos 50, this compares samples 40, 42 and 50.
		/// </summary>
		private bool IsSlopeSpikeDetected(int index, int hwid, int pos, int minSlopeRaiseSamples, int maxSlopeRaiseSamples,
		                                  int minAmplitude)
		{
			// A window with max no larger than min has no valid span, so no spike is reported.
			if (maxSlopeRaiseSamples <= minSlopeRaiseSamples)
			{
				return false;
			}

			int sampleBefore;
			// A negative offset wraps to the end of the previous packet, for example pos 3 with
			// max 10 reads index length - 7 there.
			if (pos - maxSlopeRaiseSamples < 0)
			{
				sampleBefore = rawDataPackets[index - 1].Data[hwid].Data[pos - maxSlopeRaiseSamples + rawDataPackets[index - 1].Data[hwid].Data.Length];
			}
			else
			{
				sampleBefore = rawDataPackets[index].Data[hwid].Data[pos - maxSlopeRaiseSamples];
			}

			int sampleAfter;
			if (pos - (maxSlopeRaiseSamples - minSlopeRaiseSamples) < 0)
			{
				sampleAfter = rawDataPackets[index - 1].Data[hwid].Data[pos - (maxSlopeRaiseSamples - minSlopeRaiseSamples) + rawDataPackets[index - 1].Data[hwid].Data.Length];
			}
			else
			{
				sampleAfter = rawDataPackets[index].Data[hwid].Data[pos - (maxSlopeRaiseSamples - minSlopeRaiseSamples)];
			}

			if (rawDataPackets[index].Data[hwid].Data[pos] < sampleBefore + minAmplitude)
			{
				if (sampleAfter - sampleBefore > minAmplitude)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Rising means an upward pass over the threshold: with threshold 100, the pair 100 then
		/// 101 counts, but 101 then 102 does not. Falling mirrors this downward; the rising
		/// direction is tested first.
		/// </summary>
		private bool IsRisingFallingThreshold(bool isRisingThreshold, bool isFallingThreshold,
		                                      int prevValue, int curValue, int risingThreshold, int fallingThreshold)
		{
			if (isRisingThreshold)
			{
				if (prevValue <= risingThreshold)
				{
					if (curValue > risingThreshold)
					{
						return true;
					}
				}
			}
			if (isFallingThreshold)
			{
				if (prevValue >= fallingThreshold)
				{
					if (curValue < fallingThreshold)
					{
						return true;
					}
				}
			}
			return false;
		}

		private int ConvertUvToAsu(double uV)
		{
			decimal conversionFactor = ((SampledDataStreamSettings)GetInPortStreamSettings()).PhysicalUnitInfoHandler.GetConversionFactor();
			// Rounds to the nearest raw unit: with a factor of 100000, a value of 5 gives 50.
			return (int)Math.Round(uV * 1000 * 1000 / (double)conversionFactor);
		}
		#endregion Spike detection


		#region Electrode array
		/// <summary>
		/// The layout shown is the one for arrayIndex, but on multi-array layouts the name suffix
		/// uses the view model's SelectedArray.
		/// </summary>
		protected void SetSelectedElectrodeArray(int arrayIndex)
		{
			StreamSettings streamSettings = GetInPortStreamSettings();
			string arrayAppendix;
			if (streamSettings.MeaLayout.GetNumberOfArrays() > 1)
			{
				arrayAppendix = streamSettings.MeaLayout.MeaName + " " +
				                streamSettings.MeaLayout.GetArrayNameFromArrayIndex(spikeDetectorViewModel.SelectedArray);
			}
			else
			{
				arrayAppendix = streamSettings.MeaLayout.MeaName;
			}

			UpdateDisplayLayoutTo(streamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(arrayIndex), arrayAppendix);
		}

		/// <summary>
		/// Tries to keep focus on the same grid slot: for each slot the old channel occupied, it
		/// returns the new layout's channel at that slot if there is one. Otherwise it ends with
		/// the first channel of the new layout. If the old channel occupied no slot, the loop never
		/// runs and null is returned.
		/// </summary>
		protected int? GetNewChannelForOldSlotOrValidChannel(WelraTra.Plots.Series.IChannelLayoutDescription oldLayout, int oldFocusedChannel, WelraTra.Plots.Series.IChannelLayoutDescription newLayout)
		{
			int? primaryFocused = null;
			List<Tuple<int, int>> foundSlots = oldLayout.GetSlotOfChannel(oldFocusedChannel);
			foreach (Tuple<int, int> slot in foundSlots)
			{
				if (slot != null)
				{
					primaryFocused = newLayout.GetChannelForSlot(slot.Item1, slot.Item2);
					if (primaryFocused.HasValue) { return primaryFocused; }
				}
				if (newLayout.Channels.Count > 0)
				{
					primaryFocused = newLayout.Channels[0];
				}
			}
			return primaryFocused;
		}
		#endregion

		/// <summary>
		/// Mirrors the incoming stream's channel map, layout and selected array onto both
		/// out-ports. Each port gets its own copy of the map, so changes on one port do not reach
		/// the other. Only the segment port receives the PhysicalUnitInfoHandler.
		/// </summary>
		protected void CopySettingsToOutPort(StreamSettingsChangedEventArgs args)
		{
			DataOutPort dataOutPortSegment = this.Ports.GetDataOutPort(EnStreamType.Segment);
			DataOutPort dataOutPortTimestamp = this.Ports.GetDataOutPort(EnStreamType.TimeStamp);
			if (args.StreamSettings.ChannelStateMap != null)
			{
				dataOutPortSegment.OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
				dataOutPortTimestamp.OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
			}
			else
			{
				dataOutPortSegment.OutPortStreamSettings.ChannelStateMap = null;
				dataOutPortTimestamp.OutPortStreamSettings.ChannelStateMap = null;
			}

			dataOutPortSegment.OutPortStreamSettings.MeaLayout = args.StreamSettings.MeaLayout;
			dataOutPortTimestamp.OutPortStreamSettings.MeaLayout = args.StreamSettings.MeaLayout;

			SampledDataStreamSettings outSettins = args.StreamSettings as SampledDataStreamSettings;
			((SampledDataStreamSettings)dataOutPortSegment.OutPortStreamSettings).PhysicalUnitInfoHandler = outSettins.PhysicalUnitInfoHandler;
			dataOutPortSegment.OutPortStreamSettings.SelectedArrayIndex = outSettins.SelectedArrayIndex;
			dataOutPortTimestamp.OutPortStreamSettings.SelectedArrayIndex = outSettins.SelectedArrayIndex;
		}


		/// <summary>
		/// Selecting a channel must happen in this order: change the in-port map, rebuild the
		/// out-port info entities and ID maps, copy the map to both out-ports, and only then send
		/// ChannelSelection events, so that receivers see the rebuilt settings.
		/// </summary>
		public void UpdateChannelSelected(int hwid, bool selected)
		{
			StreamSettings inPortSettings = GetInPortStreamSettings();

			inPortSettings.ChannelStateMap.ChannelIDs[hwid] =
				selected ? ChannelStateMap.EnChannelState.Selected : ChannelStateMap.EnChannelState.Unselected;

			MakeInfoFromChannelStateMap();

			DataOutPort dataOutPortSegment = this.Ports.GetDataOutPort(EnStreamType.Segment);
			DataOutPort dataOutPortTimestamp = this.Ports.GetDataOutPort(EnStreamType.TimeStamp);
			if (inPortSettings.ChannelStateMap == null)
			{
				dataOutPortSegment.OutPortStreamSettings.ChannelStateMap = null;
				dataOutPortTimestamp.OutPortStreamSettings.ChannelStateMap = null;
			}
			else
			{
				dataOutPortSegment.OutPortStreamSettings.ChannelStateMap = inPortSettings.ChannelStateMap.Copy();
				dataOutPortTimestamp.OutPortStreamSettings.ChannelStateMap = inPortSettings.ChannelStateMap.Copy();
			}

			DataOutPort outPort = this.Ports.GetDataOutPort(EnStreamType.Segment);
			StreamSettingsChangedEventArgs outPortArgs = new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.ChannelSelection);
			outPortArgs.SourcePort.SendEvtStreamSettingsChanged(outPortArgs);

			outPort = this.Ports.GetDataOutPort(EnStreamType.TimeStamp);
			outPortArgs = new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.ChannelSelection);
			outPortArgs.SourcePort.SendEvtStreamSettingsChanged(outPortArgs);
		}

		/// <summary>
		/// Uses the first in-port entry whose stream Guid matches the event's stream; if none
		/// matches, settings[0] throws. The info stream is copied, not shared.
		/// </summary>
		protected void SetInPortSampledStreamSettings(StreamSettingsChangedEventArgs args)
		{
			List<StreamSettings> settings = this.Ports.GetDataInPort(EnStreamType.Analog).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
			((SampledDataStreamSettings)settings[0]).PhysicalUnitInfoHandler = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
			settings[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
			settings[0].InfoStream = args.StreamSettings.InfoStream.Copy();
		}

		/// <summary>
		/// A null incoming map clears the in-port map. Otherwise a missing local map is first
		/// created as a copy, and the selection is then applied through GenerateMapWithSelection.
		/// The info entities are rebuilt in both cases.
		/// </summary>
		protected void SetInPortChannelStateMap(StreamSettingsChangedEventArgs args)
		{
			List<StreamSettings> settings = this.Ports.GetDataInPort(EnStreamType.Analog).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
			ChannelStateMap idleTest = args.StreamSettings.ChannelStateMap;
			if (idleTest == null)
			{
				settings[0].ChannelStateMap = null;
			}
			else
			{
				if (settings[0].ChannelStateMap == null)
				{
					settings[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
				}
				settings[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
			}
			MakeInfoFromChannelStateMap();
		}

		protected void SetInPortMeaLayout(StreamSettingsChangedEventArgs args)
		{
			List<StreamSettings> settings = this.Ports.GetDataInPort(EnStreamType.Analog).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
			settings[0].MeaLayout = args.StreamSettings.MeaLayout;
		}

		/// <summary>
		/// Rebuilds the out-port info streams from scratch: one timestamp entity and one segment
		/// entity per selected channel, numbered 0, 1, 2… in map order. Selected channels 12, 15
		/// and 21 get IDs 0, 1 and 2 in both streams. The two ID maps must already exist because
		/// they are only cleared here.
		/// </summary>
		protected void MakeInfoFromChannelStateMap()
		{
			if (GetInPortStreamSettings() != null)
			{
				SampledDataStreamSettings inPortSettings = GetInPortStreamSettings() as SampledDataStreamSettings;

				//Clear Out port infos
				((InfoStreamTimeStamp)this.spikeDetectorTimestampStreamSettings.InfoStream).Entities.Clear();
				((InfoStreamSegment)this.spikeDetectorSegmentStreamSettings.InfoStream).Entities.Clear();

				mapChannelIdToTimestampId.Clear();
				mapChannelIdToSegmentId.Clear();

				this.SetInfoStreamLabel(this.spikeDetectorTimestampStreamSettings);
				this.spikeDetectorTimestampStreamSettings.InfoStream.Stream = this.spikeDetectorTimestampStreamSettings.StreamID.Guid;
				this.spikeDetectorTimestampStreamSettings.InfoStream.SourceStream = inPortSettings.StreamID.Guid;
				this.spikeDetectorTimestampStreamSettings.InfoStream.StreamType = enStreamType.TimeStamp;
				((InfoStreamTimeStamp)this.spikeDetectorTimestampStreamSettings.InfoStream).DataSubType = enTimeStampSubType.Integer;

				this.SetInfoStreamLabel(this.spikeDetectorSegmentStreamSettings);
				this.spikeDetectorSegmentStreamSettings.InfoStream.Stream = this.spikeDetectorSegmentStreamSettings.StreamID.Guid;
				this.spikeDetectorSegmentStreamSettings.InfoStream.SourceStream = inPortSettings.StreamID.Guid;
				this.spikeDetectorSegmentStreamSettings.InfoStream.StreamType = enStreamType.Segment;
				((InfoStreamSegment)this.spikeDetectorSegmentStreamSettings.InfoStream).DataSubType = enSegmentSubType.Integer;

				// Progress is sent only when at least one channel is selected.
				if (inPortSettings.ChannelStateMap != null && inPortSettings.ChannelStateMap.GetNumberOfSelectedChannels() > 0)
				{
					this.spikeDetectorTimestampStreamSettings.DoesNotSendProgress = false;
					this.spikeDetectorSegmentStreamSettings.DoesNotSendProgress = false;
				}
				else
				{
					this.spikeDetectorTimestampStreamSettings.DoesNotSendProgress = true;
					this.spikeDetectorSegmentStreamSettings.DoesNotSendProgress = true;
				}

				if (inPortSettings.ChannelStateMap != null && inPortSettings.MeaLayout != null)
				{
					//Write data in Output Port
					int idCounter = 0;
					// Both loops walk the same map in the same order with counters reset to 0, so
					// a channel gets the same ID in the timestamp and segment streams.
					foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> currChannelIDs in inPortSettings.ChannelStateMap.ChannelIDs)
					{
						if (currChannelIDs.Value == ChannelStateMap.EnChannelState.Selected)
						{
							InfoChannel currInfoChannel = new InfoChannel();
							currInfoChannel.Copy(((InfoStreamAnalog)inPortSettings.InfoStream).Entities.GetItem(currChannelIDs.Key));

							InfoTimeStamp spikeInfoTimestamp = new InfoTimeStamp();
							spikeInfoTimestamp.ID = idCounter;
							spikeInfoTimestamp.SourceChannels[currChannelIDs.Key] = currInfoChannel;
							spikeInfoTimestamp.GroupID = currInfoChannel.GroupID;
							// Timestamps are labelled as seconds with exponent -6, that is
							// microseconds, matching the time values DetectSpikes produces.
							spikeInfoTimestamp.Unit = new Unit(enUnit.sec, -6);
							spikeInfoTimestamp.Label = currInfoChannel.Label;
							((InfoStreamTimeStamp)this.spikeDetectorTimestampStreamSettings.InfoStream).Entities.Add(spikeInfoTimestamp);
							mapChannelIdToTimestampId.Add(currChannelIDs.Key, idCounter);
							idCounter++;
						}
					}
					idCounter = 0;
					foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> currChannelIDsSpike in inPortSettings.ChannelStateMap.ChannelIDs)
					{
						if (currChannelIDsSpike.Value == ChannelStateMap.EnChannelState.Selected)
						{
							int arrayNr = inPortSettings.MeaLayout.GetArrayFromHardwareID(currChannelIDsSpike.Key);
							SpikeDetectorParameter currDetectorParameters = GetDetectorSettings(arrayNr);
							InfoChannel currInfoChannel = new InfoChannel();
							currInfoChannel.Copy(((InfoStreamAnalog)inPortSettings.InfoStream).Entities.GetItem(currChannelIDsSpike.Key));

							// The segment's pre- and post-intervals come from the detector
							// parameters of the channel's own array, so they can differ between
							// wells.
							InfoSegment spikeInfoSegment = new InfoSegment()
							{
								PostInterval = currDetectorParameters.PostTrigger,
								PreInterval = currDetectorParameters.PreTrigger
							};

							spikeInfoSegment.ID = idCounter;
							spikeInfoSegment.SegmentType = enSegmentType.Segment;
							spikeInfoSegment.GroupID = currInfoChannel.GroupID;
							spikeInfoSegment.SourceChannels[currChannelIDsSpike.Key] = currInfoChannel;
							spikeInfoSegment.Label = currInfoChannel.Label;
							((InfoStreamSegment)this.spikeDetectorSegmentStreamSettings.InfoStream).Entities.Add(spikeInfoSegment);
							mapChannelIdToSegmentId.Add(currChannelIDsSpike.Key, idCounter);
							idCounter++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Below 10000 Hz, trigger times are handled in whole units of 1000: each stored
		/// PostTrigger of zero is raised to 1000, and the view model shows the values divided by
		/// 1000 with step 1 and minimum 1. At 10000 Hz and above, steps and the post-trigger
		/// minimum are 0.1, and the stored values are left unchanged.
		/// </summary>
		protected void UpdateSettingsValuesForSampleRate(decimal sampleRate)
		{
			if (sampleRate < 10000)
			{
				foreach (SpikeDetectorParameter detectorParameter in this.SpikeDetectorSettings.DetectorSettings.Values)
				{
					detectorParameter.PreTrigger = detectorParameter.PreTrigger / 1000 * 1000;
					detectorParameter.PostTrigger = detectorParameter.PostTrigger / 1000 * 1000;
					if (detectorParameter.PostTrigger == 0)
					{
						detectorParameter.PostTrigger = 1000;
					}
				}

				this.spikeDetectorViewModel.PreTriggerIncrement = 1;
				this.spikeDetectorViewModel.PreTrigger = GetDetectorSettings(spikeDetectorViewModel.SelectedArray).PreTrigger / 1000;
				this.spikeDetectorViewModel.PostTriggerMinimum = 1;
				this.spikeDetectorViewModel.PostTrigger = GetDetectorSettings(spikeDetectorViewModel.SelectedArray).PostTrigger / 1000;
				this.spikeDetectorViewModel.PostTriggerIncrement = 1;
			}
			else
			{
				this.spikeDetectorViewModel.PreTriggerIncrement = (decimal)0.1;
				this.spikeDetectorViewModel.PostTriggerIncrement = (decimal)0.1;
				this.spikeDetectorViewModel.PostTriggerMinimum = (decimal)0.1;
			}
		}

		#region public methods
		/// <summary>
		/// After the label change, sends an ALL settings-changed event on each out-port that
		/// exists, so that downstream instruments pick up the new labels.
		/// </summary>
		protected override void HandleUserDefinedInstrumentNameChanged()
		{
			this.spikeDetectorViewModel.UserDefinedInstrumentName = this.UserDefinedInstrumentName;

			this.SetInfoStreamLabel(this.spikeDetectorTimestampStreamSettings);
			this.SetInfoStreamLabel(this.spikeDetectorSegmentStreamSettings);

			DataOutPort dataOutPortSegment = this.Ports.GetDataOutPort(EnStreamType.Segment);
			if (dataOutPortSegment != null)
			{
				StreamSettingsChangedEventArgs outPortArgs = new StreamSettingsChangedEventArgs(dataOutPortSegment.OutPortStreamSettings, dataOutPortSegment, EnStreamSettingsChangedAction.ALL);
				dataOutPortSegment.SendEvtStreamSettingsChanged(outPortArgs);
			}

			DataOutPort dataOutPortTimestamp = this.Ports.GetDataOutPort(EnStreamType.TimeStamp);
			if (dataOutPortTimestamp != null)
			{
				StreamSettingsChangedEventArgs outPortArgs = new StreamSettingsChangedEventArgs(dataOutPortTimestamp.OutPortStreamSettings, dataOutPortTimestamp, EnStreamSettingsChangedAction.ALL);
				dataOutPortTimestamp.SendEvtStreamSettingsChanged(outPortArgs);
			}
		}

		/// <summary>
		/// Sets the given thresholds on every selected channel of the selected array, overwriting
		/// any existing value. Whether each direction is enabled is read from the parameters of the
		/// channel's own array, while values are stored in or removed from the selected array's
		/// parameters.
		/// </summary>
		public void ApplyAbsoluteThreshold(decimal risingThresholdValue, decimal fallingThresholdValue)
		{
			StreamSettings streamSettings = GetInPortStreamSettings();
			if (streamSettings != null)
			{
				List<int> hwIDs =
					(from hwid
					 in streamSettings.MeaLayout.GetHardwareIDsForArray(spikeDetectorViewModel.SelectedArray)
					 where streamSettings.ChannelStateMap.ChannelIDs[hwid] == ChannelStateMap.EnChannelState.Selected
					 select hwid).ToList();

				SpikeDetectorParameter detectorSettings =
					GetDetectorSettings(spikeDetectorViewModel.SelectedArray);

				foreach (int hwid in hwIDs)
				{
					var currDetectorSettings = GetDetectorSettings(streamSettings.MeaLayout.GetArrayFromHardwareID(hwid));
					bool risingThreshold = currDetectorSettings.RisingThreshold;
					if (risingThreshold)
					{
						detectorSettings.RisingThresholdValue[hwid] = risingThresholdValue;
					}
					else
					{
						if (detectorSettings.RisingThresholdValue.ContainsKey(hwid))
						{
							detectorSettings.RisingThresholdValue.Remove(hwid);
						}
					}

					bool fallingThreshold = currDetectorSettings.FallingThreshold;
					if (fallingThreshold)
					{
						detectorSettings.FallingThresholdValue[hwid] = fallingThresholdValue;
					}
					else
					{
						if (detectorSettings.FallingThresholdValue.ContainsKey(hwid))
						{
							detectorSettings.FallingThresholdValue.Remove(hwid);
						}
					}
				}
				spikeDetectorViewModel.RefreshGui();
			}
		}

		/// <summary>
		/// Copies the selected array's parameters onto every entry in DetectorSettings, including
		/// the selected array's own entry.
		/// </summary>
		public void ApplySelectedSpikeDetectorToAllArrays()
		{
			foreach (KeyValuePair<string, SpikeDetectorParameter> arrayParameters in SpikeDetectorSettings.DetectorSettings)
			{
				arrayParameters.Value.SetAllParametersTo(GetDetectorSettings(spikeDetectorViewModel.SelectedArray));
			}
		}
		#endregion
	}
}
