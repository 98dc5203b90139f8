/*
 * Describes a rectangular sensor frame for analog data: the active Frame, a ReferenceFrame, a
 * selection spacing and one conversion factor per sensor cell. The Frame setter reallocates the
 * factor grid to the frame's size and fills it with 1. Any factors therefore have to be set after
 * the frame is assigned, and Read follows that order. Sensors are addressed by absolute column and
 * row, which the get/set helpers translate to grid indices relative to Frame.Left and Frame.Top.
 * Write stores the analog settings, both frames and all factors as one space-separated list. Read
 * parses them back in the same column-then-row order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;

namespace Branelor.DataStream
{
    public class InfoFrame : InfoBaseAnalog
    {
        #region Members
        
        /// <summary>
        /// Backing field for Frame. The constructor assigns Frame through the property, so the
        /// factor grid is built from a frame of the same initial bounds.
        /// </summary>
        private Frame frame = new Frame(1, 1, 1, 1);
        
        private int sensorSpacing = 1;
        
        #endregion

        #region Properties
        
        public Frame ReferenceFrame { get; set; }
        
        /// <summary>
        /// Step used when picking selected sensors; it must be at least 1 for the selection loops
        /// to advance.
        /// </summary>
        public int SensorSpacing { get { return sensorSpacing; } set { sensorSpacing = value; } }
        
        public Frame Frame
        {
            get { return frame; }
            
            set
            {
                this.frame = value;
                
                // Reassigning the frame discards all existing factors: the grid is rebuilt as
                // Width by Height and every cell is reset to 1.
                this.SensorConversionFactors = new long[frame.Width, frame.Height];
                
                for (int column = 0; column < frame.Width; column++)
                {
                    for (int row = 0; row < frame.Height; row++)
                    {
                        SensorConversionFactors[column, row] = 1;
                    }
                }
            }
        }
        
        /// <summary>
        /// Indexed [column offset, row offset] from the frame's Left and Top, not by absolute
        /// sensor coordinates.
        /// </summary>
        public long[,] SensorConversionFactors { get; private set; }

        #endregion

        #region Constructors
        
        public InfoFrame() : base()
        {
            writeVersion = 1;
            name = "InfoFrame";
            ReferenceFrame = new Frame(1, 1, 1, 1);
            SensorSpacing = 1;
            Frame = new Frame(1, 1, 1, 1);
            // Default unit is volts with exponent -9; Read later edits this object's Exponent and
            // Type in place.
            Unit = new Unit(enUnit.V, -9);
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Builds the full selection list on every call and tests it with List.Contains, so the
        /// result depends on how Location compares for equality.
        /// </summary>
        public bool IsSelected(int column, int row)
        {
            return GetSelectedSensors().Contains(new Location(column, row));
        }

        public List<Location> GetSelectedSensors()
        {
            List<Location> selectedSensors = new List<Location>();

            // Both bounds are inclusive and stepping starts at Left and Top. For example, Left 0,
            // Right 4 and spacing 2 pick columns 0, 2 and 4; a Right of 5 would still stop at 4.
            for (int column = Frame.Left; column <= Frame.Right; column += SensorSpacing)
            {
                for (int row = Frame.Top; row <= Frame.Bottom; row += SensorSpacing)
                {
                    selectedSensors.Add(new Location(column, row));
                }
            }
            return selectedSensors;
        }

        public void SetSensorConversionFactor(int column, int row, long conversionFactor)
        {
            // Coordinates outside the frame are ignored silently, with no exception.
            if (Frame.Containes(column, row))
            {
                // Converts absolute coordinates to grid indices; with Left 10 and Top 5, sensor
                // (12, 7) maps to cell [2, 2].
                int columnIndex = column - Frame.Left;
                int rowIndex = row - Frame.Top;
                SensorConversionFactors[columnIndex, rowIndex] = conversionFactor;
            }
        }

        public long GetSensorConversionFactor(int column, int row)
        {
            if (Frame.Containes(column, row))
            {
                int columnIndex = column - Frame.Left;
                int rowIndex = row - Frame.Top;
                return SensorConversionFactors[columnIndex, rowIndex];
            }

            // Returns 0 for coordinates outside the frame, which is distinct from the default
            // factor of 1 inside it.
            return 0;
        }

        public override void Copy(InfoBase info)
        {
            // The cast throws InvalidCastException for a non-InfoFrame argument.
            InfoFrame data = (InfoFrame)info;
            base.Copy(data);
            // Bounds are copied into this instance's existing frame objects rather than sharing
            // the source's. Because the Frame setter is not used, the grid is replaced explicitly
            // below.
            ReferenceFrame.Top = data.ReferenceFrame.Top;
            ReferenceFrame.Left = data.ReferenceFrame.Left;
            ReferenceFrame.Bottom = data.ReferenceFrame.Bottom;
            ReferenceFrame.Right = data.ReferenceFrame.Right;
            this.Frame.Top = data.Frame.Top;
            this.Frame.Left = data.Frame.Left;
            this.Frame.Bottom = data.Frame.Bottom;
            this.Frame.Right = data.Frame.Right;
            SensorSpacing = data.SensorSpacing;

            // The new grid takes the source grid's dimensions, so the factors carry over cell for
            // cell.
            int columns = data.SensorConversionFactors.GetLength(0);
            int rows = data.SensorConversionFactors.GetLength(1);
            SensorConversionFactors = new long[columns, rows];
            for (int column = 0; column < columns; column++)
            {
                for (int row = 0; row < rows; row++)
                {
                    SensorConversionFactors[column, row] = data.SensorConversionFactors[column, row];
                }
            }
        }
        public InfoFrame Copy()
        {
            InfoFrame info = new InfoFrame();
            info.Copy(this);
            return info;
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());
            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("GroupID", GroupID.ToString());
            writer.WriteElementString("Label", Label);
            writer.WriteElementString("Tick", Tick.ToString());
            writer.WriteElementString("UnitExponent", Unit.Exponent.ToString());
            writer.WriteElementString("UnitType", Unit.Type.ToString());
            writer.WriteElementString("RawDataType", RawDataType.ToString());
            writer.WriteElementString("ADZero", ADZero.ToString());
            writer.WriteElementString("ADCBits", ADCBits.ToString());
            writer.WriteElementString("HighPassFilterType", HighPassFilterType);
            writer.WriteElementString("HighPassFilterOrder", HighPassFilterOrder.ToString());
            // Cut-off frequencies use the invariant culture so the decimal separator written
            // matches what Read parses, whatever the current culture.
            writer.WriteElementString("HighPassFilterCutOffFrequency", HighPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("LowPassFilterType", LowPassFilterType);
            writer.WriteElementString("LowPassFilterOrder", LowPassFilterOrder.ToString());
            writer.WriteElementString("LowPassFilterCutOffFrequency", LowPassFilterCutOffFrequency.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("Left", Frame.Left.ToString());
            writer.WriteElementString("Top", Frame.Top.ToString());
            writer.WriteElementString("Right", Frame.Right.ToString());
            writer.WriteElementString("Bottom", Frame.Bottom.ToString());
            writer.WriteElementString("RefLeft", ReferenceFrame.Left.ToString());
            writer.WriteElementString("RefTop", ReferenceFrame.Top.ToString());
            writer.WriteElementString("RefRight", ReferenceFrame.Right.ToString());
            writer.WriteElementString("RefBottom", ReferenceFrame.Bottom.ToString());
            string rawGains = "";
            
            // Factors are written column by column, each column listing its rows top to bottom. A
            // frame two columns wide and two rows tall gives "f(c0,r0) f(c0,r1) f(c1,r0)
            // f(c1,r1)", and Read depends on exactly this order.
            for (int column = this.Frame.Left; column <= this.Frame.Right; column++)
            {
                for (int row = this.Frame.Top; row <= this.Frame.Bottom; row++)
                {
                    rawGains = rawGains + GetSensorConversionFactor(column, row) + " ";
                }
            }

            // Removes the separator left after the last value so that Split in Read yields exactly
            // one entry per cell.
            rawGains = rawGains.TrimEnd(' ');
            writer.WriteElementString("SensorGains", rawGains);
            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
        {
            // One Read step is expected to land on this object's start element, so the reader must
            // sit just before it.
            reader.Read();
            reader.IsStartElement();
            if (name != reader.Name)
            {
                throw new FieldAccessException("Cannot read " + name);
            }
            string v = reader.GetAttribute("Version");
            if (v != null)
            {
                int version = int.Parse(v);
            }
            // Bounds are gathered into a local frame and applied only after all elements are read.
            // Assigning Frame mid-read would rebuild the grid each time a bound changed.
            Frame frame = new Frame();
            string rawGainsString = "";

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) break;
                // Self-closing elements are skipped, so an empty child leaves the corresponding
                // value unchanged.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if ("ID" == reader.Name)
                    {
                        ID = int.Parse(reader.ReadString());
                    }
                    else if ("GroupID" == reader.Name)
                    {
                        GroupID = int.Parse(reader.ReadString());
                    }
                    else if ("Label" == reader.Name)
                    {
                        Label = reader.ReadString();
                    }
                    else if ("Tick" == reader.Name)
                    {
                        Tick = long.Parse(reader.ReadString());
                    }
                    else if ("UnitExponent" == reader.Name)
                    {
                        this.Unit.Exponent = int.Parse(reader.ReadString());
                    }
                    else if ("UnitType" == reader.Name)
                    {
                        this.Unit.Type = (enUnit)Enum.Parse(typeof(enUnit), reader.ReadString());
                    }
                    else if ("RawDataType" == reader.Name)
                    {
                        RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), reader.ReadString());
                    }
                    else if ("ADZero" == reader.Name)
                    {
                        ADZero = int.Parse(reader.ReadString());
                    }
                    else if ("ADCBits" == reader.Name)
                    {
                        ADCBits = int.Parse(reader.ReadString());
                    }
                    else if ("HighPassFilterType" == reader.Name)
                    {
                        HighPassFilterType = reader.ReadString();
                    }
                    else if ("HighPassFilterOrder" == reader.Name)
                    {
                        HighPassFilterOrder = int.Parse(reader.ReadString());
                    }
                    else if ("HighPassFilterCutOffFrequency" == reader.Name)
                    {
                        HighPassFilterCutOffFrequency = decimal.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("LowPassFilterType" == reader.Name)
                    {
                        LowPassFilterType = reader.ReadString();
                    }
                    else if ("LowPassFilterOrder" == reader.Name)
                    {
                        LowPassFilterOrder = int.Parse(reader.ReadString());
                    }
                    else if ("LowPassFilterCutOffFrequency" == reader.Name)
                    {
                        LowPassFilterCutOffFrequency = decimal.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    }
                    else if ("Left" == reader.Name)
                    {
                        frame.Left = int.Parse(reader.ReadString());
                    }
                    else if ("Top" == reader.Name)
                    {
                        frame.Top = int.Parse(reader.ReadString());
                    }
                    else if ("Right" == reader.Name)
                    {
                        frame.Right = int.Parse(reader.ReadString());
                    }
                    else if ("Bottom" == reader.Name)
                    {
                        frame.Bottom = int.Parse(reader.ReadString());
                    }
                    else if ("RefLeft" == reader.Name)
                    {
                        // Reference bounds are written straight into the existing ReferenceFrame
                        // object; the active frame's bounds go into the local frame instead.
                        ReferenceFrame.Left = int.Parse(reader.ReadString());
                    }
                    else if ("RefTop" == reader.Name)
                    {
                        ReferenceFrame.Top = int.Parse(reader.ReadString());
                    }
                    else if ("RefRight" == reader.Name)
                    {
                        ReferenceFrame.Right = int.Parse(reader.ReadString());
                    }
                    else if ("RefBottom" == reader.Name)
                    {
                        ReferenceFrame.Bottom = int.Parse(reader.ReadString());
                    }
                    else if ("SensorGains" == reader.Name)
                    {
                        rawGainsString = reader.ReadString();
                    }
                }
            }

            // The frame must be assigned before the factors are applied, because this setter
            // resets the grid to all 1s.
            this.Frame = frame;
            // The list must hold one value per frame cell. An empty string splits into a single
            // empty entry, and long.Parse throws FormatException on it.
            string[] rawGains = rawGainsString.Split(' ');
            int index = 0;
            // Walks the same column-then-row order that Write used, so each parsed value returns
            // to its original cell.
            for (int column = frame.Left; column <= frame.Right; column++)
            {
                for (int row = frame.Top; row <= frame.Bottom; row++)
                {
                    SetSensorConversionFactor(column, row, long.Parse(rawGains[index]));
                    index++;
                }
            }
        }
        #endregion
    }
}
