/*
 * Mutable, reader-independent copy of singulation settings: session, tag population, inventory
 * state, SL flag and tag transit time. Antennas fills one from the reader's SDK object and
 * translates one back when it is assigned. A new instance holds only each field's default value
 * until it is set.
 */
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
    public class SingulationControl
    {
        private Session session;
        private int tagPopulation;
        private InventoryState state;
        private SLFlag selectedFlag;
        private int tagTransitTime;

        public SingulationControl()
        { }


        public Session Session
        {
            get
            {
                return session;
            }

            set
            {
                session = value;
            }
        }

        /// <summary>
        /// Stored as an int here but narrowed to short when written to the reader.
        /// </summary>
        public int TagPopulation
        {
            get
            {
                return tagPopulation;
            }

            set
            {
                tagPopulation = value;
            }
        }

        public InventoryState State
        {
            get
            {
                return state;
            }

            set
            {
                state = value;
            }
        }

        public SLFlag SelectedFlag
        {
            get
            {
                return selectedFlag;
            }

            set
            {
                selectedFlag = value;
            }
        }

        public int TagTransitTime
        {
            get
            {
                return tagTransitTime;
            }

            set
            {
                tagTransitTime = value;
            }
        }
    }
}
