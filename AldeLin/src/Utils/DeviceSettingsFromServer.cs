/*
 * Holds an app-settings string received from a server and a compression method parsed from its
 * text name, and writes that string to a file through CompressDataParser using the method.
 */
using AldeLin.WebService.Parser;
using System;

namespace AldeLin.Utils
{
    public class DeviceSettingsFromServer
    {
        public String AppSettings { get; private set; }
        public CompressionMethod CompressionMethod { get; set; }

        public DeviceSettingsFromServer(String settings)
        {
            AppSettings = settings;
        }

        public DeviceSettingsFromServer(String settings, String compressionMethod) : this(settings)
        {
            CompressionMethod = MultipleFileDataParser.ParseCompressionMethod(compressionMethod);
        }

        public void SaveDeviceSettings(String filePath)
        {
            CompressDataParser.SaveData(filePath, AppSettings, CompressionMethod);
        }
    }
}
