using AldeLin.Database;
using AldeLin.Resources;
using AldeLin.Settings;
using AldeLin.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace AldeLin.Barcode
{
    /// <summary>
    /// Each handler owns at most one Reader instance, which it creates and destroys itself, and it
    /// tracks a cached availability state.
    /// </summary>
    public abstract class BarcodeReaderHandlerBase
    {
        #region Type

        /// <summary>
        /// Identifies the barcode reader type of the reader:
        /// Camera, CharacterMode, DeviceSpecific or RFID.
        /// </summary>
        public abstract BarcodeReaderType Type { get; }

        #endregion

        #region Reader creation / destruction

        public BarcodeReaderBase Reader { get; private set; }

        protected abstract BarcodeReaderBase CreateReaderReal();

        #endregion

        #region DetailsTitle / Availability

        /// <summary>
        /// When there are multiple barcode readers of a spcific type,
        /// this is the name shown in the configuration form along the type of barcode reader.
        /// </summary>
        public abstract string SettingsTitle { get; }

        /// <summary>
        /// This keeps its default value until CheckAvailability or ResetAvailability runs, so it is
        /// only meaningful after a check.
        /// </summary>
        public BarcodeReaderAvailability IsAvailable { get; private set; }

        /// <summary>
        /// This may take a long time (for example checking the RFID readers can take a second),
        /// because of this it is time-consuming, please start it on a separate thread.
        /// </summary>
        public void CheckAvailability()
        {
            this.IsAvailable = CheckAvailabilityReal();
        }

        /// <summary>
        /// The default assumes the reader is always present; handlers for external or optional
        /// hardware override this.
        /// </summary>
        protected virtual BarcodeReaderAvailability CheckAvailabilityReal()
        {
            return BarcodeReaderAvailability.Yes;
        }

        /// <summary>
        /// Resets the availability to Not Checked because availabiltiny could change 
        /// in case of connecting/disconecting external readers (eg.: RFID SDK cases).
        /// </summary>
        public void ResetAvailability()
        {
            this.IsAvailable = BarcodeReaderAvailability.NotChecked;
        }

        #endregion

        #region Configuration

        public virtual bool IsConfigurable
        {
            get { return false; }
        }

        public virtual BarcodeReaderDeinitializationBeforeConfig BarcodeReaderDeinitializationBeforeConfig
        {
            get { return BarcodeReaderDeinitializationBeforeConfig.No; }
        }

        public bool IsConfigurationInProgress { get; private set; }
        
        /// <summary>
        /// onSettingsSet is guarnteed to be called whether user presses OK or not, whether ShowConfigurationDialog
        /// returns immediately after showing the form or only when it is closed.
        /// </summary>
        public void ShowConfigurationDialog(object owner, Action<bool> onSettingsSet, ActualSettings actualSettings, Action<int?, IProgressView, object> testClickedAction)
        {
            // This flag is set before the dialog opens and is cleared only through the wrapped
            // callback, so an override that never calls the callback leaves it set.
            IsConfigurationInProgress = true;
            ShowConfigurationDialogReal(owner, (ok) =>
            {
                // The finally clears the flag even when the caller's callback throws.
                try
                {
                    onSettingsSet(ok);
                }
                finally
                {
                    IsConfigurationInProgress = false;
                }
            },  actualSettings, testClickedAction);
        }

        protected virtual void ShowConfigurationDialogReal(object owner, Action<bool> onSettingsSet, ActualSettings actualSettings, Action<int?, IProgressView, object> testClickedAction)
        {
            // The default handler has nothing to configure, so it reports "not OK" at once to keep
            // the callback guarantee.
            onSettingsSet(false);
        }

        public void CreateReader()
        {
            Reader = CreateReaderReal();
        }

        public void DestroyReader()
        {
            // Reader is cleared only when there was one to destroy; a second call does nothing.
            if (DestroyReader(this.Reader))
            {
                this.Reader = null;
            }
        }

        protected static bool DestroyReader(BarcodeReaderBase reader)
        {
            if (reader == null)
            {
                return false;
            }

            // Destroy runs before Dispose so the reader can stop its hardware while its resources
            // are still alive.
            reader.Destroy();
            reader.Dispose();
            return true;
        }

        public virtual void LoadSettings(IAppDBManager settingDb)
        {
        }

        public virtual void SaveConfiguredSettings(IAppDBManager settingDb)
        {
        }

        public virtual bool IsSettingsValid
        {
            get { return true; }
        }

        /// <summary>
        /// Here all the settings used are listed, so that they can be deleted when the barcode mode changes from
        /// Character mode to Device spec. or CC mode.
        /// </summary>
        public virtual List<string> SettingNames
        {
            // A new empty list is returned on each call, so callers may change it without
            // affecting other callers.
            get { return new List<string>(); }
        }

        #endregion

    }
}
