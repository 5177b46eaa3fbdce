// Stand-in for NdefLibrary's NdefRecord: one record of an NDEF message (type name format, type, id, payload),
// and which of the library's record classes (Smart Poster, URI, Text) can read it.
using System;
using System.Text;

namespace NdefLibrary.Ndef
{
    public class NdefRecord
    {
        public enum TypeNameFormatType : byte
        {
            Empty = 0x00,
            NfcRtd = 0x01,
            Mime = 0x02,
            Uri = 0x03,
            ExternalRtd = 0x04,
            Unknown = 0x05,
            Unchanged = 0x06,
            Reserved = 0x07
        }

        public NdefRecord()
        {
        }

        public NdefRecord(NdefRecord other)
        {
            TypeNameFormat = other.TypeNameFormat;
            Type = other.Type;
            Id = other.Id;
            Payload = other.Payload;
        }

        public TypeNameFormatType TypeNameFormat { get; set; }

        public byte[] Type { get; set; }

        public byte[] Id { get; set; }

        public byte[] Payload { get; set; }

        /// <summary>
        /// The record class that reads this record, or null when it is none of them. Every record class
        /// here reads its own type only, so checking for subtypes finds nothing more.
        /// </summary>
        public Type CheckSpecializedType(bool checkForSubtypes)
        {
            if (NdefSpRecord.IsRecordType(this))
                return typeof(NdefSpRecord);
            if (NdefUriRecord.IsRecordType(this))
                return typeof(NdefUriRecord);
            if (NdefTextRecord.IsRecordType(this))
                return typeof(NdefTextRecord);
            return null;
        }

        internal bool IsWellKnownType(string type)
        {
            return TypeNameFormat == TypeNameFormatType.NfcRtd && Type != null
                && Encoding.ASCII.GetString(Type) == type;
        }
    }
}
