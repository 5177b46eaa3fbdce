// Stand-in for NdefLibrary's NdefUriRecord: the NFC Forum URI record (one byte naming a URI prefix, then the
// rest of the URI in UTF-8).
using System;
using System.Text;

namespace NdefLibrary.Ndef
{
    public class NdefUriRecord : NdefRecord
    {
        private static readonly string[] UriPrefixes =
        {
            "", "http://www.", "https://www.", "http://", "https://", "tel:", "mailto:",
            "ftp://anonymous:anonymous@", "ftp://ftp.", "ftps://", "sftp://", "smb://", "nfs://", "ftp://",
            "dav://", "news:", "telnet://", "imap:", "rtsp://", "urn:", "pop:", "sip:", "sips:", "tftp:",
            "btspp://", "btl2cap://", "btgoep://", "tcpobex://", "irdaobex://", "file://", "urn:epc:id:",
            "urn:epc:tag:", "urn:epc:pat:", "urn:epc:raw:", "urn:epc:", "urn:nfc:"
        };

        public NdefUriRecord(NdefRecord other) : base(other)
        {
            if (!IsRecordType(this))
                throw new ArgumentException("not a URI record", nameof(other));
        }

        public static bool IsRecordType(NdefRecord record)
        {
            return record.IsWellKnownType("U");
        }

        public string Uri
        {
            get
            {
                // Codes the table does not know are reserved and stand for no prefix.
                string prefix = Payload[0] < UriPrefixes.Length ? UriPrefixes[Payload[0]] : string.Empty;
                return prefix + Encoding.UTF8.GetString(Payload, 1, Payload.Length - 1);
            }
        }
    }
}
