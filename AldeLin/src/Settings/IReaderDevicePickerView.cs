/*
 * Scanner picker: the presenter fills DiscoveredScanners, reads SelectedDevice, and gets refresh
 * requests through the Init callback.
 */
using System.Collections.Generic;
using AldeLin.Barcode;
using AldeLin.ViewModelController;
using System;

namespace AldeLin.Settings
{
    public interface IReaderDevicePickerView : IProgressView, IViewBase
    {
        List<ReaderDevice> DiscoveredScanners { get; set; }
        ReaderDevice SelectedDevice { get; set; }
        void Init(Action refresh, string labelText, string buttonText, bool isConnectedDeviceShown);
    }
}
