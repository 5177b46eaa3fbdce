// Stand-in for NdefLibrary's NdefMessage: the records of an NDEF message, read from its bytes as the NFC Forum
// NDEF format lays them out (header flags and type name format, type/payload/id lengths, then the fields).
using System;
using System.Collections.Generic;
using System.IO;

namespace NdefLibrary.Ndef
{
    public class NdefMessage : List<NdefRecord>
    {
        private const byte FlagChunk = 0x20;
        private const byte FlagShortRecord = 0x10;
        private const byte FlagIdLength = 0x08;
        private const byte TnfMask = 0x07;

        public static NdefMessage FromByteArray(byte[] rawMessage)
        {
            var message = new NdefMessage();
            int pos = 0;
            NdefRecord chunked = null;
            while (pos < rawMessage.Length)
            {
                byte header = rawMessage[pos++];
                int typeLength = rawMessage[pos++];
                int payloadLength;
                if ((header & FlagShortRecord) != 0)
                {
                    payloadLength = rawMessage[pos++];
                }
                else
                {
                    payloadLength = (rawMessage[pos] << 24) | (rawMessage[pos + 1] << 16) | (rawMessage[pos + 2] << 8) | rawMessage[pos + 3];
                    pos += 4;
                }
                int idLength = (header & FlagIdLength) != 0 ? rawMessage[pos++] : 0;
                if (pos + typeLength + idLength + payloadLength > rawMessage.Length)
                    throw new InvalidDataException("NDEF record longer than the message");

                var record = new NdefRecord
                {
                    TypeNameFormat = (NdefRecord.TypeNameFormatType)(header & TnfMask),
                    Type = Slice(rawMessage, pos, typeLength),
                    Id = Slice(rawMessage, pos + typeLength, idLength),
                    Payload = Slice(rawMessage, pos + typeLength + idLength, payloadLength)
                };
                pos += typeLength + idLength + payloadLength;

                // A chunked payload goes on in the following records (type name format Unchanged) up to
                // the first one without the chunk flag; together they are one record.
                if (chunked != null)
                {
                    byte[] joined = new byte[chunked.Payload.Length + record.Payload.Length];
                    Buffer.BlockCopy(chunked.Payload, 0, joined, 0, chunked.Payload.Length);
                    Buffer.BlockCopy(record.Payload, 0, joined, chunked.Payload.Length, record.Payload.Length);
                    chunked.Payload = joined;
                    if ((header & FlagChunk) == 0)
                        chunked = null;
                    continue;
                }
                message.Add(record);
                if ((header & FlagChunk) != 0)
                    chunked = record;
            }
            return message;
        }

        private static byte[] Slice(byte[] data, int offset, int length)
        {
            byte[] part = new byte[length];
            Buffer.BlockCopy(data, offset, part, 0, length);
            return part;
        }
    }
}
