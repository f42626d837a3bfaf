using System.Configuration;

namespace Peldatro.ApplicationEnviroment
{
	/// <summary>
	/// Configuration section to operations with BaseData
	/// </summary>
	public class ApplicationEnvironmentConfigurationSection : ConfigurationSection
	{
		/// <summary>
		/// DBPath property
		/// </summary>
		[ConfigurationProperty("dbPath", IsRequired = false, DefaultValue="")]
		public string DBPath { get { return (string)this["dbPath"]; } }
		
		/// <summary>
		/// SettingsDbName property
		/// </summary>
		[ConfigurationProperty("settingsDbName", IsRequired = false, DefaultValue="")]
		public string SettingsDbName { get { return (string)this["settingsDbName"]; } }
	}
}
