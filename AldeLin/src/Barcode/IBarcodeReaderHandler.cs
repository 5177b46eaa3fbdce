/*
 * Contract for one barcode reader kind. It covers availability checks, reader creation and
 * teardown, a configuration dialog, and loading and saving settings through an IAppDBManager
 * passed in on each call. Two optional interfaces add key-event prefixes and clearing of
 * prefix/postfix settings.
 */
using AldeLin.Database;
using AldeLin.Settings;
using AldeLin.Utils.Modal;
using System;
using System.Collections.Generic;

namespace AldeLin.Barcode
{
    public enum BarcodeReaderAvailability
    {
        NotChecked, Yes, Not, YesNow, NotNow,
        /// <summary>
        /// NotTested is an alias of NotChecked (0), the default value.
        /// </summary>
        NotTested = NotChecked
    }

    /// <summary>
    /// No is 0 and is therefore the default.
    /// </summary>
    public enum BarcodeReaderDeinitializationBeforeConfig
    {
        No,
        Deinit,
        Disable
    }

    public interface IBarcodeReaderHandler
    {
        BarcodeReaderType Type { get; }

        BarcodeReaderBase Reader { get; }

        BarcodeReaderAvailability IsAvailable { get; }

        string SettingsTitle { get; }

        void CheckAvailability();

        void ResetAvailability();

        bool IsTestable { get; }

        bool IsConfigurable { get; }

        BarcodeReaderDeinitializationBeforeConfig BarcodeReaderDeinitializationBeforeConfig { get; }

        bool IsConfigurationChanged { get; }

        bool IsConfigurationInProgress { get; }

        void ShowConfigurationDialog(object owner, Action<bool> onSettingsSet, ActualSettings actualSettings,
            Action<int?, IProgressView, object> testClickedAction);

        void CreateReader();

        void DestroyReader();

        void LoadSettings(IAppDBManager settingDb);

        void SaveConfiguredSettings(IAppDBManager settingDb);

        bool IsSettingsValid { get; }

        List<string> SettingNames { get; }
    }

    /// <summary>
    /// Not derived from IBarcodeReaderHandler, so a handler may implement it or not, independently.
    /// </summary>
    public interface IBarcodeReaderHandlerWithKeyEventPrefix
    {
        List<Common.ViewModelController.MNKeyEventData> Prefix { get; }
    }

    /// <summary>
    /// Also independent of IBarcodeReaderHandler. It receives the settings database to clear from.
    /// </summary>
    public interface IBarcodeReaderHandlerWithPrefixPostfix
    {
        void ClearPrefixPostFix(IAppDBManager settingDb);
    }
}
