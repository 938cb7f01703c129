using System.Configuration;

namespace CALLAREL.PhotoTag
{
	/// <summary>
	/// Maps the service section: where the photo files live and the words that searches skip.
	/// </summary>
	public class ServiceConfigurationSection : ConfigurationSection
	{
      /// <summary>
      /// Root folder of the photo files; each partician is a numbered folder below it.
      /// </summary>
      [ConfigurationProperty("systemPhotosPath", DefaultValue = "", IsRequired = false)]
      public string SystemPhotosPath
      {
         get
         {
            return (string)base["systemPhotosPath"];
         }
         set
         {
            base["systemPhotosPath"] = value;
         }
      }

      /// <summary>
      /// Comma-separated words that are dropped from search keywords and tag search names.
      /// </summary>
      [ConfigurationProperty("searchNoiseWordList", DefaultValue = "", IsRequired = false)]
      public string SearchNoiseWordList
      {
         get
         {
            return (string)base["searchNoiseWordList"];
         }
         set
         {
            base["searchNoiseWordList"] = value;
         }
      }
	}
}
