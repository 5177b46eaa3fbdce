/*
 * Holds the tag being located and an RSSI threshold bound to the view. A change of RSSI is passed
 * to the action set through SetRSSIChangedAction. Destroy notifies OnDestroy subscribers and drops
 * that action.
 */
using System;
using AldeLin.Common.ViewModelController;

namespace AldeLin.RFID
{
    /// <summary>
    /// Locating one tag: the tag sought and the RSSI threshold, which the user can change.
    /// </summary>
    public class RFIDTagLocatorViewModel : MNViewModelBase, IRFIDTagLocatorView
    {
        private string _Tag;
        private int _RSSI;
        private Action<int> _RSSIChangedAction;

        public event Action OnDestroy;

        public string Tag
        {
            get => _Tag;
            set { _Tag = value; RaisePropertyChanged(nameof(Tag)); }
        }

        public int RSSI
        {
            get => _RSSI;
            set
            {
                // An equal value returns early, so setting the same threshold neither notifies the
                // view nor calls the action.
                if (_RSSI == value)
                    return;

                _RSSI = value;
                RaisePropertyChanged(nameof(RSSI));
                _RSSIChangedAction?.Invoke(value);
            }
        }

        public void SetRSSIChangedAction(Action<int> action)
        {
            _RSSIChangedAction = action;
        }

        public override void Destroy()
        {
            base.Destroy();
            OnDestroy?.Invoke();
            OnDestroy = null;
            _RSSIChangedAction = null;
        }
    }
}
