/*
 * RFID reader device picker: Init gives the selected device and callbacks for device change and
 * testing, and SetDevices fills the choices.
 */
using System;
using System.Collections.Generic;
using AldeLin.Settings;

namespace AldeLin.RFID
{
    public interface IRFIDReaderConfigurationView : IProgressView, IViewBase
    {
        void Init(string selectedDevice, 
            Action<RFIDDeviceSettings> onSelectedDeviceChange, 
            Action onTestClicked);

        void SetDevices(List<RFIDDeviceSettings> e);
    }
}
