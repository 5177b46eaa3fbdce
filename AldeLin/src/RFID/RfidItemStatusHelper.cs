/*
 * Maps each RFID item status to a fixed index from 0 to 3.
 */
namespace AldeLin.RFID
{
    public static class RFIDItemStatusHelper
    {
        public static int StatusToIndex(RFIDItemStatus status)
        {
            switch (status)
            {
                case RFIDItemStatus.Expected:
                    return 0;
                case RFIDItemStatus.Found:
                    return 1;
                case RFIDItemStatus.New:
                    return 2;
                case RFIDItemStatus.Failed:
                    return 3;
                // Any other value gets 1000, far above the known indices.
                default:
                    return 1000;
            }
        }
    
    }
}
