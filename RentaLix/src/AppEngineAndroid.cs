/*
 * Wraps an RFID reader SDK for an Android app. It finds readers, connects to one, configures it,
 * runs inventory and tag locationing, and turns the SDK's callbacks into C# events. The
 * constructor opens the SDK over the serial service transport and registers for reader appear and
 * disappear callbacks. RfidGetAvailableReaderList fills the device list, and RfidConnectReader
 * picks a device from it by hash code, connects, and subscribes this object so that
 * EventReadNotify and EventStatusNotify raise the events. The hash code of the chosen device is
 * the reader id sent with every event. Several configuration methods use connectedReader without a
 * null check, so they need a successful connect first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Widget;
using Com.Zebra.Rfid.Api3;
using Java.Lang;
using Double = System.Double;
using Exception = System.Exception;

namespace RentaLix
{
    /// <summary>
    /// Derives from Java.Lang.Object so it can be handed to the Java-bound SDK as a listener. It
    /// implements both the reader-level handler (devices appearing and disappearing) and the
    /// per-reader events listener (tag reads and status events).
    /// </summary>
    public class AppEngineAndroid: Java.Lang.Object, Com.Zebra.Rfid.Api3.Readers.IRFIDReaderEventHandler, Com.Zebra.Rfid.Api3.IRfidEventsListener
    {
        #region Event callback handler declaration
        internal delegate void ReaderHasAppearedEventHandler(Reader readerInfo);

        /// <summary>
        /// In this and the following delegates, the int reader id is the GetHashCode of the SDK
        /// ReaderDevice, the same value that RfidConnectReader matches its id argument against.
        /// </summary>
        internal delegate void ReaderHasDisappearedEventHandler(int readerID);

        internal delegate void RfidReaderDisconnectedEventHandler(int readerId);

        internal delegate void ProximityNotifyEventHandler(int readerID, int proximityPercent);

        internal delegate void CommunicationSessionEstablishedEventHandler(Reader readerInfo );

        internal delegate void ReaderHasNotifyEventHandler(int readerID, TagData tagData);

        internal delegate void OperationStarEventtHandler(int readerID, EventStatus eventStatus);

        internal delegate void OperationStopEventHandler(int readerID, EventStatus eventStatus);

        internal delegate void OperationBatchmodeEventHandler(int readerID, EventStatus eventStatus);

        /// <summary>
        /// The summary argument is built by OperationEndSummaryEvent.CreateFromEndSummaryReport
        /// from the raw SDK status event before the handler is queued.
        /// </summary>
        internal delegate void EndSummaryEventHandler(int readerID, EventStatus eventStatus, OperationEndSummaryEvent endSummary);
    
        internal delegate void TriggerNotifyEventHandler(int readerID, TriggerType triggerType);
        #endregion Event callback handler declaration

        #region Event callback  declaration

        //Reader has detected  ready to use event
        internal event ReaderHasAppearedEventHandler ReaderHasAppearedEvent;

        //Disappear the reader event subscription
        internal event ReaderHasDisappearedEventHandler ReaderHasDisappearedEvent;
 
        //Reader has disconnected from host  event subscription
        internal event RfidReaderDisconnectedEventHandler ReaderDisconnectedEvent;

        //the location information event subscription
        internal event ProximityNotifyEventHandler ProximityNotifyEvent;

        //Communication among devices is established event subscription
        internal event CommunicationSessionEstablishedEventHandler ReaderConnectedEvent;

        //Tag read event subscription
        internal event ReaderHasNotifyEventHandler ReaderHasNotifyEvent;

        //Scan event subscription
        internal event TriggerNotifyEventHandler TriggerNotifyEvent;

        //Inventory start event subscription
        internal event OperationStarEventtHandler OperationStartEvent;

        //Inventory stop event subscription
        internal event OperationStopEventHandler OperationStopEvent;

        // BatchMode event Subscription
        internal event OperationBatchmodeEventHandler OperationBatchmodeEvent;

        //End Summary Event subscription
        internal event EndSummaryEventHandler OperationEndSummaryEvent;


        #endregion Event callback  declaration
        
        #region internal variable declaraton
        /// <summary>
        /// SDK entry point. The constructor creates it with the serial service transport,
        /// RfidGetAvailableReaderList replaces it with a Bluetooth one when listing fails, and
        /// DeInitReader disposes it and sets it to null.
        /// </summary>
        private Com.Zebra.Rfid.Api3.Readers readers;
        /// <summary>
        /// Raw device list from the SDK. RFIDReaderAppeared and RFIDReaderDisappeared iterate it
        /// and edit it in place, so they expect RfidGetAvailableReaderList to have set it first.
        /// </summary>
        private IList<ReaderDevice> availableReaders;
        /// <summary>
        /// Candidate device for RfidConnectReader. It is reset to null before each search, so a
        /// failed match leaves it null and skips the connect.
        /// </summary>
        private RFIDReader readerToConnect;
        /// <summary>
        /// Set only after IsConnected is confirmed, and cleared by RfidDisconnectReader. Most
        /// methods below act on this reader.
        /// </summary>
        private RFIDReader connectedReader;
        private List<RegionInfo> supportedRegions;
        /// <summary>
        /// Wrapper list handed to callers. It is cleared and rebuilt on each successful listing,
        /// and kept in step with appear and disappear callbacks.
        /// </summary>
        List<Reader> availableReaderList = new List<Reader>();
        /// <summary>
        /// Device last matched by RfidConnectReader. Its hash code is the reader id passed with
        /// every event raised here. Disconnecting does not clear it.
        /// </summary>
        private ReaderDevice readerDevice;
        /// <summary>
        /// Static, so it is shared by every instance. It is set when a batch-mode status arrives or
        /// when connecting reports batch mode in progress. RfidConnectReader waits on it for up to
        /// WaitTimeForBatchMode milliseconds.
        /// </summary>
        private static AutoResetEvent autoResetEventBatchMode = new AutoResetEvent(false);
         int NumberOfTagsReceive = 100;
         /// <summary>
         /// Timeout in milliseconds for the batch-mode wait in RfidConnectReader. A value of 1000
         /// blocks the connect for at most one second.
         /// </summary>
         int WaitTimeForBatchMode = 1000;
         /// <summary>
         /// Antenna whose singulation control is read and written by GetSingulationConfiguration
         /// and SetSingulationConfiguration.
         /// </summary>
         int DefaultAntennaId = 1;
        #endregion

        #region functional methods
        internal AppEngineAndroid()
        {
            // Opens the SDK over the serial service transport first. RfidGetAvailableReaderList
            // switches to Bluetooth only if listing over this transport throws.
            readers = new Com.Zebra.Rfid.Api3.Readers(Application.Context, ENUM_TRANSPORT.ServiceSerial);
            // Attach is static and registers this object to receive the RFIDReaderAppeared and
            // RFIDReaderDisappeared callbacks.
            Com.Zebra.Rfid.Api3.Readers.Attach(this);
        }

        /// <summary>
        /// Returns the string "Success" or "Failure" rather than throwing. Any exception is logged
        /// and reported as "Failure".
        /// </summary>
        public string DeInitReader() //Called from unity to De initialize
        {
            try
            {
                // Deattach runs before Dispose, so the reader callbacks are unregistered before
                // the SDK object they come from is released.
                Com.Zebra.Rfid.Api3.Readers.Deattach(this); //Unsubscribe For Reader Events
                if (readers != null)
                {
                    readers.Dispose();
                    readers = null;
                }
                string result = "Success";
                return result;//De  initialization is successfull 
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Rfid Exception:" + ex);
            }
            return "Failure";
        }
        /// <summary>
        /// Returns the shared availableReaderList itself, not a new list. Callers therefore see
        /// later appear and disappear edits to it.
        /// </summary>
        internal List<Reader> RfidGetAvailableReaderList()
        {
            Exception exception = null;
            try
            {
                if (readers != null)
                {
                    availableReaders = readers.AvailableRFIDReaderList; //Fetch Avaialble Reader List
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                System.Console.WriteLine("Rfid Exception:" + ex);
            }
            // Any exception while listing over the current transport disposes that SDK object and
            // retries once over Bluetooth. If that retry also fails, the exception is logged and
            // rethrown to the caller.
            if (exception != null)
            {
                readers.Dispose();
                readers = null ;
                if (readers == null)
                {
                    System.Console.WriteLine($"Switching to ENUM_TRANSPORT.Bluetooth");
                    try
                    {
                        readers = new Com.Zebra.Rfid.Api3.Readers(Application.Context, ENUM_TRANSPORT.Bluetooth);
                        availableReaders = readers.AvailableRFIDReaderList;
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine("Rfid Exception:" + ex.Message);
                        throw;
                    }

                }
            }
            // If availableReaders is still null, the list is returned with whatever it held from
            // an earlier call.
            if (availableReaders != null)
            {
                availableReaderList.Clear();
                foreach (ReaderDevice readerDevice in availableReaders)
                {
                    // This local named readers hides the field of the same name. Each Reader wraps
                    // one device together with this engine.
                    Reader readers = new Reader(readerDevice, this);
                    availableReaderList.Add(readers);
                }
            }

            return availableReaderList;
        }
        /// <summary>
        /// Returns "Success" only when the matched reader reports IsConnected. A connection that
        /// succeeds but fails with region not configured still returns "Success".
        /// </summary>
        internal string RfidConnectReader(int id)
        {
            OperationFailureException operationFailureException = null;
            try
            {
                
                // Disconnects any current reader first, so at most one reader is connected. Its
                // return string is ignored.
                RfidDisconnectReader();
                readerToConnect = null;
                if (availableReaders != null)
                {
                    foreach (ReaderDevice reader in availableReaders)
                    {
                        // The id must equal GetHashCode of one of availableReaders. The first
                        // match wins, and its device becomes readerDevice, the source of event
                        // ids.
                        if (reader.GetHashCode().Equals(id))
                        {
                            readerDevice = reader;
                            readerToConnect = reader.RFIDReader;
                            System.Console.WriteLine("Reader ID: " + reader.Name);
                            break;
                        }
                    }
                    // When no device matched, readerToConnect is null and no connect is attempted.
                    readerToConnect?.Connect();
                }
              
            }
            catch (InvalidUsageException ex)
            {
                System.Console.WriteLine("Rfid Exception:" + ex);
            }
            catch (OperationFailureException ex)
            {
                // An OperationFailureException is kept rather than treated as fatal. The reader is
                // checked for IsConnected below, and the failure's result code then decides the
                // extra handling.
                System.Console.WriteLine("Rfid Exception:" + ex);
                operationFailureException = ex;
            }
            if (readerToConnect != null)
            {
                if (readerToConnect.IsConnected)
                {
                    connectedReader = readerToConnect;
                    System.Console.WriteLine("Connection: Success");
                    // Raises ReaderConnectedEvent on this thread before subscribing for reader
                    // events.
                    RfidReaderConnected();
                    try
                    {
                        RfidSubscribeForEvents(); //Subscribe For Reader Events
                        if (autoResetEventBatchMode != null)
                        {
                            // Blocks for up to WaitTimeForBatchMode ms unless the static event is
                            // already signalled, for example by a batch-mode status received
                            // earlier, in which case WaitOne returns at once and resets it.
                            autoResetEventBatchMode.WaitOne(WaitTimeForBatchMode);
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine("Rfid Exception:" + ex);
                    }
                    if (operationFailureException != null)
                    {
                        // Batch mode in progress still counts as a connection. The batch-mode
                        // event is queued on the thread pool, and the wait handle is set after the
                        // wait above, so it stays signalled for the next WaitOne.
                        if (operationFailureException.Results == RFIDResults.RfidBatchmodeInProgress)
                        {
                            System.Console.WriteLine("Rfid Batch mode is in progress");
                            var handlerOperationBatchmode = OperationBatchmodeEvent;
                            if (handlerOperationBatchmode != null)
                            {
                                Task.Run(delegate {
                                    handlerOperationBatchmode(readerDevice.GetHashCode(), EventStatus.STATUS_OPERATION_BATCHMODE);
                                });
                            }
                            autoResetEventBatchMode.Set();

                        }

                        else if (operationFailureException.Results == RFIDResults.RfidReaderRegionNotConfigured)
                        {
                            System.Console.WriteLine("Region not configured");
                        }


                    }
                    return "Success";
                }
            }
            // Reached when no device matched the id, availableReaders was null, or the reader did
            // not report IsConnected.
            return "Failure";
        }
        /// <summary>
        /// Acts only when a connected reader exists. Otherwise it returns "Failure", as it does
        /// when Disconnect throws.
        /// </summary>
        internal string RfidDisconnectReader() //Called from unity to Disconnect Reader
        {
            try
            {
                if (connectedReader != null)
                {
                    if (connectedReader.IsConnected)
                    {
                        connectedReader.Disconnect();
                        // Raises ReaderDisconnectedEvent, with the readerDevice hash code, before
                        // connectedReader is cleared.
                        RfidReaderDisconnected();
                      
                        connectedReader = null;
                        System.Console.WriteLine($"Disconnected: Success");
                        return "Success";//Reader disconnection is successfull 
                    }
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Rfid Exception:" + ex);
            }
            return "Failure";
        }
        /// <summary>
        /// Returns null when no reader is connected. Otherwise it returns the Version string from
        /// the connected reader's VersionInfo.
        /// </summary>
        internal string RfidGetSdkVersion() //called from unity to fetch SDK version
        {
            string strSDKVersion = null;
            if (connectedReader != null)
            {
                VersionInfo reader = connectedReader.VersionInfo();
                strSDKVersion = reader.Version;
            }
            return strSDKVersion;
        }
        /// <summary>
        /// Starts locationing for one tag id. Proximity results then arrive through EventReadNotify
        /// as tag data carrying location info, and go out as ProximityNotifyEvent. Only
        /// InvalidUsageException is caught and logged.
        /// </summary>
        internal void StartTagLocationing(string tagId)
        {
            try
            {

                connectedReader.Actions.TagLocationing.Perform(tagId, null, null);
            }
            catch (InvalidUsageException e)
            {
                System.Console.WriteLine("Rfid Exception Tag Locationing :" + e);
            }
        }
        /// <summary>
        /// Ends the locationing started by StartTagLocationing. Only InvalidUsageException is
        /// caught here.
        /// </summary>
        internal void StopTagLocationing()
        {
            try
            {
                connectedReader.Actions.TagLocationing.Stop();
            }
            catch (InvalidUsageException e)
            {
                System.Console.WriteLine("Rfid Exception Tag Locationing :" + e);
            }

        }
        /// <summary>
        /// Reads the singulation control of antenna DefaultAntennaId. An InvalidUsageException is
        /// logged and rethrown, a pattern the configuration getters and setters below follow too.
        /// </summary>
        internal Com.Zebra.Rfid.Api3.Antennas.SingulationControl GetSingulationConfiguration()
        {
            Com.Zebra.Rfid.Api3.Antennas.SingulationControl singulationConfig = null;
            try
            {
                singulationConfig = connectedReader.Config.Antennas.GetSingulationControl(DefaultAntennaId);
            }
            catch (InvalidUsageException ex)
            {
                System.Console.WriteLine("Rfid Exception Get SingulationConfiguration :" + ex);
                throw;
            }
            return singulationConfig;
        }
       
        /// <summary>
        /// Writes the given singulation control to antenna DefaultAntennaId only.
        /// </summary>
        internal void SetSingulationConfiguration(Com.Zebra.Rfid.Api3.Antennas.SingulationControl singulationConfig)
        {
            try
            {
                connectedReader.Config.Antennas.SetSingulationControl(DefaultAntennaId, singulationConfig);
            }
            catch (InvalidUsageException ex)
            {
                System.Console.WriteLine("Rfid Exception Set SingulationConfiguration :" + ex);
                throw;
            }
        }
        
        /// <summary>
        /// Returns the connected reader's current batch mode setting.
        /// </summary>
        internal BATCH_MODE GetBatchMode()
        {
            BATCH_MODE batchmodeconfig = null;
            try
            {
                batchmodeconfig = connectedReader.Config.BatchModeConfig;
            }
            catch (InvalidUsageException ex)
            {
                System.Console.WriteLine("Rfid Exception Get BatchMode :" + ex);
                throw;
            }
            return batchmodeconfig;
        }
        
        /// <summary>
        /// Applies a batch mode setting. Batch activity is later reported through the batch-mode
        /// status event in EventStatusNotify.
        /// </summary>
        internal void SetBatchMode(BATCH_MODE batchmodeconfig)
        {
            try
            {
                connectedReader.Config.SetBatchMode(batchmodeconfig);
            }
            catch (InvalidUsageException ex)
            {
                System.Console.WriteLine("Rfid Exception Set BatchMode :" + ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the reader's current unique tag report setting.
        /// </summary>
        internal UNIQUE_TAG_REPORT_SETTING GetUniqueTagReport()
        {
            UNIQUE_TAG_REPORT_SETTING UniqueTagReportResult = null;
            try
            {
                UniqueTagReportResult = connectedReader.Config.UniqueTagReport;
            }
            catch (InvalidUsageException ex)
            {
                System.Console.WriteLine("Rfid Exception Get UniqueTagReport :" + ex);
                throw;
            }
            return UniqueTagReportResult;
        }
        
        /// <summary>
        /// Turns unique tag reporting on or off on the connected reader.
        /// </summary>
        internal void SetUniqueTagReport(bool uniqueTagReport)
        {
            try
            {
                connectedReader.Config.SetUniqueTagReport(uniqueTagReport);
            }
            catch (InvalidUsageException ex)
            {
                System.Console.WriteLine("Rfid Exception Set UniqueTagReport :" + ex);
                throw;
            }
        }
        
        /// <summary>
        /// Returns a new TriggerInfo in which only StartTrigger is filled from the reader.
        /// StopTrigger is left as TriggerInfo's constructor sets it.
        /// </summary>
        internal TriggerInfo GetStartTriggerConfiguration()
        {
            TriggerInfo getTriggerConfiguration = new TriggerInfo();
            try
            {
                getTriggerConfiguration.StartTrigger = connectedReader.Config.StartTrigger;
            }
            catch (InvalidUsageException ex)
            {
                System.Console.WriteLine("Rfid Exception Get Start Trigger Configuration :" + ex);
                throw;
            }
            return getTriggerConfiguration;
        }
        /// <summary>
        /// Copies only triggerInfo.StartTrigger to the reader. Any stop trigger in the argument is
        /// ignored here.
        /// </summary>
        internal void SetStartTriggerConfiguration(TriggerInfo triggerInfo)
        {
           
            try
            {
                connectedReader.Config.StartTrigger=triggerInfo.StartTrigger;
            }
            catch (InvalidUsageException ex)
            {
                System.Console.WriteLine("Rfid Exception Set Start Trigger Configuration :" + ex);
                throw;
            }
        }

        /// <summary>
        /// Returns a new TriggerInfo in which only StopTrigger is filled from the reader.
        /// </summary>
        internal TriggerInfo GetStopTriggerConfiguration()
        {
            TriggerInfo getTriggerConfiguration = new TriggerInfo();
            try
            {
                getTriggerConfiguration.StopTrigger = connectedReader.Config.StopTrigger;
                
            }
            catch (InvalidUsageException ex)
            {
                System.Console.WriteLine("Rfid Exception Get Stop Trigger Configuration :" + ex);
                throw;
            }
            return getTriggerConfiguration;
        }

        /// <summary>
        /// Copies only triggerInfo.StopTrigger to the reader.
        /// </summary>
        internal void SetStopTriggerConfiguration(TriggerInfo triggerInfo)
        {

            try
            {
                connectedReader.Config.StopTrigger = triggerInfo.StopTrigger;
            }
            catch (InvalidUsageException ex)
            {
                System.Console.WriteLine("Rfid Exception Set Stop Trigger Configuration :" + ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the BatchedTags action flag from the connected reader. An InvalidUsageException
        /// from it is logged and rethrown.
        /// </summary>
        internal void GetBatchData()
        {
            try
            {
                bool isBatchData = connectedReader.Actions.BatchedTags;
            }
            catch (InvalidUsageException ex)
            {
                System.Console.WriteLine("Rfid Exception Set Stop Trigger Configuration :" + ex);
                throw;
            }
        }
        /// <summary>
        /// Calls PurgeTags on the connected reader's actions. An InvalidUsageException is logged
        /// and rethrown.
        /// </summary>
        internal void PurgeTags()
        {
            try
            {
                connectedReader.Actions.PurgeTags();
            }
            catch (InvalidUsageException ex)
            {
                System.Console.WriteLine("Rfid Exception Set Stop Trigger Configuration :" + ex);
                throw;
            }
        }
        
        /// <summary>
        /// Starts inventory. Tags then arrive through EventReadNotify as ReaderHasNotifyEvent, and
        /// the start is confirmed by OperationStartEvent.
        /// </summary>
        internal string RfidStartInventory() //Called from unity to Start Inventory
        {
            OperationFailureException operationFailureException = null;
            string sStatus ="Success";
            try
            {
                if (connectedReader != null)
                {
                    if (connectedReader.IsConnected)
                    {
                        connectedReader.Actions.Inventory.Perform();
                    }
                    else
                    {
                        // Returns "Failure" without a connected reader. If the reader is connected
                        // and Perform fails with batch mode in progress, the result is "Success";
                        // any other OperationFailureException gives "Failure".
                        sStatus = "Failure";
                    }
                }
                else
                {
                    sStatus = "Failure";
                }

            }
            catch (OperationFailureException ex)
            {
                System.Console.WriteLine("Rfid Exception:" + ex);
                operationFailureException = ex;
            }
            catch(Exception ex)
            {
                // Any other exception returns its Message in place of "Success" or "Failure", so
                // callers must accept strings other than those two.
                sStatus = ex.Message;
                System.Console.WriteLine("Rfid Exception:" + sStatus);
            }
            if (operationFailureException!=null)
            {
                if (operationFailureException.Results == RFIDResults.RfidBatchmodeInProgress)
                {
                    System.Console.WriteLine("Rfid Batch mode is in progress");
                    sStatus = "Success";
                }
                else
                {
                    sStatus = "Failure";
                }
            }
            return sStatus;
        }
        /// <summary>
        /// Mirrors RfidStartInventory, with Stop in place of Perform. The stop is confirmed by
        /// OperationStopEvent from EventStatusNotify.
        /// </summary>
        internal string RfidStopInventory() //Called from unity to Stop Inventory
        {
            OperationFailureException operationFailureException = null;
            string sStatus = "Success";
            try
            {
                if (connectedReader != null)
                {
                    if (connectedReader.IsConnected)
                    {
                        connectedReader.Actions.Inventory.Stop();
                    }
                    else
                    {
                        sStatus = "Failure";
                    }
                }
                else
                {
                    sStatus = "Failure";
                }

            }
            catch (OperationFailureException ex)
            {
                System.Console.WriteLine("Rfid Exception:" + ex);
                operationFailureException = ex;
            }
            catch (Exception ex)
            {
                sStatus = ex.Message;
                System.Console.WriteLine("Rfid Exception:" + sStatus);
            }
            if (operationFailureException != null)
            {
                if (operationFailureException.Results == RFIDResults.RfidBatchmodeInProgress)
                {
                    System.Console.WriteLine("Rfid Batch mode is in progress");
                    sStatus = "Success";
                }
                else
                {
                    sStatus = "Failure";
                }
            }
            return sStatus;
        }
        internal List<RegionInfo> GetSupportedRegions()
        {
            // A new list replaces the field on each call, so an unconnected reader yields an empty
            // list rather than null.
            supportedRegions = new List<RegionInfo>();
            Com.Zebra.Rfid.Api3.ReaderCapabilities readerCap = null;
            try
            {
                if (connectedReader != null)
                {
                    if (connectedReader.IsConnected)
                    {
                        readerCap =  connectedReader.ReaderCapabilities;
                    }

                    if (readerCap != null)
                    {
                        // SupportedRegions is a Java-style list with Length() and
                        // GetRegionInfo(i), so it is walked by index. Each entry is added in the
                        // reader's order.
                        for (int i = 0; i < readerCap.SupportedRegions.Length(); i++)
                        {
                            supportedRegions.Add(readerCap.SupportedRegions.GetRegionInfo(i));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Rfid Exception:" + ex.Message);
                throw;
            }
          
            return supportedRegions;
        }
        /// <summary>
        /// Returns null when no reader is connected or no supported region has this code. Otherwise
        /// it looks up the first matching region and returns the reader's configuration view of it.
        /// </summary>
        internal RegionInfo GetRegionInfo(string  regionCode)
        {
          Com.Zebra.Rfid.Api3.ReaderCapabilities readerCap = null;
            RegionInfo regionInfo;
            
            RegionInfo regulatoryConfigregionInfo=null;
            try
            {
                if (connectedReader != null)
                {
                    if (connectedReader.IsConnected)
                    {
                        readerCap = connectedReader.ReaderCapabilities;
                    }

                    if (readerCap != null)
                    {
                        for (int i = 0; i < readerCap.SupportedRegions.Length(); i++)
                        {
                            // Uses a case-sensitive string Equals, so the code must match the
                            // reader's RegionCode exactly.
                            if (regionCode.Equals(readerCap.SupportedRegions.GetRegionInfo(i).RegionCode))
                            {
                                regionInfo = readerCap.SupportedRegions.GetRegionInfo(i);
                                // The region entry from the capability list is passed to
                                // Config.GetRegionInfo, and that result, not the capability entry,
                                // is what the method returns.
                                regulatoryConfigregionInfo = connectedReader.Config.GetRegionInfo(regionInfo);
                                break;
                            }
                         
                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Rfid Exception:" + ex.Message);
                throw;
            }
            
            return regulatoryConfigregionInfo;
        }
        /// <summary>
        /// Returns "Success" only after the configuration is written to a connected reader. It
        /// returns "Failure" when no reader is connected or on any exception, which is logged
        /// rather than rethrown.
        /// </summary>
        internal string SetRegulatoryConfig(Com.Zebra.Rfid.Api3.RegulatoryConfig config)
        {
            OperationFailureException operationFailureException = null;
            string resp="Failure";
            try
            {
                if (connectedReader != null)
                {
                    if (connectedReader.IsConnected)
                    {
                        // Starts from the reader's current regulatory configuration, so fields not
                        // copied below keep the reader's values.
                        Com.Zebra.Rfid.Api3.RegulatoryConfig regulatoryConfig = connectedReader.Config.RegulatoryConfig;
                        regulatoryConfig.Region = config.Region;
                        // Hopping is always turned on, whatever the argument holds. Only Region
                        // and the enabled channels are taken from config.
                        regulatoryConfig.SetIsHoppingOn(true);
                        regulatoryConfig.SetEnabledChannels(config.GetEnabledchannels());
                        // Assigning the property back is what sends the changed configuration to
                        // the reader.
                        connectedReader.Config.RegulatoryConfig = regulatoryConfig; //Setting Regulatory Config
                      
                        resp = "Success";

                    }
                }

            }
            catch (OperationFailureException ex)
            {
                System.Console.WriteLine("Rfid SetRegulatoryConfig:" + ex.Message);
                operationFailureException = ex;
            }
            catch (Exception ex)
            {
                
                System.Console.WriteLine("Rfid Exception SetRegulatoryConfig :" + ex.Message);
            }
            // An OperationFailureException is reported as "Failure", as other exceptions are.
            if (operationFailureException != null)
            {
                resp = "Failure";
            }
            
            return resp;
        }
        /// <summary>
        /// Returns null when no reader is connected. Exceptions are logged and rethrown.
        /// </summary>
        internal  Com.Zebra.Rfid.Api3.RegulatoryConfig GetRegulatoryConfig()
        {
            Com.Zebra.Rfid.Api3.RegulatoryConfig regulatoryConfig = null;
            try
            {
                if (connectedReader != null)
                {
                    if (connectedReader.IsConnected)
                    {
                        regulatoryConfig = connectedReader.Config.RegulatoryConfig; //Fetch Region Info
                
                    }
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Rfid Exception:" + ex.Message);
                throw;
            }
            return regulatoryConfig;
        }

        /// <summary>
        /// Returns the connected reader's capabilities, or null when no reader is connected.
        /// </summary>
        internal Com.Zebra.Rfid.Api3.ReaderCapabilities GetReaderCapabilities()
        {
            Com.Zebra.Rfid.Api3.ReaderCapabilities readerCap = null;
            try
            {
                if (connectedReader != null)
                {
                    if (connectedReader.IsConnected)
                    {
                        readerCap = connectedReader.ReaderCapabilities;
                       
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Rfid Exception:" + ex.Message);
                throw;
            }
            return readerCap;
        }

        /// <summary>
        /// Returns the tag storage settings, or null when no reader is connected.
        /// </summary>
        internal TagStorageSettings GetTagReportConfiguration()
        {
            TagStorageSettings tagReportConfig = null;
            try
            {
                if (connectedReader != null)
                {
                    if (connectedReader.IsConnected)
                    {
                        tagReportConfig = connectedReader.Config.TagStorageSettings;
                    }
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Rfid Exception:" + ex.Message);
                throw;
            }
            return tagReportConfig;
        }
        /// <summary>
        /// Does nothing when no reader is connected. The caller gets no signal that nothing was
        /// written.
        /// </summary>
        internal void SetTagReportConfiguration(TagStorageSettings tagReportConfig)
        {
           
            try
            {
                if (connectedReader != null)
                {
                    if (connectedReader.IsConnected)
                    {
                        connectedReader.Config.TagStorageSettings = tagReportConfig;
                      
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Rfid Exception:" + ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Passes the attribute straight to the connected reader's configuration. Exceptions are
        /// logged and rethrown.
        /// </summary>
        internal void SetAttribute(SetAttribute setAttribute)
        {
            try
            {
                connectedReader.Config.SetAttribute(setAttribute);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Rfid Exception:" + ex.Message);
                throw;
            }
        }
        #endregion functional methods


        #region SDK  interface implementation
        //Reader Appeared Event Notification
        public void RFIDReaderAppeared(ReaderDevice readerDevice)
        {
            ReaderDevice readerDeviceTemp = null;
            // A device counts as already known when its RFIDReader equals that of a listed device.
            // Only unknown devices are appended and announced.
            foreach (ReaderDevice reader in availableReaders)
            {
                if (reader.RFIDReader.Equals(readerDevice.RFIDReader))
                {
                    readerDeviceTemp = readerDevice;
                }
            }
            if (readerDeviceTemp == null)
            {

                // The device is added to both lists, so callers holding availableReaderList see it
                // without listing again.
                availableReaders.Add(readerDevice);
                Reader reader = new Reader(readerDevice, this);
                availableReaderList.Add(reader);
                var handlerReaderAppeared = ReaderHasAppearedEvent;

                if (handlerReaderAppeared != null)
                {
                    // Unlike the status events, ReaderHasAppearedEvent is raised synchronously on
                    // the SDK callback thread.
                    handlerReaderAppeared(reader);
                }
            }
        }
        //Reader Disappeared Event Notification
        public void RFIDReaderDisappeared(ReaderDevice readerDevice)
        {
            ReaderDevice readerDeviceTemp = null;
            foreach (ReaderDevice reader in availableReaders)
            {
                // A device is matched by its RFIDReader. The incoming device, not the listed one,
                // is kept for removal.
                if (reader.RFIDReader.Equals(readerDevice.RFIDReader))
                {
                    readerDeviceTemp = readerDevice;
                }
            }
            if (readerDeviceTemp != null)
            {
                availableReaders.Remove(readerDeviceTemp);
                Reader reader = new Reader(readerDeviceTemp, this);
                // Removal from availableReaderList goes through Reader's equality with a newly
                // built wrapper for the same device.
                availableReaderList.Remove(reader);
                var handlerReaderDisappeared = ReaderHasDisappearedEvent;
                if (handlerReaderDisappeared != null)
                {
                    // The id sent is the hash code of the incoming device, which connect and the
                    // other events also use as the reader id.
                    handlerReaderDisappeared(readerDevice.GetHashCode());
                }
            }
            
           
        }
        //Broadcast when Reader Disconnects its Host
        public void ReaderDisconnected()
        {
            // Raised from EventStatusNotify when the reader reports a disconnection. It sends the
            // same event and id as RfidReaderDisconnected, and is skipped if no device was ever
            // matched.
            if (readerDevice != null)
            {
                var handlerReaderDisconnectedEvent = ReaderDisconnectedEvent;
                if (handlerReaderDisconnectedEvent != null)
                {
                    handlerReaderDisconnectedEvent(readerDevice.GetHashCode());

                }
            }
            
        }

        //Broadcast When Reader Connects its Host 
        public void RfidReaderConnected()
        {
            // Called by RfidConnectReader once IsConnected holds. It raises ReaderConnectedEvent
            // synchronously with a new Reader wrapper for readerDevice.
            if (readerDevice != null)
            {
               
                Reader reader = new Reader(readerDevice, this);
                var handlerReaderConnectedEvent = ReaderConnectedEvent;
                if (handlerReaderConnectedEvent != null)
                {
                    handlerReaderConnectedEvent(reader);

                }
            }
        }

        //Broadcast when Reader Disconnects its Host
        public void RfidReaderDisconnected()
        {
            // Called by RfidDisconnectReader after a requested disconnect. It raises
            // ReaderDisconnectedEvent with the readerDevice hash code.
            if (readerDevice != null)
            {
                var handlerReaderDisconnectedEvent = ReaderDisconnectedEvent;
                if (handlerReaderDisconnectedEvent != null)
                {
                    handlerReaderDisconnectedEvent(readerDevice.GetHashCode());

                }
            }
           
        }
        //Subscribe for events of the connected reader
        public void RfidSubscribeForEvents()
        {
          
                // Runs only for a connected reader. It registers this object and enables each
                // status type that EventStatusNotify handles, plus tag reads.
                if (connectedReader != null)
                {
                    if (connectedReader.IsConnected)
                    {
                        connectedReader.Events.AddEventsListener(this);                             // Subscribe for callbacks from Reader.
                        connectedReader.Events.SetReaderDisconnectEvent(true);
                        connectedReader.Events.SetTagReadEvent(true);
                        connectedReader.Events.SetHandheldEvent(true);
                        // Attaching tag data to read events lets EventReadNotify take the tag
                        // straight from ReadEventData.TagData.
                        connectedReader.Events.SetAttachTagDataWithReadEvent(true);
                        connectedReader.Events.SetBatchModeEvent(true);
                        connectedReader.Events.SetInventoryStartEvent(true);
                        connectedReader.Events.SetInventoryStopEvent(true);
                        connectedReader.Events.SetOperationEndSummaryEvent(true);
                        // Puts the handheld trigger into RFID mode. With the handheld event
                        // enabled above, presses and releases reach EventStatusNotify.
                        connectedReader.Config.SetTriggerMode(ENUM_TRIGGER_MODE.RfidMode, true);
                       
                    }
                }
        }

        //The interface to be implemented as an event to receive tag data reported by the reader, and at the moment this is the only way to read tag data from the SDK
        public void EventReadNotify(RfidReadEvents readEvents)
        {

            // A tag without location info is an inventory read and goes out as
            // ReaderHasNotifyEvent. A tag with location info comes from locationing and goes out
            // as ProximityNotifyEvent with its relative distance.
            if (!readEvents.ReadEventData.TagData.IsContainsLocationInfo)
            {

                var handlerRead = ReaderHasNotifyEvent;
                //To Achieve Fast Reader 
                TagData readTagData = new TagData(readEvents.ReadEventData.TagData);
                // The handler and tag are captured before queueing, and the handler runs on the
                // thread pool, so this SDK callback returns without waiting for subscribers.
                ThreadPool.QueueUserWorkItem(delegate
                {
                    handlerRead?.Invoke(readerDevice.GetHashCode(), readTagData);
                });
            }
            else
            {
                // RelativeDistance is read on the callback thread, and only the int reaches the
                // queued handler as proximityPercent.
                int distance = readEvents.ReadEventData.TagData.LocationInfo.RelativeDistance;
                var handler = ProximityNotifyEvent;
                if (handler != null)
                {
                    ThreadPool.QueueUserWorkItem(delegate
                    {
                        handler?.Invoke(readerDevice.GetHashCode(), distance);
                    });
                    
                }
            }
            
            
        }

        //Reader Status notification interface events 
        public void EventStatusNotify(RfidStatusEvents rfidStatusEvents)
        {
            // Each branch below sets eventStatus before its Task.Run, and nothing changes it
            // afterwards in this call, so each queued handler sees its branch's value.
            EventStatus eventStatus = EventStatus.STATUS_OPERATION_START;
            // Disconnection is tested on its own, before the else-if chain, and raises
            // ReaderDisconnectedEvent synchronously.
            if (rfidStatusEvents.StatusEventData.StatusEventType == STATUS_EVENT_TYPE.DisconnectionEvent)
            {
                ReaderDisconnected();
            }

            if (rfidStatusEvents.StatusEventData.StatusEventType ==
                                 STATUS_EVENT_TYPE.BatchModeEvent)
            {
                eventStatus = EventStatus.STATUS_OPERATION_BATCHMODE;
                var handlerOperationBatchmode = OperationBatchmodeEvent;
                if (handlerOperationBatchmode != null)
                {
                    Task.Run(delegate
               {
                   handlerOperationBatchmode(readerDevice.GetHashCode(), eventStatus);
               });
                }
                // Signals the wait handle whether or not a handler exists, which lets a
                // RfidConnectReader blocked in WaitOne continue early.
                autoResetEventBatchMode.Set();
            }
            else if (rfidStatusEvents.StatusEventData.StatusEventType ==
                          STATUS_EVENT_TYPE.InventoryStartEvent)
            {
                eventStatus = EventStatus.STATUS_OPERATION_START;
                var operationstarthandler = OperationStartEvent;
                if (operationstarthandler != null)
                {
                 
                  
                        Task.Run(delegate
                   {
                       operationstarthandler(readerDevice.GetHashCode(), eventStatus);
                   });
                 
                   
                }

            }
            else if (rfidStatusEvents.StatusEventData.StatusEventType ==
                                STATUS_EVENT_TYPE.HandheldTriggerEvent)
            {
                // Press and release are tested separately and map to TRIGGERTYPE_PRESS and
                // TRIGGERTYPE_RELEASE. Other handheld event types raise nothing.
                if (rfidStatusEvents.StatusEventData.HandheldTriggerEventData.HandheldEvent ==
                                    HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerPressed)
                {
                    var handler = TriggerNotifyEvent;
                    if (handler != null)
                    {
                
                            Task.Run(delegate
                       {
                           handler(readerDevice.GetHashCode(), TriggerType.TRIGGERTYPE_PRESS);
                       });
                      
                    }
                }
                if (rfidStatusEvents.StatusEventData.HandheldTriggerEventData.HandheldEvent ==
                            HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerReleased)
                {
                    var handler = TriggerNotifyEvent;
                    if (handler != null)
                    {
                      
                            Task.Run(delegate
                       {
                           handler(readerDevice.GetHashCode(), TriggerType.TRIGGERTYPE_RELEASE);
                       });
                     
                    }
                }
            }
            else if (rfidStatusEvents.StatusEventData.StatusEventType ==
                          STATUS_EVENT_TYPE.InventoryStopEvent)
            {
                eventStatus = EventStatus.STATUS_OPERATION_STOP;
                var operationstopHandler = OperationStopEvent;
                if (operationstopHandler != null)
                {
                  
               
                        Task.Run(delegate
                   {
                       operationstopHandler(readerDevice.GetHashCode(), eventStatus);
                   });
                 
                }

            }
            else if (rfidStatusEvents.StatusEventData.StatusEventType ==
                          STATUS_EVENT_TYPE.OperationEndSummaryEvent)
            {
                eventStatus = EventStatus.STATUS_OPERATION_END_SUMMARY;
                // The summary is built on the callback thread, before queueing, so the queued
                // handler does not read the SDK event object.
                OperationEndSummaryEvent endSummary = RentaLix.OperationEndSummaryEvent.CreateFromEndSummaryReport(rfidStatusEvents);
                var endSummaryhandler = OperationEndSummaryEvent;
                if (endSummaryhandler != null)
                {
                
                        Task.Run(delegate
                    {
                        endSummaryhandler(readerDevice.GetHashCode(), eventStatus, endSummary);
                    });
                    
                }
                
            }
        }
        #endregion SDK  interface implementation
    }
    
}
