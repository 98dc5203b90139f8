/*
 * Abstract base for spike analyzer instruments. It registers one input port for spike timestamps
 * carried as digital event data, creates the shared Analyzer and exposes the instrument's generic
 * Settings typed as SpikeAnalyzerSettings.
 */
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;

namespace CommonInstruments.CommonSpikeAnalyzer
{
    public abstract class SpikeAnalyzerBase : DataProcessingInstrument
    {
        protected Analyzer analyzer;

        protected SpikeAnalyzerBase()
        {
            SampledDataStreamSettings spikeTimestampsStreamSetting = new SampledDataStreamSettings(
                EnStreamType.Timestamps, EnStreamSpecificType.DigitalEventData, "Spike Timestamps", true);

            this.AddDataInPort(spikeTimestampsStreamSetting);
            this.analyzer = new Analyzer();

        }

        public SpikeAnalyzerSettings SpikeAnalyzerSettings
        {
            get
            {
                // The cast throws InvalidCastException if Settings holds another settings type.
                return (SpikeAnalyzerSettings)this.Settings;
            }
            set
            {
                this.Settings = value;
            }
        }
    }
}
