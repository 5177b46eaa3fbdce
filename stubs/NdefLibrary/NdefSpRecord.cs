// Stand-in for NdefLibrary's NdefSpRecord: the NFC Forum Smart Poster record, whose payload is itself an NDEF
// message holding one URI record, any number of title (Text) records and an optional action record.
using System;
using System.Collections.Generic;

namespace NdefLibrary.Ndef
{
    public class NdefSpRecord : NdefRecord
    {
        private readonly NdefMessage _Content;

        public NdefSpRecord(NdefRecord other) : base(other)
        {
            if (!IsRecordType(this))
                throw new ArgumentException("not a Smart Poster record", nameof(other));
            _Content = NdefMessage.FromByteArray(Payload);
            Titles = new List<NdefTextRecord>();
            foreach (NdefRecord record in _Content)
            {
                if (NdefTextRecord.IsRecordType(record))
                    Titles.Add(new NdefTextRecord(record));
            }
        }

        public static bool IsRecordType(NdefRecord record)
        {
            return record.IsWellKnownType("Sp");
        }

        public List<NdefTextRecord> Titles { get; }

        public string Uri
        {
            get
            {
                foreach (NdefRecord record in _Content)
                {
                    if (NdefUriRecord.IsRecordType(record))
                        return new NdefUriRecord(record).Uri;
                }
                return null;
            }
        }

        public int TitleCount()
        {
            return Titles.Count;
        }

        public bool ActionInUse()
        {
            foreach (NdefRecord record in _Content)
            {
                if (record.IsWellKnownType("act"))
                    return true;
            }
            return false;
        }
    }
}
