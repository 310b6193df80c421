/*
 * Reads and writes appSettings entries in an XML config file. Each call loads the whole document,
 * finds configuration/appSettings, and matches add elements by their key attribute through one
 * shared lookup. A write updates the value attribute in place or appends a new add element, then
 * saves the file back. A read returns the value or null. Nothing is kept between calls, so every
 * call sees the file as it is on disk.
 */
using System;
using System.IO;
using System.Xml;

namespace SeldeTix.Helpers.Configs
{
    public class ConfigModifier
    {
        public static void ModifyAppSettings(string configFilePath, string key, string newValue)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(configFilePath);

            // The path is relative to the document node, so it matches only when the root element
            // is named configuration.
            XmlNode appSettingsNode = xmlDoc.SelectSingleNode("configuration/appSettings");

            if (appSettingsNode != null)
            {
                XmlNode keyElement = FindKeyElement(appSettingsNode, key);

                if (keyElement != null)
                {
                    XmlAttribute valueAttribute = keyElement.Attributes["value"];
                    // A matching element that has no value attribute is left unchanged, but the
                    // file is still saved.
                    if (valueAttribute != null)
                        valueAttribute.Value = newValue;
                }
                else
                {
                    XmlElement newElement = xmlDoc.CreateElement("add");
                    newElement.SetAttribute("key", key);
                    newElement.SetAttribute("value", newValue);
                    appSettingsNode.AppendChild(newElement);
                }

                // Saving happens only when the appSettings section exists; otherwise the file is
                // not touched.
                xmlDoc.Save(configFilePath);
            }
            else
            {
                Console.WriteLine("appSettings section not found in the web.config file.");
            }
        }

        public static string GetConfigFilePath()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string exeFileName = AppDomain.CurrentDomain.FriendlyName;

            // For example, base directory "C:\app\" and friendly name "Tool.exe" give
            // "C:\app\Tool.exe.config".
            return Path.Combine(baseDirectory, exeFileName + ".config");
        }

        public static string GetValueFromAppSettings(string configFilePath, string key)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(configFilePath);

            XmlNode appSettingsNode = xmlDoc.SelectSingleNode("configuration/appSettings");

            if (appSettingsNode != null)
            {
                XmlNode keyElement = FindKeyElement(appSettingsNode, key);

                if (keyElement != null)
                {
                    XmlAttribute valueAttribute = keyElement.Attributes["value"];
                    if (valueAttribute != null)
                        return valueAttribute.Value;
                }
            }

            // Null covers three cases: a missing section, a missing key, or a matching element
            // without a value attribute.
            return null;
        }

        private static XmlNode FindKeyElement(XmlNode appSettingsNode, string key)
        {
            // A null key is searched as "". Elements that lack a key attribute yield null and
            // never match. When keys repeat, the first match in document order is returned.
            string searchedKey = key ?? string.Empty;
            foreach (XmlNode node in appSettingsNode.SelectNodes("add"))
            {
                if (node.Attributes?["key"]?.Value == searchedKey)
                    return node;
            }

            return null;
        }
    }
}
