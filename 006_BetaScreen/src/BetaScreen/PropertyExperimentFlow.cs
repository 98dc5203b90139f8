/*
 * Holds the experiment flow settings, a mode plus two predefined durations, announces every mode
 * assignment through EvtModeChanged, and saves or restores the settings as XML. The static helpers
 * map between mode values and their display strings, build tooltips, list the modes and tell which
 * modes use cycles and phases. Write stores the mode by its enum name and Read parses that name,
 * while the display strings form a separate set, so the two forms cannot be swapped.
 */
namespace BetaScreen
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    public partial class PropertyExperimentFlow
    {
        /// <summary>
        /// Display strings used by TranslateExperimentMode and ExperimentModesAS; they differ from
        /// the enum names that Write stores.
        /// </summary>
        private const string cExperimentModePredefined = "Predefined";
        private const string cExperimentModeFixedDurations = "Fixed Durations";
        private const string cExperimentModeManuallyTimed = "Manually Timed";
        private const string cExperimentModeBasic = "Basic";


        private enExperimentMode mExperimentMode;

        private int mPredefinedDrugRunDuration;

        private int mPredefinedWashInDuration;

        /// <summary>
        /// Backing delegate of EvtModeChanged; the accessors below replace it as a whole instead of
        /// changing it in place.
        /// </summary>
        private Action mModeChangedHandler;

        public event Action EvtModeChanged
        {
            add
            {
                // The event add/remove accessors are being reimplemented to achieve that the event is thread-safe to attach/detach while it might gets raised as per the  event documentation.  (compare http://msdn.microsoft.com/en-us/library/awbftdfh%28v=vs.110%29.aspx)
                // Using the interlock and spin-wait construct is to guarantee that these events are free threaded on attach/detach; in order to be fine grained, this was done without using a lock instance.   (compare http://msdn.microsoft.com/en-us/library/vstudio/aa645755
                // (v=vs.100).aspx)
                Action original = this.mModeChangedHandler;
                Action current;
                // Retries until no other thread changed the field between the read and the swap:
                // CompareExchange stores the combined delegate only while the field still holds
                // current, and otherwise its returned value becomes the new base.
                do
                {
                    current = original;
                    Action desired = (Action)Delegate.Combine(current, value);
                    original = System.Threading.Interlocked.CompareExchange(ref this.mModeChangedHandler, desired, current);
                }
                while (!object.ReferenceEquals(original, current));
            }
            remove
            {
                // The event add/remove accessors are being reimplemented to achieve that the event is thread-safe to attach/detach while it might gets raised as per the  event documentation.  (compare http://msdn.microsoft.com/en-us/library/awbftdfh%28v=vs.110%29.aspx)
                // Using the interlock and spin-wait construct is to guarantee that these events are free threaded on attach/detach; in order to be fine grained, this was done
                // without using a lock instance.   (compare http://msdn.microsoft.com/en-us/library/vstudio/aa645755(v=vs.100).aspx)
                Action original = this.mModeChangedHandler;
                Action current;
                // Removing a handler that is not attached leaves the delegate as it was, and
                // removing the last one leaves null.
                do
                {
                    current = original;
                    Action desired = (Action)Delegate.Remove(current, value);
                    original = System.Threading.Interlocked.CompareExchange(ref this.mModeChangedHandler, desired, current);
                }
                while (!object.ReferenceEquals(original, current));
            }
        }

        /// <summary>
        /// Automatic and Mixed share the value of Predefined, so Enum.Parse of either name yields
        /// Predefined and switches on the value treat them as Predefined.
        /// </summary>
        public enum enExperimentMode
        {
            Predefined,

            FixedDurations,

            Manual,

            Basic,

            Automatic = Predefined, // older name of the predefined (automatic) series mode
            Mixed = Predefined // older name: the predefined mode whose remaining phase time is shown
        }

        public enExperimentMode ExperimentMode
        {
            get => this.mExperimentMode;

            // The event fires on each assignment, even when the value does not change.
            set
            {
                this.mExperimentMode = value;
                this.mModeChangedHandler?.Invoke();
            }
        }

        /// <summary>
        /// Stored in mPredefinedDrugRunDuration and written under the measurement-duration tag.
        /// </summary>
        public int PredefinedMeasurementDuration
        {
            get => this.mPredefinedDrugRunDuration;
            set => this.mPredefinedDrugRunDuration = value;
        }

        public int PredefinedWashInDuration
        {
            get => this.mPredefinedWashInDuration;
            set => this.mPredefinedWashInDuration = value;
        }

        /// <summary>
        /// Defaults are Predefined mode, measurement duration 300 and wash-in duration 900; no
        /// handler can be attached yet, so this mode assignment reaches nobody.
        /// </summary>
        public PropertyExperimentFlow()
        {
            this.ExperimentMode = enExperimentMode.Predefined;
            this.PredefinedMeasurementDuration = 300;
            this.PredefinedWashInDuration = 900;
        }

        /// <summary>
        /// The mode is copied first, so EvtModeChanged handlers run while the durations still hold
        /// their old values.
        /// </summary>
        public void CopyUserConfigFrom(PropertyExperimentFlow source)
        {
            this.ExperimentMode = source.ExperimentMode;
            this.PredefinedWashInDuration = source.PredefinedWashInDuration;
            this.PredefinedMeasurementDuration = source.PredefinedMeasurementDuration;
        }

        public void DeepCopy(PropertyExperimentFlow other)
        {
            this.CopyUserConfigFrom(other);
        }

        private const string cXMLTag = "PropertyExperimentFlow";
        private const string cXMLTagMode = "ExpFlowMode";
        private const string cXMLTagMeasurementDuration = "ExpFlowMeasureDur";
        private const string cXMLTagWashInDuration = "ExpFlowWashInDur";
        private const int cVersion = 1;

        /// <summary>
        /// Writes the mode by its enum name, not its display string, then wash-in before
        /// measurement duration; Read accepts the three elements in any order.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(cXMLTag);
            writer.WriteAttributeString(cVersionAttributeTag, cVersion.ToString());
            writer.WriteElementString(cXMLTagMode, this.ExperimentMode.ToString());
            writer.WriteElementString(cXMLTagWashInDuration, this.PredefinedWashInDuration.ToString());
            writer.WriteElementString(cXMLTagMeasurementDuration, this.PredefinedMeasurementDuration.ToString());
            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // Moves to the first content node, which must be this type's element, and reads its
            // version attribute.
            reader.Read();
            reader.IsStartElement();
            if (cXMLTag != reader.Name)
            {
                throw new FieldAccessException("Upexpected XML tag!");
            }

            int xmlVersion = int.Parse(reader.GetAttribute(cVersionAttributeTag));
            // Steps off the start element so the loop begins at its first child.
            reader.Read();
            while (!reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == cXMLTag)
                {
                    break;
                }

                // The ReadElementContentAs calls leave the reader past the element, so only the
                // other branches call Read; unknown elements are entered and their children
                // skipped one node at a time, and empty elements are passed over, keeping current
                // values.
                if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
                {
                    if (cXMLTagMode == reader.Name)
                    {
                        var value = reader.ReadElementContentAsString();
                        // Enum.Parse here is case-sensitive and throws for unknown names; the
                        // assignment raises EvtModeChanged.
                        this.ExperimentMode = (enExperimentMode)Enum.Parse(typeof(enExperimentMode), value);
                    }
                    else if (cXMLTagWashInDuration == reader.Name)
                    {
                        this.PredefinedWashInDuration = reader.ReadElementContentAsInt();
                    }
                    else if (cXMLTagMeasurementDuration == reader.Name)
                    {
                        this.PredefinedMeasurementDuration = reader.ReadElementContentAsInt();
                    }
                    else
                    {
                        reader.Read();
                    }
                }
                else
                {
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the display strings: "Fixed Durations" gives
        /// FixedDurations, while "FixedDurations" or "fixed durations" give null.
        /// </summary>
        public static enExperimentMode? TranslateExperimentMode(string mode)
        {
            if (mode.Equals(cExperimentModePredefined))
            {
                return enExperimentMode.Predefined;
            }

            if (mode.Equals(cExperimentModeFixedDurations))
            {
                return enExperimentMode.FixedDurations;
            }

            if (mode.Equals(cExperimentModeManuallyTimed))
            {
                return enExperimentMode.Manual;
            }

            if (mode.Equals(cExperimentModeBasic))
            {
                return enExperimentMode.Basic;
            }

            return null;
        }

        /// <summary>
        /// Inverse of the string overload for the four named values; any other value, such as a
        /// cast integer, gives null.
        /// </summary>
        public static string TranslateExperimentMode(enExperimentMode mode)
        {
            switch (mode)
            {
                case enExperimentMode.Predefined:
                    return cExperimentModePredefined;
                case enExperimentMode.FixedDurations:
                    return cExperimentModeFixedDurations;
                case enExperimentMode.Manual:
                    return cExperimentModeManuallyTimed;
                case enExperimentMode.Basic:
                    return cExperimentModeBasic;
            }

            return null;
        }

        /// <summary>
        /// The tooltip is the display string, a colon and a description; values outside the four
        /// cases give null.
        /// </summary>
        public static string ToolTipExperimentMode(enExperimentMode mode)
        {
            string innerMsg = null;
            switch (mode)
            {
                case enExperimentMode.Predefined:
                    innerMsg = TranslateExperimentMode(enExperimentMode.Predefined) + ": ";
                    innerMsg += "The predefined wash-in phase will be ";
                    innerMsg += "applied second, establishing the effect of the compound/medium mixture.";
                    break;
                case enExperimentMode.FixedDurations:
                    innerMsg = TranslateExperimentMode(enExperimentMode.FixedDurations) + ": ";
                    innerMsg += "Cycles and phases can be defined and activated.";
                    break;
                case enExperimentMode.Manual:
                    innerMsg = TranslateExperimentMode(enExperimentMode.Manual) + ": ";
                    innerMsg += "First start with the baseline recording. During baseline, the effect of the baseline medium is ";
                    innerMsg += "established. No predefined timing is applied between the phases within a cycle.";
                    break;
                case enExperimentMode.Basic:
                    innerMsg = TranslateExperimentMode(enExperimentMode.Basic) + ": ";
                    innerMsg += "This is the classic flow where the Baseline is recorded first, ";
                    innerMsg += "the washing is applied second and the effect on the";
                    innerMsg += "cells by the pharmaceutical compound or the change of medium can be investigated during drug or medium 'washed in'.  ";
                    innerMsg += "This serves as an alternative if none of the other two modes are feasible.";
                    break;
            }

            return innerMsg;
        }

        /// <summary>
        /// Returns a new list on each call, in enum declaration order, holding exactly the strings
        /// the string overload of TranslateExperimentMode accepts.
        /// </summary>
        public static IReadOnlyList<string> ExperimentModesAS()
        {
            return new List<string> { cExperimentModePredefined, cExperimentModeFixedDurations, cExperimentModeManuallyTimed, cExperimentModeBasic };
        }

        /// <summary>
        /// Basic, and any value outside the named cases, returns false.
        /// </summary>
        public static bool IsExperimentModeWithCyclesAndPhases(enExperimentMode mode)
        {
            switch (mode)
            {
                case enExperimentMode.Predefined:
                case enExperimentMode.FixedDurations:
                case enExperimentMode.Manual:
                    return true;
            }

            return false;
        }
    }
}
