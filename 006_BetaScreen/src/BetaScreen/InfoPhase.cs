/*
 * Describes one phase of an experiment cycle (cycle index, phase type and a from/to timestamp
 * pair) and writes or reads it as an InfoPhase XML element. Index and type are fixed by the
 * constructor and change only through DeepCopy or Read; the timestamps are set from outside.
 */
using System.Xml;

namespace BetaScreen
{
	public class InfoPhase
	{
		private const string XmlTag = "InfoPhase";
		private const int ActionableVersion = 2;

		public enum enPhase
		{
			Undefined		= 0,
			Idle			= 1,
			ApplyCompound	= 2,
			WashIn			= 3,
			Measurement		= 4,
			/// <summary>
			/// Alias with the same value 2, so Enum.Parse accepts either name and both give the
			/// same value as ApplyCompound.
			/// </summary>
			Treatment		= ApplyCompound, // older name of the compound application phase
		}

		private int cycleIndex;
		private enPhase type;
		private long timestampFrom;
		private long timestampTo;


		#region Properties

		public int CycleIndex
		{
			get { return cycleIndex; }
			private set { cycleIndex = value; }
		}

		public enPhase Type
		{
			get { return type; }
			private set { type = value; }
		}

		public long TimestampFrom
		{
			get { return timestampFrom; }
			set { timestampFrom = value; }
		}

		public long TimestampTo
		{
			get { return timestampTo; }
			set { timestampTo = value; }
		}

		#endregion Properties


		public InfoPhase(int cycleIndex, enPhase type)
		{
			CycleIndex		= cycleIndex;
			Type			= type;
			// Both timestamps hold -1 until something assigns them.
			TimestampFrom	= -1;
			TimestampTo		= -1;
		}

		public void DeepCopy(InfoPhase other)
		{
			CycleIndex		= other.CycleIndex;
			Type			= other.Type;
			TimestampFrom	= other.TimestampFrom;
			TimestampTo		= other.TimestampTo;
		}

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(XmlTag);
			writer.WriteAttributeString(WellKnown.Xml.A_VER, ActionableVersion.ToString());
				writer.WriteElementString(WellKnown.Xml.E_PHASE_CYCLE_INDEX, CycleIndex.ToString());
				writer.WriteElementString(WellKnown.Xml.E_PHASE_TYPE, Type.ToString());
				writer.WriteElementString(WellKnown.Xml.E_PHASE_TIMESTAMP_FROM, TimestampFrom.ToString());
				writer.WriteElementString(WellKnown.Xml.E_PHASE_TIMESTAMP_TO, TimestampTo.ToString());
			writer.WriteEndElement();
		}

		public void Read(XmlReader reader)
		{
			reader.Read();
			reader.IsStartElement();
			// Default that stands only until the version attribute is parsed; a missing or
			// non-numeric attribute makes int.Parse throw.
			int verInput = 1;
			if (XmlTag == reader.Name)
			{
				verInput = int.Parse(reader.GetAttribute(WellKnown.Xml.A_VER));

				while (reader.Read())
				{
					if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == XmlTag))
					{
						break;
					}
					if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
					{
						// Version 1 stored the cycle index under the generic index element, later
						// versions under the dedicated one; e.g. ver="1" with an index element of
						// 3 gives CycleIndex 3, while the same element in a ver="2" file is
						// ignored.
						if (WellKnown.Xml.E_INDEX == reader.Name && 1 == verInput
							|| WellKnown.Xml.E_PHASE_CYCLE_INDEX == reader.Name && verInput > 1)
						{
							CycleIndex = XmlConvert.ToInt32(reader.ReadString());
						}
						else if (WellKnown.Xml.E_PHASE_TYPE == reader.Name)					{ Type = (enPhase)System.Enum.Parse(typeof(enPhase), reader.ReadString()); }
						else if (WellKnown.Xml.E_PHASE_TIMESTAMP_FROM == reader.Name)		{ TimestampFrom = XmlConvert.ToInt64(reader.ReadString()); }
						else if (WellKnown.Xml.E_PHASE_TIMESTAMP_TO == reader.Name)		{ TimestampTo = XmlConvert.ToInt64(reader.ReadString()); }
					}
				}
			}
			else
			{
				throw new System.FieldAccessException(WellKnown.Exceptions.EX_CRITICAL_IMPLEMENTATION);
			}
		}
	}
}
