/*
 * Wraps one kind of barcode reader: it owns the reader instance, caches availability and runs
 * configuration. Each public method hands off to a protected hook that subclasses override.
 * CheckAvailability stores CheckAvailabilityReal's result, CreateReader stores CreateReaderReal's
 * result, and ShowConfigurationDialog wraps ShowConfigurationDialogReal. DestroyReader disposes
 * the reader and clears Reader, so CreateReader must run again before Reader is used.
 */
using System;
using System.Collections.Generic;
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;
using AldeLin.Model.Configuration;
using AldeLin.Database;

namespace AldeLin.Barcode
{
    public abstract class BarcodeReaderHandlerBase
    {
        #region Properties

        public BarcodeReaderBase Reader { get; private set; }

        /// <summary>
        /// Holds the last CheckAvailability result until ResetAvailability sets it back to
        /// NotChecked.
        /// </summary>
        public BarcodeReaderAvailability IsAvailable { get; private set; }

        public abstract BarcodeReaderType Type { get; }

        public abstract string SettingsTitle { get; }

        #endregion

        #region Methods

        public void CheckAvailability()
        {
            IsAvailable = CheckAvailabilityReal();
        }

        protected virtual BarcodeReaderAvailability CheckAvailabilityReal()
        {
            return BarcodeReaderAvailability.Yes;
        }
        public void ResetAvailability()
        {
            IsAvailable = BarcodeReaderAvailability.NotChecked;
        }
        
        #endregion        
        
        #region Configuration

        public virtual bool IsConfigurable => false;

        public virtual BarcodeReaderDeinitializationBeforeConfig BarcodeReaderDeinitializationBeforeConfig => BarcodeReaderDeinitializationBeforeConfig.No;

        public bool IsConfigurationInProgress { get; private set; }

        /// <summary>
        /// The in-progress flag stays true until the subclass invokes the callback. It is then
        /// cleared in a finally block, so an exception from onSettingsSet does not leave it set.
        /// </summary>
        public void ShowConfigurationDialog(object owner, Action<bool> onSettingsSet)
        {
            IsConfigurationInProgress = true;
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
                                            });
        }

        /// <summary>
        /// The default reports failure at once by calling back with false, so the in-progress flag
        /// is cleared before ShowConfigurationDialog returns.
        /// </summary>
        protected virtual void ShowConfigurationDialogReal(object owner, Action<bool> onSettingsSet)
        {
            onSettingsSet(false);
        }

        public void CreateReader()
        {
            // Replaces Reader without disposing any previous instance; DestroyReader is what
            // releases it.
            Reader = CreateReaderReal();
        }

        public void DestroyReader()
        {
            // The null check makes repeated calls harmless, and clearing Reader prevents a second
            // Dispose.
            if (Reader != null)
            {
                Reader.Dispose();
                Reader = null;
            }
        }

        protected abstract BarcodeReaderBase CreateReaderReal();

        public virtual void LoadSettings(ISettingDBManager settingDb)
        {
        }

        public virtual void SaveConfiguredSettings(ISettingDBManager settingDb)
        {
        }

        public virtual bool IsSettingsValid => true;

        public virtual List<string> SettingNames => new List<string>();

        #endregion // Configuration
    }
    
}
