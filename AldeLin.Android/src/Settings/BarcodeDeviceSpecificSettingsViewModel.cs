/*
 * Exposes a scanner's broadcast action, category and data extra name to a bound view. Each
 * assignment raises a property change, even when the value is the same. Destroy runs base cleanup,
 * notifies OnDestroy subscribers and then clears them.
 */
using System;
using AldeLin.Common.ViewModelController;

namespace AldeLin.Settings
{
    /// <summary>
    /// The broadcast intent a device-specific scanner sends: its action, category and the extra
    /// that holds the barcode.
    /// </summary>
    public class BarcodeDeviceSpecificSettingsViewModel : MNViewModelBase, IBarcodeDeviceSpecificSettingsView
    {
        private string _Action;
        private string _Category;
        private string _DataID;

        public event Action OnDestroy;

        public string Action
        {
            get => _Action;
            set { _Action = value; RaisePropertyChanged(nameof(Action)); }
        }

        public string Category
        {
            get => _Category;
            set { _Category = value; RaisePropertyChanged(nameof(Category)); }
        }

        public string DataID
        {
            get => _DataID;
            set { _DataID = value; RaisePropertyChanged(nameof(DataID)); }
        }

        public override void Destroy()
        {
            base.Destroy();
            // Subscribers run after base.Destroy. Clearing the event afterwards means a second
            // Destroy raises nothing.
            OnDestroy?.Invoke();
            OnDestroy = null;
        }
    }
}
