/*
 * Handler base for keyboard-style readers; it reports the CharacterMode type.
 */
using System;
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;
using AldeLin.Model.Configuration;
using AldeLin.Database;
using System.Collections.Generic;

namespace AldeLin.Barcode
{
    public abstract class BarcodeReaderHandlerKeyboardBase : BarcodeReaderHandlerDeviceBase
    {
        #region Properties

        public override BarcodeReaderType Type => BarcodeReaderType.CharacterMode;

        /// <summary>
        /// Builds a new list on each get, naming the setting keys for prefix, postfix, maximum time
        /// delta and translations, so callers may change it freely.
        /// </summary>
        public override List<string> SettingNames
        {
            get
            { 
                var names = new List<string>();

                names.Add("SettingBarcodePrefix");
                names.Add("SettingBarcodePostfix");
                names.Add("SettingBarcodeMaxTimeDelta");
                names.Add("SettingBarcodeTranslations");

                return names;
            }
        }

        #endregion
    }
}
