using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AldeLin.Utils
{
    /// <summary>
    /// The file helper part that the Android (and iOS) apps share on top of the Xamarin layer's
    /// SystemFileHelperXBase: app files live in the app's files folder, and bundled files and images are the
    /// embedded resources of the app assembly, images under ImageResPrefix.
    /// </summary>
    public abstract class SystemFileHelperAndIOS : SystemFileHelperXBase
    {
        protected abstract string ImageResPrefix { get; }

        protected override string GetLocalFolder()
        {
            return Android.App.Application.Context.FilesDir.AbsolutePath;
        }

        public Stream OpenResourceFile(string filePath)
        {
            return LoadResourceFile(filePath, GetType());
        }

        public IDictionary<string, string> GetImageResourceFilePathes()
        {
            return GetImageResourceFilePathes(GetType());
        }

        /// <summary>
        /// The embedded resource of type's assembly named filePath, or ending in "." + filePath; null if there
        /// is none.
        /// </summary>
        protected Stream LoadResourceFile(string filePath, Type type)
        {
            Assembly assembly = type.Assembly;
            string name = assembly.GetManifestResourceNames().FirstOrDefault(n => n == filePath)
                ?? assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + filePath, StringComparison.Ordinal));
            return name == null ? null : assembly.GetManifestResourceStream(name);
        }

        /// <summary>
        /// The images embedded in type's assembly under ImageResPrefix: file name to resource name.
        /// </summary>
        protected IDictionary<string, string> GetImageResourceFilePathes(Type type)
        {
            var result = new Dictionary<string, string>();
            foreach (string name in type.Assembly.GetManifestResourceNames().Where(n => n.StartsWith(ImageResPrefix, StringComparison.Ordinal)))
            {
                result[name.Substring(ImageResPrefix.Length)] = name;
            }
            return result;
        }
    }
}
