using System.Configuration;

namespace CALLAREL.PhotoTag
{
	/// <summary>
	/// Gives access to the website section and persists edits to it; the save mode decides whether
	/// only changed values or all values are written back.
	/// </summary>
	public interface IWebSiteConfiguration
	{
		/// <summary>
		/// Gets the configuration section.
		/// </summary>
		/// <value>The configuration section.</value>
		WebSiteConfigurationSection Section { get; }
		/// <summary>
		/// Saves the configuration based on the specified mode.
		/// </summary>
		/// <param name="mode">The mode.</param>
		void Save(ConfigurationSaveMode mode);
	}
}
