/*
 * Describes settings that are loaded from a file path and saved back, exposing a default section
 * and search noise words.
 */
using System.Collections.Generic;

namespace CALLAREL.PhotoTag
{
	public interface IServiceConfiguration
	{
		ServiceConfigurationSection Default { get; }
       void Load(string configFilePath);
       bool Loaded { get; set; }
       void Save();
       HashSet<string> SearchNoiseWords { get; }
   }
}
