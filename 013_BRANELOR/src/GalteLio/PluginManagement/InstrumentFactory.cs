/*
 * Gives callers a static entry point to the plugin instruments. InstrumentBootstrapper.Start
 * assigns the three delegate properties, and the helper methods call through them to create an
 * instance by name and Guid or to group valid descriptions by palette category. Before a
 * successful Start the delegates are null, so calling any method throws a NullReferenceException.
 */
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalteLio.PluginManagement
{
  /// <summary>
  /// Class InstrumentFactory
  /// </summary>
  public static class InstrumentFactory
  {
    /// <summary>
    /// This method returns an instance of the instrument by unique name and guid
    /// </summary>
    /// <param name="name">The name can be found in IBranelorExtensionMetadata.UniqueName</param>
    /// <param name="guid">The guid can be found in IBranelorExtensionMetadata.Guid</param>
    /// <returns> Returns the metadata and an instance of the instrument or null </returns>
    public static Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> GetInstrumentInstanceOf(string name, Guid guid)
    {
      // UniqueName must match exactly, while the Guid text is compared case-insensitively against
      // the "D" format (hyphenated, no braces), so metadata written with braces never matches.
      return GetInstrumentInstanceByPredicate(e => e.UniqueName == name && e.Guid.ToUpper() == guid.ToString("D").ToUpper());
    }

    public static Func<Predicate<IBranelorExtensionMetadata>, Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument>> GetInstrumentInstanceByPredicate { get; set; }

    public static Func<bool, Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>>> GetAllInstrumentDescriptions { get; set; }

    public static Func<Predicate<IBranelorExtensionMetadata>, bool, Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>>> GetAllInstrumentDescriptionsWhere { get; set; }

    public static Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, SortedDictionary<string, List<IBranelorExtensionMetadata>>> GetAllInstrumentDescriptionsGroupedByPaletteCategory(Predicate<IBranelorExtensionMetadata> filter)
    {
      // The invalid list from this call is returned unchanged in Item1; only the valid
      // descriptions are filtered and grouped.
      var allInstruments = GetAllInstrumentDescriptions(true);

      IEnumerable<IBranelorExtensionMetadata> filteredInstruments = null;
      // A null filter leaves filteredInstruments null, so the result dictionary is empty rather
      // than holding every instrument.
      if (filter != null)
        filteredInstruments = allInstruments.Item2.Where(e => filter(e));

      SortedDictionary<string, List<IBranelorExtensionMetadata>> result = new SortedDictionary<string, List<IBranelorExtensionMetadata>>();

      if (filteredInstruments != null)
      {
        if (filteredInstruments.Count() > 0)
        {
          var grouped = filteredInstruments.GroupBy(e => e.PaletteCategory);
          foreach (var item in grouped)
          {
            string key;
            // Null categories are grouped under "Other"; if a real "Other" category also exists,
            // whichever group comes later replaces the earlier list.
            if (item.Key == null)
              key = "Other";
            else
              key = item.Key;

            var list = new List<IBranelorExtensionMetadata>();
            foreach (var element in item)
            {
              list.Add(element);
            }
            result[key] = list;
          }
        }
      }
      return Tuple.Create(allInstruments.Item1, result);
    }
  }
}
