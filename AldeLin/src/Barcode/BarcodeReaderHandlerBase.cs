/*
 * Holds the lifecycle shared by barcode reader handlers, plus a base for camera readers. A handler
 * keeps its saved Settings alongside a pending _ConfiguredSettings written by its dialog.
 * CurrentSettings prefers the pending one, CreateReader builds the reader from it, and
 * SaveConfiguredSettings lets the subclass persist it before clearing it. ShowConfigurationDialog
 * tracks IsConfigurationInProgress around the subclass dialog. A camera reader keeps the result of
 * OnScanFinished until HandleScan raises it as a read.
 */
using System;
using AldeLin.Database;
using AldeLin.Resources.Strings;
using AldeLin.Settings;
using AldeLin.Utils;
using System.Collections.Generic;

namespace AldeLin.Barcode
{
    public abstract class BarcodeReaderHandlerBase<T> : IBarcodeReaderHandler
        where T: class
    {
        public abstract BarcodeReaderType Type { get; }

        /// <summary>
        /// Non-null means the dialog produced settings that are not yet saved;
        /// IsConfigurationChanged and CurrentSettings both depend on it.
        /// </summary>
        protected T _ConfiguredSettings;

        #region abstract methods for every particular handler type

        protected abstract BarcodeReaderBase CreateReaderReal(T setting);

        public abstract string SettingsTitle { get; }

        #endregion

        public BarcodeReaderBase Reader { get; private set; }

        public BarcodeReaderAvailability IsAvailable { get; private set; }

        public void CheckAvailability()
        {
            // The result stays in IsAvailable until the next check or until ResetAvailability.
            IsAvailable = CheckAvailabilityReal();
        }
        protected virtual BarcodeReaderAvailability CheckAvailabilityReal()
        {
            return BarcodeReaderAvailability.Yes;
        }
        public virtual bool IsTestable => true;

        public virtual bool IsConfigurable => false;

        public virtual BarcodeReaderDeinitializationBeforeConfig BarcodeReaderDeinitializationBeforeConfig => BarcodeReaderDeinitializationBeforeConfig.No;

        public bool IsConfigurationInProgress { get; private set; }

        public void ResetAvailability()
        {
            IsAvailable = BarcodeReaderAvailability.NotChecked;
        }

        public bool IsConfigurationChanged => _ConfiguredSettings != null;

        public T CurrentSettings => _ConfiguredSettings ?? Settings;

        public T Settings { get; protected set; }

        public void ShowConfigurationDialog(object owner, Action<bool> onSettingsSet, ActualSettings actualSettings, Action<int?, IProgressView, object> testClickedAction)
        {
            IsConfigurationInProgress = true;
            // The wrapper clears the flag in finally, so it resets even if onSettingsSet throws; a
            // subclass that never calls its callback leaves the flag set.
            ShowConfigurationDialogReal(owner, 
                (ok) => 
                {
                    try
                    {
                        onSettingsSet(ok);
                    }
                    finally
                    {
                        IsConfigurationInProgress = false;
                    }
                }, 
            actualSettings, testClickedAction);
        }
        protected virtual void ShowConfigurationDialogReal(object owner, Action<bool> onSettingsSet, ActualSettings actualSettings, Action<int?, IProgressView, object> testClickedAction)
        {
            // The default reports "not OK" at once, which also clears IsConfigurationInProgress.
            onSettingsSet(false);
        }

        public void CreateReader()
        {
            // Uses CurrentSettings, so a reader created before saving already reflects pending
            // edits.
            Reader = CreateReaderReal(CurrentSettings);
        }
        public void DestroyReader()
        {
            // Reader is cleared only when there was one to destroy and dispose.
            if (DestroyReader(Reader))
                Reader = null;
        }
        protected static bool DestroyReader(BarcodeReaderBase reader)
        {
            if (reader == null)
                return false;
            reader.Destroy();
            reader.Dispose();
            return true;
        }

        public virtual void LoadSettings(IAppDBManager settingDb)
        {
            // nothing to be loaded by default
        }
        protected virtual void SetAndSaveConfiguredSettings(IAppDBManager settingDb)
        {
        }

        public void SaveConfiguredSettings(IAppDBManager settingDb)
        {
            if (_ConfiguredSettings == null)
                return; // nothing has been configured yet...

            // The subclass must run while _ConfiguredSettings is still set, because it reads it;
            // clearing first would save nothing.
            SetAndSaveConfiguredSettings(settingDb);

            // configuring settings done...
            _ConfiguredSettings = null;
        }

        public virtual bool IsSettingsValid => true;

        public virtual List<string> SettingNames => new List<string>();
    }

    public abstract class BarcodeReaderCameraBase : BarcodeReaderBase
    {
        public bool InProgress { get; private set; }

        public BarcodeReaderCameraBase()
        {
        }

        protected virtual void OpenCameraScanner(object owner, bool scanQRCodeOnly)
        {
        }

        public void StartCameraScan(object owner)
        {
            StartCameraScan(owner, false);
        }

        public void StartCameraScan(object owner, bool scanQRCodeOnly)
        {
            InProgress = true;
            OpenCameraScanner(owner, scanQRCodeOnly);
        }

        string _Barcode;

        public void OnScanFinished(string barcode, bool isCode128)
        {
            InProgress = false;
            // Clears InProgress and keeps the text for HandleScan. For Code 128 a leading "]C1" is
            // dropped, e.g. "]C1123" becomes "123"; any other input, including null, is kept as
            // is.
            _Barcode = barcode != null && isCode128 && barcode.StartsWith("]C1") ? barcode.Substring(3) : barcode;
        }

        public void HandleScan()
        {
            // Reports the stored barcode at most once, because it is cleared afterwards; null or
            // empty text raises nothing.
            if (!string.IsNullOrEmpty(_Barcode))
                OnTagRead(_Barcode, null, _Barcode);
            _Barcode = null;
        }
    }


    public abstract class BarcodeReaderHandlerCameraBase<T> : BarcodeReaderHandlerBase<T>
        where T : class
    {
        public override BarcodeReaderType Type => BarcodeReaderType.Camera;

        public override string SettingsTitle => Strings.BARCODE_MODE_CAMERA;
    }
}
