using Com.Zebra.Rfid.Api3;
using System;

namespace RentaLix
{
    /// <summary>
    /// Represents an RFID Sdk.
    /// </summary>
    public class RfidSdk
    {
        private Readers readers;
        /// <summary>
        /// Creating this object does no work; the engine is built only when ReaderManager is first
        /// read.
        /// </summary>
        public RfidSdk()
        {

        }

        /// <summary>
        /// Gets a <see cref="Readers"/> class instance.
        /// </summary>
        public Readers ReaderManager
        {
            get
            {
                // Lazy creation without locking; two threads reading this first at the same time
                // could each build their own Readers and engine.
                if (this.readers == null)
                    this.readers = new Readers();

                return readers;
            }
        }

        public String Version
        {
            get
            {
                // Reading Version creates the Readers and engine if they do not exist yet.
                return this.ReaderManager.GetSDKVersion();
            }
        }
    }
}
