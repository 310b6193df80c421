using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Xml.Linq;


namespace Welrilio.Helpers
{
	/// <summary>
	/// Lazily created singleton that holds settings read once from config/Settings.cfg; later edits
	/// to the file are not picked up.
	/// </summary>
	public class Config
	{
		public static Config Instance { get; } = new Config();

		private Dictionary<string, string> configsDic;

		private Config()
		{
			var MrConfigRootPath = string.Empty;
			try
			{
				// Falls back to MyDocuments only if building the path under the base folder
				// throws.
				MrConfigRootPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config");
			}
			catch (Exception)
			{
				MrConfigRootPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			}               

			// Combine the config file path
			string configFile = Path.Combine(MrConfigRootPath, "Settings.cfg");
			// A missing file is created with an empty appSettings section, so every lookup then
			// returns its default.
			if (!Directory.Exists(MrConfigRootPath))
			{
				Directory.CreateDirectory(MrConfigRootPath);
			}
			// Check if the config file exists, otherwise create it with defaults
			if (!File.Exists(configFile))
			{
				CreateDefaultConfigFile(configFile);
			}

			// Load the configuration settings
			configsDic = LoadConfigFromFile(configFile);
		}

		/// <summary>
		/// Gets a value from the config file by key, with an optional default value.
		/// </summary>
		/// <param name="key">The key of the setting to retrieve.</param>
		/// <param name="Default">The default value to return if the key is not found.</param>
		/// <returns>The value associated with the key, or the default value if not found.</returns>
		public string GetValueFromConfig(string key, string Default)
		{
			// Keys are case-sensitive. An entry with no value attribute was stored as an empty
			// string, which is returned instead of the default.
			return configsDic.ContainsKey(key) ? configsDic[key] : Default;
		}

		/// <summary>
		/// Gets a value from the config file by key, with an optional default value.
		/// </summary>
		/// <param name="key">The key of the setting to retrieve.</param>
		/// <param name="Default">The default value to return if the key is not found.</param>
		/// <returns>The value associated with the key, or the default value if not found.</returns>
		public int GetValueFromConfig(string key, int Default = 0)
		{
			// Values that cannot be parsed fall back to the default rather than throwing.
			return configsDic.ContainsKey(key) && int.TryParse(configsDic[key], out int returnValue) ? returnValue : Default;
		}

		/// <summary>
		/// Gets a value from the config file by key, with an optional default value.
		/// </summary>
		/// <param name="key">The key of the setting to retrieve.</param>
		/// <param name="Default">The default value to return if the key is not found.</param>
		/// <returns>The value associated with the key, or the default value if not found.</returns>
		public bool GetValueFromConfig(string key, bool Default = false)
		{
			// bool.TryParse accepts only "true" or "false" in any case, so "1" or "yes" gives the
			// default.
			return configsDic.ContainsKey(key) && bool.TryParse(configsDic[key], out bool returnValue) ? returnValue : Default;
		}

		/// <summary>
		/// Loads configuration settings from the config file into a dictionary.
		/// </summary>
		/// <param name="configFile">The path to the configuration file.</param>
		/// <returns>A dictionary containing key-value pairs from the config file.</returns>
		private Dictionary<string, string> LoadConfigFromFile(string configFile)
		{
			var configDic = new Dictionary<string, string>();

			try
			{
				// Load the XML document from the config file
				XDocument configDoc = XDocument.Load(configFile);

				// Find the <appSettings> element, if it exists
				var appSettings = configDoc.Descendants("appSettings").Elements("add");

				// Loop through each <add> element in <appSettings>
				foreach (var add in appSettings)
				{
					// Retrieve key and value
					string key = add.Attribute("key")?.Value;
					string value = add.Attribute("value")?.Value;

					// Add to the dictionary only if key is not null or empty
					if (!string.IsNullOrEmpty(key))
					{
						configDic[key] = value ?? string.Empty; // Use empty string if value is null
					}
				}
			}
			catch (Exception ex)
			{
				// Handle parsing errors (log, throw, or return an empty dictionary)
				Console.WriteLine("Failed to load configuration: " + ex.Message);
			}

			return configDic;
		}

		/// <summary>
		/// Creates a default configuration file if none exists.
		/// </summary>
		/// <param name="configFile">The path to the configuration file.</param>
		/// <param name="defaultSettings">Optional default settings to include in the config file.</param>
		private void CreateDefaultConfigFile(string configFile, Dictionary<string, string> defaultSettings = null)
		{
			if (defaultSettings == null)
			{
				// Define some default configurations
				defaultSettings = new Dictionary<string, string>
				{

				};
			}

			// Create the XML structure for the config file
			var appSettings = new XElement("appSettings");
			foreach (var setting in defaultSettings)
			{
				appSettings.Add(new XElement("add",
					new XAttribute("key", setting.Key),
					new XAttribute("value", setting.Value)
				));
			}

			var configDoc = new XDocument(
				new XElement("configuration", appSettings)
			);

			// Save the XML document
			try
			{
				configDoc.Save(configFile);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Failed to create default config file: " + ex.Message);
			}
		}
	}

}
