using Com.Zebra.Rfid.Api3;

namespace RentaLix
{

    /// <summary>
    /// This class is used to perform Inventory Operations
    /// like start and stop Inventory
    /// </summary>
    public class Inventory
    {
        AppEngineAndroid appEngineAndroid;
        public Inventory(AppEngineAndroid appEngineAndroid)
        {
            this.appEngineAndroid = appEngineAndroid;
        }


            /// <summary>
            /// This API is used to start tag inventory operation
            /// </summary>
            public void Start()
            {
            // Throws with the engine's message on anything other than the exact string "Success".
            string result = null;
           result= appEngineAndroid.RfidStartInventory();
            if (!result.Equals("Success"))
            {
                throw new System.Exception(result);
            }
        }

            /// <summary>
            /// This API is used to start Inventory operation.
            /// </summary>
            /// <param name="memoryBank">memory bank which should be read</param>
            /// <param name="reportConfiguration">The Tag Report configuration which should be used.</param>
            /// <param name="accessConfiguration">The Access Configuration which should be used</param>
            public void Start(MemoryBank memoryBank, TagReportConfiguration reportConfiguration, AccessConfiguration accessConfiguration)
            {

            }

        /// <summary>
        /// This API stops tag Inventory operation.
        /// </summary>
        public void Stop()
        {
           string result=null;
           // Reports failure the same way as Start.
           result= appEngineAndroid.RfidStopInventory();
            if (!result.Equals("Success"))
            {
                throw new System.Exception(result);
            }
        }

            /// <summary>
            /// This Method allows to retrieve tags in batch mode.
            /// </summary>
            public void GetBatchData()
            {
                appEngineAndroid.GetBatchData();
            }

            /// <summary>
            /// This method allows to purge given tags from internal array 
            /// and optionally from the reader memory.
            /// </summary>
            public void PurgeData()
            {
                appEngineAndroid.PurgeTags();
            }
        }
}
