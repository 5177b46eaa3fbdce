/*
 * Reads the key/value pairs from every appSettings section of the assembly's .config file once, in
 * the static constructor, and stores them in Settings. When the file is missing, Settings stays
 * null.
 */
using System.IO;
using System.Reflection;
using System.Xml;
using System.Collections.Specialized;

namespace AldeLin.Utils
{
    public static class AppSettings
    {
        public static NameValueCollection Settings { get; set; }

        static AppSettings()
        {
            // the assembly's file (its code base is a file: URI here, which File.Exists does not take)
            var filePath = Assembly.GetExecutingAssembly().Location + ".config";
            if (!File.Exists(filePath))
            {
                return;
            }

            var doc = new XmlDocument();
            // With no resolver, external resources referenced by the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(filePath);
            var appSettingsNodes = doc.GetElementsByTagName("appSettings");

            Settings = new NameValueCollection();

            foreach (XmlNode node in appSettingsNodes)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    // Nodes without attributes, such as text or comments, are skipped, as are
                    // children lacking either key or value.
                    if (child.Attributes == null)
                    {
                        continue;
                    }

                    if (child.Attributes["key"] != null && child.Attributes["value"] != null)
                    {
                        // Add keeps duplicates: a repeated key holds both values, which
                        // NameValueCollection returns comma-joined.
                        Settings.Add(child.Attributes["key"].Value, child.Attributes["value"].Value);
                    }
                }
            }
        }
    }
}
