/*
 * View model for an RFID test screen that exposes the device name and read tag content as bindable
 * strings. It also offers an OnDestroy event that fires once when Destroy runs and is then
 * cleared.
 */
using System;
using AldeLin.Common.ViewModelController;

namespace AldeLin.Settings {
    public class RFIDTestSettingsViewModel : MNViewModelBase, IRFIDTestSettingsView {
        private string _DeviceName;        public string DeviceName
        {
            get => _DeviceName;
            // Notifies on every assignment, even when the value is unchanged.
            set {
                _DeviceName = value;
                RaisePropertyChanged("DeviceName");
            }
        }
        private string _ReadTagContent;        public string ReadTagContent
        {
            get => _ReadTagContent;
            set {
                _ReadTagContent = value;
                RaisePropertyChanged("ReadTagContent");
            }
        }
        public event Action OnDestroy;
        public override void Destroy() {
            base.Destroy();
            OnDestroy?.Invoke();
            OnDestroy = null;
        }
    }
}
