/*
 * Describes settings that expose a section and search noise words, with saves whose
 * ConfigurationSaveMode defaults to Modified.
 */
using System.Collections.Generic;
using System.Configuration;

namespace CALLAREL.PhotoTag
{
   public interface IServiceConfiguration2
   {
      ServiceConfigurationSection Section { get; }
      void Save(ConfigurationSaveMode mode = ConfigurationSaveMode.Modified);
      HashSet<string> SearchNoiseWords { get; }
   }
}
