using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AldeLin.Utils
{
    /// <summary>
    /// Files of the program live in the folder of its executable, as on the device; the images
    /// are the resources embedded under "AldeLin.Resources.".
    /// </summary>
    public class SystemFileHelper : SystemFileHelperXBase, ISystemFileHelper
    {
        private const string IMAGE_RES_PREFIX = "AldeLin.Resources.";

        protected override string GetLocalFolder()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// The embedded resource named filePath, or ending in "." + filePath; null if there is none.
        /// </summary>
        public Stream OpenResourceFile(string filePath)
        {
            Assembly assembly = GetType().Assembly;
            string name = assembly.GetManifestResourceNames().FirstOrDefault(n => n == filePath)
                ?? assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + filePath, StringComparison.Ordinal));
            return name == null ? null : assembly.GetManifestResourceStream(name);
        }

        /// <summary>
        /// File name to resource name of every embedded image.
        /// </summary>
        public IDictionary<string, string> GetImageResourceFilePathes()
        {
            var result = new Dictionary<string, string>();
            foreach (string name in GetType().Assembly.GetManifestResourceNames().Where(n => n.StartsWith(IMAGE_RES_PREFIX, StringComparison.Ordinal)))
            {
                result[name.Substring(IMAGE_RES_PREFIX.Length)] = name;
            }
            return result;
        }
    }
}
