using System;

namespace Branelor.DataStream
{
    /// <summary>
    /// Base class of the sampled (analog) entity descriptions: channels and frames.
    /// Describes sampling, AD conversion and the filters applied to the samples.
    /// </summary>
    public abstract class InfoBaseAnalog : InfoBase
    {
        #region Members

        /// <summary>
        /// Backing field, so that RawDataBytes is always recomputed whenever RawDataType is set.
        /// </summary>
        private enRawDataType rawDataType;

        #endregion

        #region Properties

        /// <summary>
        /// Time between two samples. Unit: µs
        /// </summary>
        public long Tick { get; set; }

        /// <summary>
        /// Unit of the converted samples. Ex. -6 and V.
        /// </summary>
        public Unit Unit { get; set; }

        /// <summary>
        /// Data type of the raw samples, sets RawDataBytes.
        /// </summary>
        public enRawDataType RawDataType { get { return rawDataType; } set { rawDataType = value; RawDataBytes = GetTypeSize(rawDataType); } }

        /// <summary>
        /// Size of one raw sample in bytes.
        /// </summary>
        public int RawDataBytes { get; private set; }

        /// <summary>
        /// Raw value of the AD converter for 0 (in the unit).
        /// </summary>
        public int ADZero { get; set; }

        /// <summary>
        /// Resolution of the AD converter in bits.
        /// </summary>
        public int ADCBits { get; set; }

        public string HighPassFilterType { get; set; }
        public int HighPassFilterOrder { get; set; }

        /// <summary>
        /// Cut off frequency of the high pass filter. Unit: Hz
        /// </summary>
        public decimal HighPassFilterCutOffFrequency { get; set; }

        public string LowPassFilterType { get; set; }
        public int LowPassFilterOrder { get; set; }

        /// <summary>
        /// Cut off frequency of the low pass filter. Unit: Hz
        /// </summary>
        public decimal LowPassFilterCutOffFrequency { get; set; }

        #endregion

        #region Constructors

        public InfoBaseAnalog() : base()
        {
            // Tick starts at -1. A sample rate of 1000000 / Tick Hz only follows once a positive
            // Tick is set: Tick 50 µs gives 20000 Hz.
            Tick = -1;
            Unit = new Unit();
            // Setting this through the property also sets RawDataBytes to 0.
            RawDataType = enRawDataType.Undefined;
            ADZero = 0;
            ADCBits = 0;
            HighPassFilterType = "";
            HighPassFilterOrder = 0;
            HighPassFilterCutOffFrequency = 0;
            LowPassFilterType = "";
            LowPassFilterOrder = 0;
            LowPassFilterCutOffFrequency = 0;
        }

        #endregion

        #region Methods

        public override void Copy(InfoBase info)
        {
            // An info that is not an InfoBaseAnalog throws an InvalidCastException. Unit is copied
            // into a new object, so the two entities do not share it. RawDataType goes through its
            // property, so RawDataBytes is recomputed.
            InfoBaseAnalog data = (InfoBaseAnalog)info;
            base.Copy(data);
            Tick = data.Tick;
            Unit = new Unit(data.Unit);
            RawDataType = data.RawDataType;
            ADZero = data.ADZero;
            ADCBits = data.ADCBits;
            HighPassFilterType = data.HighPassFilterType;
            HighPassFilterOrder = data.HighPassFilterOrder;
            HighPassFilterCutOffFrequency = data.HighPassFilterCutOffFrequency;
            LowPassFilterType = data.LowPassFilterType;
            LowPassFilterOrder = data.LowPassFilterOrder;
            LowPassFilterCutOffFrequency = data.LowPassFilterCutOffFrequency;
        }

        #endregion
    }
}
