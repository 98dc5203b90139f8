namespace Branelor.DeviceTools
{
    /// <summary>
    /// Container for multiple ADC channel groups
    /// </summary>
    public class AdcChannelGroups
    {
        /// <summary>
        /// The total number of ADC channels in all channel groups
        /// </summary>
        public int TotalNumberOfChannels
        {
            // Equals the hardware ID one past the last channel that SetHwChannelIDs assigns, when
            // no count is negative.
            get
            {
                return ElectrodeChannelGroup.NumberOfChannels
                     + AnalogChannelGroup.NumberOfChannels
                     + DigitalChannelGroup.NumberOfChannels
                     + FeedbackChannelGroup.NumberOfChannels
                     + StgChannelGroup.NumberOfChannels
                     + ScuStgChannelGroup.NumberOfChannels
                     + QualityChannelGroup.NumberOfChannels
                     + GyroChannelGroup.NumberOfChannels
                     + AccChannelGroup.NumberOfChannels
                     + OptoStimChannelGroup.NumberOfChannels
                     + TbsiQualityChannelGroup.NumberOfChannels;
            }
        }

        /// <summary>
        /// ADC channel group for electrode data channels
        /// </summary>
        public AdcChannelGroup ElectrodeChannelGroup { get; private set; }

        /// <summary>
        /// ADC channel group for analog data channels
        /// </summary>
        public AdcChannelGroup AnalogChannelGroup { get; private set; }

        /// <summary>
        /// ADC channel group for digital (bit) data channels
        /// </summary>
        public AdcChannelGroup DigitalChannelGroup { get; private set; }

        /// <summary>
        /// ADC channel group for electrode feedback data channels
        /// </summary>
        public AdcChannelGroup FeedbackChannelGroup { get; private set; }

        /// <summary>
        /// ADC channel group for electrode stg sideband channels
        /// </summary>
        public AdcChannelGroup StgChannelGroup { get; private set; }

        /// <summary>
        /// ADC channel group for me2100 scu stg sideband channels
        /// </summary>
        public AdcChannelGroup ScuStgChannelGroup { get; private set; }

        /// <summary>
        /// ADC channel group for signal quality channels
        /// </summary>
        public AdcChannelGroup QualityChannelGroup { get; private set; }

        /// <summary>
        /// ADC channel group for gyroscope data
        /// </summary>
        public AdcChannelGroup GyroChannelGroup { get; private set; }

        /// <summary>
        /// ADC channel group for acceleration data
        /// </summary>
        public AdcChannelGroup AccChannelGroup { get; private set; }

        /// <summary>
        /// ADC channel group for opto stimulation output data
        /// </summary>
        public AdcChannelGroup OptoStimChannelGroup { get; private set; }

        /// <summary>
        /// ADC channel group for TBSI signal quality data
        /// </summary>
        public AdcChannelGroup TbsiQualityChannelGroup { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public AdcChannelGroups()
        {
            // Every group starts with zero channels and an empty map, so none of these properties
            // is ever null and the total starts at 0.
            ElectrodeChannelGroup = new AdcChannelGroup();
            AnalogChannelGroup = new AdcChannelGroup();
            DigitalChannelGroup = new AdcChannelGroup();
            FeedbackChannelGroup = new AdcChannelGroup();
            StgChannelGroup = new AdcChannelGroup();
            ScuStgChannelGroup = new AdcChannelGroup();
            QualityChannelGroup = new AdcChannelGroup();
            GyroChannelGroup = new AdcChannelGroup();
            AccChannelGroup = new AdcChannelGroup();
            OptoStimChannelGroup = new AdcChannelGroup();
            TbsiQualityChannelGroup = new AdcChannelGroup();
        }

        /// <summary>
        /// Set hardware IDs to all channels.
        /// Note, it is assumed that the ADC channels are ordered in the following way:
        ///   - Electrode data channels
        ///   - Analog data channels
        ///   - Digital data channels
        ///   - Electrode feedback channels
        ///   - STG sideband channels
        ///   - ME2100 SCU2STG sideband channels
        ///   - Signal quality channels
        //    - Gyroscope channels
        //    - Acceleration channels
        //    - Opto stimulation channels
        //    - TbsiQualityChannels
        /// </summary>
        /// <param name="analogChannels">number of analog data channels across all headstages</param>
        /// <param name="channelCountIf">in case of BiocamMEA200, total number of hardwired channels</param>
        /// <param name="digitalChannels">number of digital channels across all headstages</param>
        /// <param name="feedbackChannels">number of electrode feedback data channels across all headstages</param>
        /// <param name="stgSidebandChannels">number of STG sideband channels across all headstages</param>
        /// <param name="me2100ScuStgSideBandChannels">number of SCU to STG sideband channels across all headstages (ME2100 only)</param>
        /// <param name="w2100QualityChannels">number of W2100 signal quality channels across all headstages</param>
        /// <param name="w2100GyroChannels">number of W2100 gyroscope data channels across all headstages</param>
        /// <param name="w2100AccChannels">number of W2100 acceleration data channels across all headstages</param>
        /// <param name="w2100OptoStimChannels">number of W2100 opto stimulation output data channels across all headstages</param>
        /// <param name="tbsiChannels">number of W2100 TBSI signal quality data channels across all headstages</param>
        public void SetHwChannelIDs(int analogChannels, 
                                    int channelCountIf, 
                                    int digitalChannels, 
                                    int feedbackChannels, 
                                    int stgSidebandChannels, 
                                    int me2100ScuStgSideBandChannels,
                                    int w2100QualityChannels, 
                                    int w2100GyroChannels,
                                    int w2100AccChannels,
                                    int w2100OptoStimChannels,
                                    int tbsiChannels = 0)
        {
            // Electrodes take the part of analogChannels that is not hardwired. For example, 64
            // and 4 give electrode IDs 0..59 and analog IDs 60..63. If channelCountIf is larger
            // than analogChannels, the count is negative: the group stays empty, but later offsets
            // still shrink.
            ElectrodeChannelGroup.NumberOfChannels = analogChannels - channelCountIf;
            // Calling this again re-enables every channel in every group and drops any flags set
            // through EnableChannel.
            ElectrodeChannelGroup.UpdateHardwareChannelStates(0);

            AnalogChannelGroup.NumberOfChannels = channelCountIf;
            // Each group starts right after the groups before it, so the calls must run in this
            // order. Each offset reads counts that have already been set above.
            AnalogChannelGroup.UpdateHardwareChannelStates(ElectrodeChannelGroup.NumberOfChannels);

            DigitalChannelGroup.NumberOfChannels = digitalChannels;
            // For example, with 60 electrode, 4 analog and 1 digital channel, the digital channel
            // gets ID 64.
            DigitalChannelGroup.UpdateHardwareChannelStates(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels);

            // Note: this channel group contains electrode feedback channels and if
            // a headstage provides this data, the channels are available all the time
            FeedbackChannelGroup.NumberOfChannels = feedbackChannels;
            // Offset is the number of electrode, analog and digital channels.
            FeedbackChannelGroup.UpdateHardwareChannelStates(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels);

            StgChannelGroup.NumberOfChannels = stgSidebandChannels;
            // Offset is the number of all four groups before it.
            StgChannelGroup.UpdateHardwareChannelStates(
                ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels);

            // ME2100 specific, add number of STG sideband channels related to SCU2STG
            ScuStgChannelGroup.NumberOfChannels = me2100ScuStgSideBandChannels;
            // A zero count leaves this group empty and does not move later offsets.
            ScuStgChannelGroup.UpdateHardwareChannelStates(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels);

            QualityChannelGroup.NumberOfChannels = w2100QualityChannels;
            // Quality IDs start after every sideband channel.
            QualityChannelGroup.UpdateHardwareChannelStates(
                ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels + ScuStgChannelGroup.NumberOfChannels);

            GyroChannelGroup.NumberOfChannels = w2100GyroChannels;
            // Gyro IDs follow the quality channels directly.
            GyroChannelGroup.UpdateHardwareChannelStates(
                ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels + ScuStgChannelGroup.NumberOfChannels + QualityChannelGroup.NumberOfChannels);

            AccChannelGroup.NumberOfChannels = w2100AccChannels;
            // Acceleration IDs follow the gyro channels.
            AccChannelGroup.UpdateHardwareChannelStates(
                ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels + ScuStgChannelGroup.NumberOfChannels + QualityChannelGroup.NumberOfChannels + GyroChannelGroup.NumberOfChannels);

            OptoStimChannelGroup.NumberOfChannels = w2100OptoStimChannels;
            // Opto stimulation IDs follow the acceleration channels.
            OptoStimChannelGroup.UpdateHardwareChannelStates(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels + ScuStgChannelGroup.NumberOfChannels + QualityChannelGroup.NumberOfChannels + GyroChannelGroup.NumberOfChannels + AccChannelGroup.NumberOfChannels);

            TbsiQualityChannelGroup.NumberOfChannels = tbsiChannels;
            // tbsiChannels defaults to 0, so callers that leave it out get an empty last group.
            TbsiQualityChannelGroup.UpdateHardwareChannelStates(ElectrodeChannelGroup.NumberOfChannels + AnalogChannelGroup.NumberOfChannels + DigitalChannelGroup.NumberOfChannels + FeedbackChannelGroup.NumberOfChannels + StgChannelGroup.NumberOfChannels + ScuStgChannelGroup.NumberOfChannels + QualityChannelGroup.NumberOfChannels + GyroChannelGroup.NumberOfChannels + AccChannelGroup.NumberOfChannels + OptoStimChannelGroup.NumberOfChannels);
        }
    }
}
