/*
 * Declares base types for readers and handlers that are backed by a device. It gives do-nothing
 * defaults for starting a scan and for scan-button configuration, a handler base that reports the
 * device-specific type, title and three setting keys, and a name/id pair describing one device.
 */
using System;
using System.Collections.Generic;
using AldeLin.Database;
using AldeLin.Resources.Strings;
using AldeLin.Settings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;

namespace AldeLin.Barcode
{
    public abstract class BarcodeReaderDeviceBase : BarcodeReaderBase
    {
        public virtual void StartDeviceScan()
        {
        }
        public virtual bool IsScanButtonConfigurable()
        {
            return false;
        }
    }

    public abstract class BarcodeReaderHandlerDeviceBase<T>: BarcodeReaderHandlerBase<T>
        where T : class
    {
    }


    public abstract class BarcodeReaderHandlerDeviceSpecificBase<T> : BarcodeReaderHandlerBase<T>
        where T : class
    {
        public override BarcodeReaderType Type => BarcodeReaderType.DeviceSpecific;

        public override string SettingsTitle => Strings.SETTINGS_BARCODE_SCANNER_MODE_DEVICE_SPECIFIC;

        public override List<string> SettingNames
        {
            get
            {
                // A new list is built on every read, so a caller may change it without affecting
                // later reads.
                return new List<string>() 
                { 
                    "SettingBarcodeDeviceSpecAction", 
                    "SettingBarcodeDeviceSpecCategory", 
                    "SettingBarcodeDeviceSpecDataID" 
                };
            }
        }

    }

    public class ReaderDevice
    {
        public ReaderDevice(string name, string id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; set; }
        /// <summary>
        /// Id is fixed at construction, while Name can be changed later.
        /// </summary>
        public string Id { get; private set; }

    }

}
