/*
 * Holds a static cached list of export configurations read from ExportConfigurationStore. The list
 * is rebuilt when it is still empty or the store reports Changed, and paths for which Retrieve
 * returns null are skipped.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welteria.LandaTor.Export
{
  public class ExportConfigurationCollection
  {
    private ExportConfigurationCollection()
    {
    }

    public static ExportConfiguration[] ExportConfigurations
    {
      get
      {
        if (allExportConfigurations == null || ExportConfigurationStore.Changed)
        {
          allExportConfigurations = new List<ExportConfiguration>();
          foreach (string configurationPath in ExportConfigurationStore.StoredConfigurations)
          {
            var configuration = ExportConfigurationStore.Retrieve(configurationPath);
            if (configuration != null)
              allExportConfigurations.Add(configuration);
          }
        }

        // ToArray hands out a new array each time, so callers cannot add or remove cached entries.
        return allExportConfigurations.ToArray();
      }
    }

    private static List<ExportConfiguration> allExportConfigurations;

    public static ExportConfiguration GetNamedConfiguration(string name)
    {
      // Names are compared with ordinal equality, which is case-sensitive. With duplicate names
      // the first loaded match is returned, and null is returned when nothing matches.
      var configurations = ExportConfigurations.Where(c => c.Name == name);
      if (configurations == null) return null;
      return configurations.FirstOrDefault();
    }
  }
}
