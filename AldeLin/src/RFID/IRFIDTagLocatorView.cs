/*
 * Tag locator view holding a tag and an RSSI value, with an RSSI-changed callback.
 */
using AldeLin.ViewModelController;
using System;

namespace AldeLin.RFID
{
    public interface IRFIDTagLocatorView : IViewBase
    {
        string Tag { get; set; }

        int RSSI { get; set; }

        void SetRSSIChangedAction(Action<int> action);
    }
}
