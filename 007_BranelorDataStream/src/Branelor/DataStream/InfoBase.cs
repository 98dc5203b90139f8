using System;
using System.Xml;

namespace Branelor.DataStream
{
    /// <summary>
    /// Base class of all stream entity descriptions (channel, frame, event, segment, time stamp, spike).
    /// An entity is identified by its ID inside the stream and belongs to a group (e.g. the electrode array).
    /// </summary>
    public abstract class InfoBase
    {
        #region Members

        /// <summary>
        /// XML element name of the entity, set by the derived class.
        /// </summary>
        protected string name = "";

        /// <summary>
        /// Version written as XML attribute, set by the derived class.
        /// </summary>
        protected int writeVersion = 1;

        #endregion

        #region Properties

        /// <summary>
        /// ID of the entity inside its stream.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// ID of the group the entity belongs to.
        /// </summary>
        public int GroupID { get; set; }

        /// <summary>
        /// Label of the entity.
        /// </summary>
        public string Label { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// name and writeVersion are left for the derived class to set.
        /// </summary>
        public InfoBase()
        {
            ID = 0;
            GroupID = 0;
            Label = "";
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the entity information of info into this entity.
        /// </summary>
        /// <param name="info">Source entity</param>
        public virtual void Copy(InfoBase info)
        {
            // Only ID, GroupID and Label are copied, so each derived type keeps its own XML name
            // and write version. A null info throws a NullReferenceException.
            ID = info.ID;
            GroupID = info.GroupID;
            Label = info.Label;
        }

        /// <summary>
        /// Write information by the XmlWriter class.
        /// </summary>
        /// <param name="writer">XmlWriter interface data reference.</param>
        public abstract void Write(XmlWriter writer);

        /// <summary>
        /// Read information by the XmlReader class.
        /// </summary>
        /// <param name="reader">XmlReader interface data reference.</param>
        public abstract void Read(XmlReader reader);

        /// <summary>
        /// Returns the size of one sample of the raw data type in bytes.
        /// </summary>
        /// <param name="type">Raw data type</param>
        /// <returns>Size in bytes, 0 if the type is undefined, 1 for strings (bytes of text).</returns>
        protected static int GetTypeSize(enRawDataType type)
        {
            // The aliases RAW_INT16, RAW_INT32, RAW_UINT16 and Int32 share values with listed
            // members, so they are covered too. Undefined and any other value give 0. For example,
            // 1000 Short samples take 2000 bytes.
            switch (type)
            {
                case enRawDataType.SByte:
                case enRawDataType.Byte:
                case enRawDataType.String:
                    return 1;
                case enRawDataType.Short:
                case enRawDataType.UShort:
                    return 2;
                case enRawDataType.Int:
                case enRawDataType.UInt:
                case enRawDataType.Single:
                    return 4;
                case enRawDataType.Long:
                case enRawDataType.ULong:
                case enRawDataType.Double:
                    return 8;
                default:
                    return 0;
            }
        }

        #endregion
    }
}
