/*
 * Keeps an ordered list of predefined MEA layouts, each tagged with an adapter type, an ID string,
 * an integer code and a usage level, and answers lookups against that list. Entries are appended
 * through AddPredefinedIfValid, and every lookup walks the list from the start, so the first added
 * entry is the fallback default and insertion order decides which of several matches wins. The
 * list-returning queries produce (MeaID, MeaName, IconFile) triples. They filter by layout kind
 * and by ShallBeAvailable, which maps a requested usage level to the entry usages it may see. No
 * method removes entries.
 */
using Branelor.DeviceTools;
using System;
using System.Collections.Generic;

namespace Branelor.MeaConfigurations
{
    internal class Layouts
    {
        /// <summary>
        /// Each entry pairs a layout with (adapter type, ID string, code, usage).
        /// GetDefaultLayoutWithAdletInfo matches the code against an adapter code, while the
        /// ForChannels methods match it against a usable channel count.
        /// </summary>
        readonly List<(MeaLayout, (DeviceID.EnAdapterType, string, int, DataSourceMeaConfiguration.EnLayoutUsage))>  meaLayouts;


        public Layouts()
        {
            meaLayouts = new();
        }

        /// <summary>
        /// Appends the entry at the end, and a repeated call adds a second copy. Position matters
        /// because the lookups return the first match.
        /// </summary>
        public void AddPredefinedIfValid(MeaLayout layout, DeviceID.EnAdapterType deviceType, string meaId, int code, DataSourceMeaConfiguration.EnLayoutUsage usage)
        {
            meaLayouts.Add((layout, (deviceType, meaId, code, usage)));
        }

        public MeaLayout  GetDefaultLayout()
        {
            // The first added entry is the default. With an empty list the indexer throws
            // ArgumentOutOfRangeException.
            return meaLayouts[0].Item1;
        }

        public MeaLayout GetDefaultLayoutWithAdletInfo(DeviceID.EnAdapterType adapter, int code)
        {
            // Returns the first entry whose adapter type and code both match. If none does, it
            // falls back to the first entry, as GetDefaultLayout does, so the caller cannot tell a
            // real match from the fallback.
            foreach(var th in meaLayouts)
            {
                if (th.Item2.Item1 != adapter)
                    continue;
                if (th.Item2.Item3 != code)
                    continue;
                return th.Item1;
            }

            return meaLayouts[0].Item1;
        }

        public MeaLayout GetDefaultLinearLayout()
        {
            foreach (var th in meaLayouts)
            {
                // Matches on ArrayTypeName, not on the MeaID prefix that GetAvailableLinearMeaIDs
                // uses. Returns null rather than the default when nothing matches.
                if (th.Item1.ArrayTypeName != "Linear")
                    continue;
                return th.Item1;
            }
            return null;
        }

        public MeaLayout GetDefaultLayoutLayout()
        {
            foreach (var th in meaLayouts)
            {
                if (th.Item1.ArrayTypeName != "MEA")
                    continue;
                return th.Item1;
            }
            return null;
        }

        public MeaLayout GetPredefinedLayout(string meaID)
        {
            // When no MeaID matches, Find returns a default tuple whose layout item is null, so
            // the method returns null instead of throwing.
            return meaLayouts.Find(c => c.Item1.MeaID == meaID).Item1;
        }

        public List<(string, string, string)> GetAvailableMeaIDs(DataSourceMeaConfiguration.EnLayoutUsage variant)
        {
            List<(string, string, string)> res = new ();
            foreach(var el in meaLayouts)
            {
                if (!ShallBeAvailable(variant, el.Item2.Item4))
                    continue;
                var le = (el.Item1.MeaID, el.Item1.MeaName, el.Item1.IconFile);
                res.Add(le);
            }
            return res;
        }

        public List<(string, string, string)> GetAvailableLinearMeaIDs(DataSourceMeaConfiguration.EnLayoutUsage variant)
        {
            List<(string, string, string)> res = new();
            foreach (var el in meaLayouts)
            {
              
                // Here linear entries are picked by a culture-sensitive, case-sensitive MeaID
                // prefix test rather than by ArrayTypeName.
                bool isLinear = el.Item1.MeaID.StartsWith("Linear");
                if (isLinear == false)
                    continue;

                if (!ShallBeAvailable(variant, el.Item2.Item4))
                    continue;
                var le = (el.Item1.MeaID, el.Item1.MeaName, el.Item1.IconFile);
                res.Add(le);
            }
            return res;
        }
        public List<(string, string, string)> GetAvailableLayoutMeaIDs(DataSourceMeaConfiguration.EnLayoutUsage variant)
        {
            List<(string, string, string)> res = new();
            foreach (var el in meaLayouts)
            {
                
                bool isMEA = el.Item1.ArrayTypeName == "MEA";
                if (isMEA == false)
                    continue;

                if (!ShallBeAvailable(variant, el.Item2.Item4))
                    continue;
                var le = (el.Item1.MeaID, el.Item1.MeaName, el.Item1.IconFile);
                res.Add(le);
            }
            return res;
        }

