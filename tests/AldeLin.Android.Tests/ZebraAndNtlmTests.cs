/*
 * Covers two device-side pieces. A Zebra RFID inventory is started and ended by a trigger press
 * and must deliver the tags the reader reports. The JCIFS engine must build an NTLM type 3 message
 * from a hand-built type 2 challenge, and refuse a challenge that is not one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AldeLin.Barcode;
using AldeLin.RFID;
using AldeLin.WebService;
using Com.Zebra.Rfid.Api3;
using Xunit;

namespace AldeLin.Android.Tests
{
    public class ZebraAndNtlmTests
    {
        [Fact]
        public void ZebraTriggerInventory_DeliversTheTagsTheReaderReports()
        {
            // Each line holds a tag id and its RSSI, and the test expects both back. The file's
            // path is handed over through the ZEBRA_RFID_TAGS variable, which the test clears at
            // its end.
            var file = Path.Combine(Path.GetTempPath(), "Zebra" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, new[] { "E2801160600002084E2F5E1A -45", "E2801160600002084E2F5E1B -60" });
            Environment.SetEnvironmentVariable("ZEBRA_RFID_TAGS", file);
            var reader = new RFIDReaderZebra();
            var read = new List<RFIDReadItem>();
            // Scanned batches are appended under a lock, and the finished event releases the wait
            // below.
            var done = new ManualResetEventSlim();
            reader.OnRFIDScanStarted += () => { };
            reader.OnRFIDScanned += r => { lock (read) read.AddRange(r); };
            reader.OnRFIDScanFinished += _ => done.Set();
            reader.Initialize();
            reader.SwitchScanningMode(new RFIDReaderConfig(RFIDReadingMode.Inventory, null));

            // The first reader on the serial-service transport is the device whose trigger is
            // pressed and released to run one scan.
            var device = new Readers(global::Android.App.Application.Context, ENUM_TRANSPORT.ServiceSerial).AvailableRFIDReaderList[0].RFIDReader;
            device.PressTrigger();
            device.ReleaseTrigger();

            // Waits up to 5 seconds for OnRFIDScanFinished.
            Assert.True(done.Wait(5000));
            // Both lists are sorted by id because delivery order is not asserted. Sorted, -45
            // belongs to the tag ending 1A and -60 to the one ending 1B, as in the file.
            Assert.Equal(new[] { "E2801160600002084E2F5E1A", "E2801160600002084E2F5E1B" }, read.Select(i => i.Id).OrderBy(i => i));
            Assert.Equal(new short[] { -45, -60 }, read.OrderBy(i => i.Id).Select(i => i.RSSI));
            reader.DeInitialize();
            Environment.SetEnvironmentVariable("ZEBRA_RFID_TAGS", null);
        }

        // [MS-NLMP] 4.2.2: the NTLMv1 answer of user "User", password "Password" to the server challenge 0123456789abcdef.
        [Fact]
        public void Type3_AnswersTheType2Challenge()
        {
            var engine = new JCIFSEngine();
            // A 48-byte type 2 message: the signature at 0, message type 2 at byte 8, and the
            // target name offset 48 at byte 16, with a zero length. Flags sit at byte 20 and the
            // 8-byte server challenge at byte 24.
            var type2 = new byte[48];
            Encoding.ASCII.GetBytes("NTLMSSP\0").CopyTo(type2, 0);
            type2[8] = 2;
            BitConverter.GetBytes(48).CopyTo(type2, 16);
            BitConverter.GetBytes(0x00038205).CopyTo(type2, 20);
            Convert.FromHexString("0123456789abcdef").CopyTo(type2, 24);

            var type3 = Convert.FromBase64String(engine.GenerateType3Msg("User", "Password", "Domain", "WS", Convert.ToBase64String(type2)));

            // Field reads a security buffer at offset at: a 16-bit length there, a 32-bit offset
            // four bytes on, then that many bytes from that offset. In a type 3 message the buffer
            // at 20 is the NT response and the one at 36 is the user name in UTF-16.
            byte[] Field(int at) => type3.Skip(BitConverter.ToInt32(type3, at + 4)).Take(BitConverter.ToUInt16(type3, at)).ToArray();
            // Byte 8 holds the message type, which must be 3.
            Assert.Equal(3, BitConverter.ToInt32(type3, 8));
            Assert.Equal("User", Encoding.Unicode.GetString(Field(36)));
            // The NT response is 24 bytes, shown as 48 hex digits.
            Assert.Equal("67c43011f30298a2ad35ece64f16331c44bdbed927841f94", Convert.ToHexString(Field(20)).ToLowerInvariant());
        }

        [Fact]
        public void AChallengeThatIsNoType2Message_IsRefused()
        {
            // Input that is not a type 2 message makes the engine throw Java's IOException.
            Assert.Throws<Java.IO.IOException>(() => new JCIFSEngine().GenerateType3Msg("u", "p", "d", "w", "bm90IG50bG0="));
        }
    }
}
