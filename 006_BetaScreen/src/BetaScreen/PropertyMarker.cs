/*
 * A marker within an experiment, with an index, experiment ID, two timestamps and editable title
 * and note, that reports confirmation or cancellation to subscribers through events. Only index,
 * title and note go to and from the Marker XML element; ExperimentID and both timestamps come from
 * the constructor or SetExplorerTimeStamp.
 */
using System;
using System.Xml;

namespace BetaScreen
{
	public class PropertyMarker
	{
		#region Events

		/// <summary>
		/// Both events pass the marker itself, so one handler can serve many markers; with no
		/// subscribers Confirm and Cancel do nothing.
		/// </summary>
		public event Action<PropertyMarker> EvtCancelled;
		public event Action<PropertyMarker> EvtConfirmed;

		#endregion Events


		private const string XmlTag = "Marker";

		private const int ActionableVersion = 1;

		private int index;
		/// <summary>
		/// Readonly and set only by the constructor; it is neither written to nor read from XML.
		/// </summary>
		private readonly int experimentID;
		private long timeStampDacq;
		private long timeStampExperiment;
		private string title;
		private string note;


		public int Index
		{
			get { return index; }
			private set { index = value; }
		}

		public int ExperimentID
		{
			get { return experimentID; }
		}

		public long TimeStampDacq
		{
			get { return timeStampDacq; }
			private set { timeStampDacq = value; }
		}

		public long TimeStampExperiment
		{
			get { return timeStampExperiment; }
			private set { timeStampExperiment = value; }
		}

		public string Title
		{
			get { return title; }
			set { title = value; }
		}

		public string Note
		{
			get { return note; }
			set { note = value; }
		}


		public PropertyMarker(int index, int experimentID, long timeStampDacq, long timeStampExperiment)
		{
			Index = index;
			this.experimentID = experimentID;
			TimeStampDacq = timeStampDacq;
			TimeStampExperiment = timeStampExperiment;

			Title = string.Empty;
			Note = string.Empty;
		}

		public void Confirm()
		{
			EvtConfirmed?.Invoke(this);
		}

		public void Cancel()
		{
			EvtCancelled?.Invoke(this);
		}

		/// <summary>
		/// Afterwards TimeStampDacq and TimeStampExperiment hold the same value.
		/// </summary>
		public void SetExplorerTimeStamp(long timeStamp)
		{
			TimeStampDacq = timeStamp;
			TimeStampExperiment = timeStamp;
		}


		#region XML

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(XmlTag);
			writer.WriteAttributeString(WellKnown.Xml.A_VER, ActionableVersion.ToString());
				writer.WriteElementString(WellKnown.Xml.E_INDEX, Index.ToString());
				writer.WriteElementString(WellKnown.Xml.E_MARKER_TITLE, Title);
				writer.WriteElementString(WellKnown.Xml.E_MARKER_NOTE, Note);
			writer.WriteEndElement();
		}

		/// <summary>
		/// The reader must sit just before a Marker element; any other element name throws
		/// FieldAccessException, and a non-integer index makes ReadElementContentAsInt throw.
		/// </summary>
		public void Read(XmlReader reader)
		{
			reader.Read();
			reader.IsStartElement();
			if (XmlTag == reader.Name)
			{
				int.Parse(reader.GetAttribute(WellKnown.Xml.A_VER));

				while (reader.Read())
				{
					if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == XmlTag))
					{
						break;
					}
					if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
					{
						if (WellKnown.Xml.E_INDEX == reader.Name)				{ Index = reader.ReadElementContentAsInt(); }
						else if (WellKnown.Xml.E_MARKER_TITLE == reader.Name)	{ Title = reader.ReadElementContentAsString(); }
						else if (WellKnown.Xml.E_MARKER_NOTE == reader.Name)	{ Note = reader.ReadElementContentAsString(); }
					}
				}
			}
			else
			{
				throw new FieldAccessException(WellKnown.Exceptions.EX_BAD_IMPLEMENTATION);
			}
		}

		#endregion XML
	}
}