        private bool ShallBeAvailable(DataSourceMeaConfiguration.EnLayoutUsage variant, DataSourceMeaConfiguration.EnLayoutUsage swVariant)
        {
            // variant is the usage the caller runs under, and swVariant is the entry's own usage.
            // Release entries are visible to every variant, TestMode sees everything, and each
            // other named variant adds only entries of its own usage. For example, variant Custom2
            // admits Release and Custom2 entries but not Custom1 or Experimental. Unknown and any
            // unlisted value behave like Release.
            switch (variant)
            {
                case DataSourceMeaConfiguration.EnLayoutUsage.Unknown:
                    return swVariant == DataSourceMeaConfiguration.EnLayoutUsage.Release;
                case DataSourceMeaConfiguration.EnLayoutUsage.Release:
                    return swVariant == DataSourceMeaConfiguration.EnLayoutUsage.Release;
                case DataSourceMeaConfiguration.EnLayoutUsage.TestMode:
                    return true;
                case DataSourceMeaConfiguration.EnLayoutUsage.Experimental:
                    return swVariant == DataSourceMeaConfiguration.EnLayoutUsage.Release || swVariant == DataSourceMeaConfiguration.EnLayoutUsage.Experimental;
                case DataSourceMeaConfiguration.EnLayoutUsage.Custom:
                    return swVariant == DataSourceMeaConfiguration.EnLayoutUsage.Release || swVariant == DataSourceMeaConfiguration.EnLayoutUsage.Custom;
                case DataSourceMeaConfiguration.EnLayoutUsage.CustomNMI:
                    return swVariant == DataSourceMeaConfiguration.EnLayoutUsage.Release || swVariant == DataSourceMeaConfiguration.EnLayoutUsage.CustomNMI;
                case DataSourceMeaConfiguration.EnLayoutUsage.Custom1:
                    return swVariant == DataSourceMeaConfiguration.EnLayoutUsage.Release || swVariant == DataSourceMeaConfiguration.EnLayoutUsage.Custom1;
                case DataSourceMeaConfiguration.EnLayoutUsage.Custom2:
                    return swVariant == DataSourceMeaConfiguration.EnLayoutUsage.Release || swVariant == DataSourceMeaConfiguration.EnLayoutUsage.Custom2;
                case DataSourceMeaConfiguration.EnLayoutUsage.Custom3:
                    return swVariant == DataSourceMeaConfiguration.EnLayoutUsage.Release || swVariant == DataSourceMeaConfiguration.EnLayoutUsage.Custom3;
                default:
                    return swVariant == DataSourceMeaConfiguration.EnLayoutUsage.Release;
            }
        }

        public MeaLayout GetDefaultLayoutForChannels(int num_Usable, bool isHeadStage256)
        {
            foreach(var th in meaLayouts)
            {
                if (th.Item2.Item3 != num_Usable)
                    continue;

                // With a 256 head stage, entries with the right count are skipped until one with
                // MeaID Linear14+2 appears; otherwise the first entry with that count is returned.
                // For example, num_Usable 16 with isHeadStage256 true returns null when none of
                // the 16-code entries is Linear14+2.
                if(isHeadStage256)
                {
                   if (th.Item1.MeaID == "Linear14+2")
                     return th.Item1;
                }
                else
                {
                    return th.Item1;
                }
            }
            return null;
        }

        public List<(string, string, string)> GetAvailableMeaIDsForChannels(int num_Usable)
        {
            List<(string, string, string)> res = new();
            foreach(var th in meaLayouts)
            {
                // Unlike the GetAvailable methods, this ignores usage level and layout kind and
                // lists every entry whose code equals num_Usable.
                if (th.Item2.Item3 != num_Usable)
                    continue;
                var le = (th.Item1.MeaID, th.Item1.MeaName, th.Item1.IconFile);
                res.Add(le);
            }
            return res;
        }
    }
}
