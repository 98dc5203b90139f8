/*
 * Holds flags and figures for one recording file: which kinds of data it contains, channel counts
 * and sample rates for electrode, analog and digital signals, start and stop times, and source
 * strings. Each Has or Get method returns its matching property, so setting the property is the
 * only way to change what the method reports.
 */
using System;

namespace Branelor.DataInterface
{
    public class LorrevexFileInfo
    {
		public bool IsTriggeredFile { get; set; }

		public bool ElectrodeRawData { get; set; }
		public bool HasElectrodeRawData()
		{
			return ElectrodeRawData;
		}

		public bool AnalogRawData { get; set; }
		public bool HasAnalogRawData()
		{
			return AnalogRawData;
		}

		public bool DigitalRawData { get; set; }
		public bool HasDigitalRawData()
		{
			return DigitalRawData;
		}

		public bool QualityData { get; set; }
		public bool HasQualityData()
		{
			return QualityData;
		}

		public bool TbsiQualityData { get; set; }
		public bool HasTbsiQualityData()
		{
			return TbsiQualityData;
		}

		public bool SpikeCutoutData { get; set; }

		public bool HasSpikeCutoutData()
		{
			return SpikeCutoutData;
		}

		public string SpikeCutoutToolTip { get; set; }

		/// <summary>
		/// Has no storage of its own and reads SpikeCutoutToolTip, so both tool tips always show
		/// the same text.
		/// </summary>
		public string SpikeTimestampToolTip
		{
			get
			{
				return SpikeCutoutToolTip;
			}
		}

		public bool HasTriggerEvents { get; set; }

		public bool FilterData { get; set; }
		public bool HasFilterData()
		{
			return FilterData;
		}

		/// <summary>
		/// Returns false whatever the other properties hold, because no property backs it.
		/// </summary>
		public bool HasCrossChannelData()
		{
			// per default we don't have cross channel data
			return false;
		}

		public int TotalElectrodeChannels { get; set; }
		public int SelectedElectrodeChannels { get; set; }
		public decimal ElectrodeSampleRate { get; set; }
		public int TotalAnalogChannels { get; set; }
		public int SelectedAnalogChannels { get; set; }
		public decimal AnalogSampleRate { get; set; }
		public int TotalDigitalChannels { get; set; }
		public int SelectedDigitalChannels { get; set; }
		public decimal DigitalSampleRate { get; set; }

		public DateTime StartTime { get; set; }
		public DateTime GetStartTime()
		{
			return StartTime;
		}


		public DateTime StopTime { get; set; }
		public DateTime GetStopTime()
		{
			return StopTime;
		}

		public string SwVersion { get; set; }

		public string DataSource { get; set; }

		public string MeaName { get; set; }
	}
}
