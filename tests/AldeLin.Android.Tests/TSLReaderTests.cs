using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Barcode;
using AldeLin.RFID;
using AldeLin.Settings;
using AldeLin.Utils;
using Xunit;

namespace AldeLin.Android.Tests
{
    public class TSLReaderTests
    {
        [Fact]
        public void TSLInventory_DeliversTheTagsInTheFieldToTheCore()
        {
            new PlatformCreator().Create(MNPlatformType.Android, null, "test", null, a => a(), null, null, null, null, null, null, null,
                new SystemFileHelper(), null, () => { }, null, "device-1", null, null, null, null, null, null, null, "10",
                ImageSize.Normal, null, null, null, null, null, null);
            Environment.SetEnvironmentVariable("ALDELIN_TSL_TAGS", "E2801160600002084E2F5E1A:-45,E2801160600002084E2F5E1B:-60");
            var handler = new RFIDReaderTSLHandlerAndroid();
            handler.SelectedDeviceChanged(new RFIDDeviceSettings { DeviceName = "TSL-STANDIN", ConnectionString = "00:00:00:00:00:01" });
            handler.CreateReader();
            var reader = (RFIDReaderTSLAndroid)handler.Reader;

            var read = new List<RFIDReadItem>();
            RFIDReadItem closest = null;
            Exception enabling = new Exception("not finished");
            reader.OnRFIDScanStarted += () => { };
            reader.OnRFIDScanned += r => read.AddRange(r);
            reader.OnRFIDScanFinished += c => closest = c;
            reader.SwitchScanningMode(new RFIDReaderConfig(RFIDReadingMode.Inventory, null));
            reader.Initialize();
            reader.SetEnabledToTrueAsync(ex => enabling = ex);

            Assert.Null(enabling);
            Assert.Equal(new[] { "E2801160600002084E2F5E1A", "E2801160600002084E2F5E1B" }, read.Select(i => i.Id));
            Assert.Equal("E2801160600002084E2F5E1A", closest.Id);
            handler.DestroyReader();
        }
    }
}
