/*
 * Holds a RFIDGroupType and a Guid identifier, both set once in the constructor and read-only
 * afterwards.
 */
using System;

namespace AldeLin.Database
{
    public class RFIDGroupInfo
    {
        public RFIDGroupType Type { get; private set; }
        public Guid Id { get; private set; }

        public RFIDGroupInfo(RFIDGroupType type, Guid id)
        {
            this.Type = type;
            this.Id = id;
        }
    }
}
