/*
 * Fixes keyboard-style reader handlers to character mode and names their four settings, leaving
 * all other behaviour to the device base class and subclasses.
 */
using System.Collections.Generic;
using AldeLin.Common;

namespace AldeLin.Barcode
{
    public abstract class BarcodeReaderHandlerKeyboardBase<T> :
        BarcodeReaderHandlerDeviceBase<T>, IBarcodeReaderHandlerKeyboard
        where T:class
    {
        public override BarcodeReaderType Type { get { return BarcodeReaderType.CharacterMode; } }

        public override List<string> SettingNames
        {
            get
            {
                // Builds a new list on every read, so a caller that changes it cannot alter what
                // others get.
                return new List<string>() 
                    {
                        "SettingBarcodePrefix",
                        "SettingBarcodePostfix",
                        "SettingBarcodeMaxTimeDelta",
                        "SettingBarcodeTranslations"
                    };
            }
        }
    }
}
