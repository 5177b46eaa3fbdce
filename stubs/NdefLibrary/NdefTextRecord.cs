// Stand-in for NdefLibrary's NdefTextRecord: the NFC Forum Text record (status byte with the encoding and the
// language code's length, the language code, then the text).
using System;
using System.Text;

namespace NdefLibrary.Ndef
{
    public class NdefTextRecord : NdefRecord
    {
        public NdefTextRecord(NdefRecord other) : base(other)
        {
            if (!IsRecordType(this))
                throw new ArgumentException("not a Text record", nameof(other));
        }

        public static bool IsRecordType(NdefRecord record)
        {
            return record.IsWellKnownType("T");
        }

        public string LanguageCode => Encoding.ASCII.GetString(Payload, 1, Payload[0] & 0x3F);

        public string Text
        {
            get
            {
                int start = 1 + (Payload[0] & 0x3F);
                Encoding encoding = (Payload[0] & 0x80) != 0 ? Encoding.BigEndianUnicode : Encoding.UTF8;
                return encoding.GetString(Payload, start, Payload.Length - start);
            }
        }
    }
}
