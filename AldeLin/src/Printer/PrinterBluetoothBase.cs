/*
 * Base for Bluetooth printers: fixes Type to Bluetooth and supplies overridable defaults, a null
 * device list and permission reported as granted without calling the callback.
 */
using System;
using System.Collections.Generic;

namespace AldeLin.Printer
{
    public abstract class PrinterBluetoothBase : PrinterBase
    {
        #region Property
        public override PrinterSetting.PrinterType Type { get { return PrinterSetting.PrinterType.Bluetooth; } }
        public virtual List<BluetoothDevice> BluetoothDevices { get {return null; } }
        #endregion
        #region Methods

        /// <summary>
        /// Bluetooth printer - Request the necessary permissions.
        /// </summary>
        public virtual bool IsPermissionGranted(Action<bool> callback)
        {
            return true;
        }
        #endregion
    }
}
