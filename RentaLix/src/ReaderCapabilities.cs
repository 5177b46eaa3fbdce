/*
 * Holds a reader's descriptive details and power limits as plain get/set properties, with no
 * checks and no calls to the reader. Every string starts as null and every number as 0 until the
 * properties are filled in. Each getter returns exactly what was last stored.
 */
namespace RentaLix
{
    /// <summary>
    /// ReaderCapabilities class contains reader capabilities specific information such as
    ///product name, serial number etc.
    /// </summary>
    public class ReaderCapabilities
    {

        private string serialNumber;
        private string model;
        private string manufacturer;
        private string manufacturingDate;
        private string scannerName;
        private string asciiVersion;
        private string airProtocolVersion;
        private string bluetoothAddress;
        private int selectFilterNumber;
        private int minPower;
        private int maxPower;
        private int powerStep;
        private int[] transmitPowerValues;

        /// <summary>
        /// The constructor is internal, so only code in this assembly can create instances, and it
        /// sets no fields.
        /// </summary>
        internal ReaderCapabilities()
        {

        }
        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                serialNumber = value;
            }
        }
        public string Model
        {
            get
            {
                return model;
            }
            set
            {
                model = value;
            }
        }
        public string Manufacturer
        {
            get
            {
                return manufacturer;
            }
            set
            {
                manufacturer = value;
            }
        }
        public string ManufacturingDate
        {
            get
            {
                return manufacturingDate;
            }
            set
            {
                manufacturingDate = value;
            }
        }
        public string ScannerName
        {
            get
            {
                return scannerName;
            }
            set
            {
                scannerName = value;
            }
        }
        public string AsciiVersion
        {
            get
            {
                return asciiVersion;
            }
            set
            {
                asciiVersion = value;
            }
        }
        public string AirProtocolVersion
        {
            get
            {
                return airProtocolVersion;
            }
            set
            {
                airProtocolVersion = value;
            }
        }
        public string BluetoothAddress
        {
            get
            {
                return bluetoothAddress;
            }
            set
            {
                bluetoothAddress = value;
            }
        }
        public int SelectFilterNumber
        {
            get
            {
                return selectFilterNumber;
            }
            set
            {
                selectFilterNumber = value;
            }
        }

        /// <summary>
        /// MinPower, MaxPower and PowerStep are stored separately. Nothing here checks that
        /// MinPower is at most MaxPower, or ties these values to TransmitPowerValues.
        /// </summary>
        public int MinPower
        {
            get
            {
                return minPower;
            }
            set
            {
                minPower = value;
            }
        }
        public int MaxPower
        {
            get
            {
                return maxPower;
            }
            set
            {
                maxPower = value;
            }
        }
        public int PowerStep
        {
            get
            {
                return powerStep;
            }
            set
            {
                powerStep = value;
            }
        }


        /// <summary>
        /// The getter returns the stored array itself, and the setter keeps the caller's reference.
        /// Changing elements of that array is therefore visible through this property. It is null
        /// until set.
        /// </summary>
        public int[] TransmitPowerValues
        {
            get
            {
                return transmitPowerValues;
            }
            set
            {
                transmitPowerValues = value;
            }
        }


    }
}
