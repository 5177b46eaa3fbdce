using System;
using System.Collections.Generic;
using System.IO;
using AldeLin.Utils;

namespace AldeLin.Tests.X
{
    /// <summary>
    /// Fills MNPlatform through the Xamarin layer's own PlatformCreator, the one the Android host
    /// calls, with its files under a fresh temp folder.
    /// </summary>
    internal static class PlatformX
    {
        public static ISystemFileHelper Create()
        {
            var files = new TempFileHelper();
            new PlatformCreator().Create(MNPlatformType.Android, null, "test", null, a => a(), null, null, null, null, null, null, null,
                files, null, () => { }, null, "device-1", null, null, null, null, null, null, null, "10",
                ImageSize.Normal, null, null, null, null, null, null);
            return files;
        }

        private class TempFileHelper : SystemFileHelperXBase, ISystemFileHelper
        {
            // Initialised before the base constructor asks for the folder.
            private readonly string _Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "aldelin-x-" + Guid.NewGuid().ToString("N"))).FullName;

            protected override string GetLocalFolder()
            {
                return _Root;
            }

            public Stream OpenResourceFile(string filePath)
            {
                throw new FileNotFoundException(filePath);
            }

            public IDictionary<string, string> GetImageResourceFilePathes()
            {
                return new Dictionary<string, string>();
            }
        }
    }
}
