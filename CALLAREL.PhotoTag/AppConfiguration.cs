using System;
using System.Collections.Generic;
using System.Configuration;

namespace CALLAREL.PhotoTag
{
	/// <summary>
	/// The website section of the application's own config file.
	/// </summary>
	public class WebSiteConfiguration : IWebSiteConfiguration
	{
		private readonly Configuration _configuration = AppConfiguration.Open();

		public WebSiteConfigurationSection Section
		{
			get { return (WebSiteConfigurationSection)_configuration.GetSection("webSite"); }
		}

		public void Save(ConfigurationSaveMode mode)
		{
			_configuration.Save(mode);
		}
	}

	/// <summary>
	/// The service section of the application's own config file.
	/// </summary>
	public class ServiceConfiguration : IServiceConfiguration2
	{
		private readonly Configuration _configuration = AppConfiguration.Open();

		public ServiceConfigurationSection Section
		{
			get { return (ServiceConfigurationSection)_configuration.GetSection("service"); }
		}

		public void Save(ConfigurationSaveMode mode = ConfigurationSaveMode.Modified)
		{
			_configuration.Save(mode);
		}

		public HashSet<string> SearchNoiseWords
		{
			get
			{
				return new HashSet<string>(
					Section.SearchNoiseWordList.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries),
					StringComparer.CurrentCultureIgnoreCase);
			}
		}
	}

	internal static class AppConfiguration
	{
		/// <summary>
		/// Opens the config file this application domain runs with, so that sections can be saved.
		/// </summary>
		public static Configuration Open()
		{
			var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
			return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
		}
	}
}
