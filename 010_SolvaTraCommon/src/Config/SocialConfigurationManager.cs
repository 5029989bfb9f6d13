/*
 * Stores and reads named social settings, kept as one XML document under a single custom
 * configuration entry in ConfigManager. SetConfiguration reads that document, turns the root's
 * child elements into a name-to-text map, adds or replaces one setting and writes a rebuilt
 * settings document back. GetConfiguration reads the same entry and returns the text of the first
 * matching child. Both methods log a warning and carry on when the stored text cannot be parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using SolvaTra.Common.Log;

namespace SolvaTra.Common.Config
{
    /// <summary>
    /// Manages social configuration settings
    /// </summary>
    public static class SocialConfigurationManager
    {
        #region Constants

        private const string CUSTOM_SETTING_NAME = "SocialSettings.xml";

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetConfiguration(string settingName, string value)
        {
            string existingSocialSettings = ConfigManager.GetCustomConfiguration(CUSTOM_SETTING_NAME);
            Dictionary<string, string> settingsList = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(existingSocialSettings))
            {
                try
                {
                    XDocument xdocOld = XDocument.Parse(existingSocialSettings);

                    if (xdocOld.Root != null)
                    {
                        // ToDictionary throws on two children with the same local name; the catch
                        // below then leaves settingsList empty, so the saved document holds only
                        // the new setting.
                        settingsList = xdocOld.Root.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
                    }
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Warn("Cannot load configation", ex);
                }
            }

            // The indexer adds the key if it is absent or overwrites its value, so repeated calls
            // never duplicate an element.
            settingsList[settingName] = value;

            XElement newElements = new XElement("settings");

            foreach (KeyValuePair<string, string> dictEntry in settingsList)
            {
                // Each key becomes an element name, so a key that is not a valid XML name makes
                // XElement throw, and nothing here catches it.
                newElements.Add(new XElement(dictEntry.Key, dictEntry.Value));
            }

            XDocument xdoc = new XDocument(newElements);
            ConfigManager.SetCustomConfiguration(CUSTOM_SETTING_NAME, xdoc.ToString());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetConfiguration(string settingName)
        {
            string existingSocialSettings = ConfigManager.GetCustomConfiguration(CUSTOM_SETTING_NAME);
            Dictionary<string, string> settingsList = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(existingSocialSettings))
            {
                try
                {
                    XDocument xdocOld = XDocument.Parse(existingSocialSettings);

                    if (xdocOld.Root != null)
                    {
                        // The match uses the full XName, including any namespace, while
                        // SetConfiguration keys by local name only; with no match FirstOrDefault
                        // gives null.
                        return
                            xdocOld.Root.Elements().Where(e => (e.Name == settingName)).Select(e => e.Value).FirstOrDefault();
                    }
                }
                catch (Exception ex)
                {
                    LoggerManager.Logger.Warn("Cannot load configation", ex);
                }
            }

            // Also reached when the entry is null or empty, or when parsing failed.
            return null;
        }
    }
}
