/*
 * Wraps one discovered RFID reader around an AppEngineAndroid instance that it shares with the
 * Actions, Configuration and RegionInformation objects it creates. The constructor subscribes to
 * five of the engine's events, and each handler re-raises a matching event of this class without
 * the reader ID. Connect, Disconnect and DeInit forward to the engine and turn any reply other
 * than the success string into an exception. Capabilities and supported regions are queried from
 * the engine on first read and then cached. Connect clears a flag, so the next operation
 * end-summary event rebuilds Actions and Configuration before subscribers see that event.
 */
using Com.Zebra.Rfid.Api3;
using System;
using System.Collections.Generic;

namespace RentaLix
{
    public class Reader
    {
        private int model;
        private string name;
        private int connectionType;
        /// <summary>
        /// Set in the constructor from the device object's hash code; Connect passes it to
        /// RfidConnectReader as the reader identifier.
        /// </summary>
        private int id;
        private bool isActive;
        private string password;
        private int port;
        private int timeOut;
        private bool isCapabilitiesReceived;
        private Configuration configuration;
        private ReaderCapabilities readerCapabilities;
        /// <summary>
        /// Null until SupportedRegions is first read; afterwards it holds that list, possibly
        /// empty, and is not refreshed.
        /// </summary>
        private List<RegionInformation> supportedRegions;
        private Actions actions;
        /// <summary>
        /// False after Connect until the next operation end-summary event runs
        /// PostConnectInitialize; the handler checks it so the rebuild happens once per connection.
        /// </summary>
        private bool postConnectInitialized;
        /// <summary>
        /// Every engine call this class makes goes through this instance, which is also handed to
        /// each Actions, Configuration and RegionInformation created here.
        /// </summary>
        private AppEngineAndroid appEngineAndroid;
        private int index;

        #region EVENT DELEGATES
        public delegate void ProximityPercentEventHandler(int proximityPercent);

        public delegate void TriggerNotifyEventHandler(TriggerType triggerType);

        public delegate void OperationEndSummaryEventHandler(OperationEndSummaryEvent endSummary);

        public delegate void TempratureEventHandler(TemperatureEvent temperature);

        public delegate void PowerEventHandler(PowerEvent power);

        public delegate void DatabaseEventHandler(DatabaseEvent database);

        public delegate void RadioEventHandler(RadioErrorEvent radioError);

        public delegate void OperationStartEventHandler(EventStatus eventStatus);

        public delegate void OperationStopEventHandler(EventStatus eventStatus);
        #endregion

        #region EVENTS
        public event ProximityPercentEventHandler ProximityPercent;

        public event TriggerNotifyEventHandler TriggerNotify;

        public event OperationEndSummaryEventHandler OperationEndSummary;

        public event TempratureEventHandler Temprature;

        public event PowerEventHandler Power;

        public event DatabaseEventHandler Database;

        public event RadioEventHandler Radio;

        public event OperationStartEventHandler OperationStart;

        public event OperationStopEventHandler OperationStop;
        #endregion

        internal Reader(Com.Zebra.Rfid.Api3.ReaderDevice readerInfo, AppEngineAndroid sharedAppEngineAndroid)
        {
            this.name = readerInfo.Name;
            // GetHashCode of the SDK device object becomes this wrapper's Id, so two wrappers of
            // the same device object get the same Id.
            this.id = readerInfo.GetHashCode();
            this.supportedRegions = null;
            this.appEngineAndroid = sharedAppEngineAndroid;

            // Created here as well as after connecting, so the Actions and Configuration getters
            // return an object even before Connect; PostConnectInitialize later replaces both.
            this.actions = new Actions(this.appEngineAndroid);
            this.configuration = new Configuration(this.appEngineAndroid);

            // # Currently supported events by this reader.
            sharedAppEngineAndroid.ProximityNotifyEvent += new AppEngineAndroid.ProximityNotifyEventHandler(AppEngineProximityNotifyEvent);
            sharedAppEngineAndroid.OperationStartEvent += new AppEngineAndroid.OperationStarEventtHandler(AppEnginOperationStartEvent);
            sharedAppEngineAndroid.OperationStopEvent += new AppEngineAndroid.OperationStopEventHandler(AppEnginOperationStopEvent);
            sharedAppEngineAndroid.OperationEndSummaryEvent += new AppEngineAndroid.EndSummaryEventHandler(AppEnginOperationEndSummaryEvent);
            sharedAppEngineAndroid.TriggerNotifyEvent += new AppEngineAndroid.TriggerNotifyEventHandler(AppEngineTriggerNotifyEvent);
        }

        public int Model
        {
            get
            {
                return model;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public int ConnectionType
        {
            get
            {
                return connectionType;
            }
        }

        public int Id
        {
            get
            {
                return id;
            }
        }

        public bool IsActive
        {
            get
            {
                return isActive;
            }
        }

        public Configuration Configuration
        {
            get
            {
                // Guard against a missing Configuration; within this class the field is assigned
                // by the constructor and by PostConnectInitialize.
                if (this.configuration == null)
                    throw new Exception("Reader not connected !");

                return configuration;
            }
        }

        public ReaderCapabilities ReaderCapabilities
        {
            get
            {
                // Queried from the engine on first access and cached; nothing in this class clears
                // the cache, so later reads return the same snapshot even after reconnecting.
                if (this.readerCapabilities == null)
                    this.readerCapabilities = GetReaderCapabilities();

                return readerCapabilities;
            }
        }

        public List<RegionInformation> SupportedRegions
        {
            get
            {
                // GetSupportedRegions returns an empty list rather than null when the engine has
                // none, so an empty result is cached and the engine is not asked again.
                if (this.supportedRegions == null)
                    this.supportedRegions = GetSupportedRegions();


                return supportedRegions;
            }
        }

        public Actions Actions
        {
            get
            {
                // Same guard as Configuration; the field is set in the constructor and replaced by
                // PostConnectInitialize.
                if (this.actions == null)
                    throw new Exception("Reader not connected !");

                return actions;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
        }

        public int Port
        {
            get
            {
                return port;
            }
        }

        public int TimeOut
        {
            get
            {
                return timeOut;
            }
        }

        public bool IsCapabilitiesReceived
        {
            get
            {
                return isCapabilitiesReceived;
            }
        }

        /// <summary>
        /// Builds a new snapshot on every call by copying the engine's capability fields; it
        /// neither reads nor updates the copy cached by the ReaderCapabilities property.
        /// </summary>
        public ReaderCapabilities GetReaderCapabilities()
        {
            ReaderCapabilities readerCapabilities = new ReaderCapabilities();
            Com.Zebra.Rfid.Api3.ReaderCapabilities readerCaps = appEngineAndroid.GetReaderCapabilities();

            readerCapabilities.SerialNumber = readerCaps.SerialNumber;
            readerCapabilities.Model = readerCaps.ModelName;
            readerCapabilities.Manufacturer = readerCaps.ManufacturerName;
            readerCapabilities.ManufacturingDate = readerCaps.ManufacturingDate;
            readerCapabilities.ScannerName = readerCaps.ScannerName;
            readerCapabilities.AsciiVersion = readerCaps.AsciiVersion;
            readerCapabilities.AirProtocolVersion = readerCaps.AirProtocolVersion;
            readerCapabilities.BluetoothAddress = readerCaps.BDAddress;
            readerCapabilities.TransmitPowerValues = readerCaps.GetTransmitPowerLevelValues();

            // MinPower and MaxPower are taken from the first and last entries, so they are the
            // true limits only if the table is ascending; for example a table of 0, 100, 300
            // yields 0 and 300. A null or empty table leaves both at their defaults.
            if ((readerCapabilities.TransmitPowerValues != null) && (readerCapabilities.TransmitPowerValues.Length > 0))
            {
                readerCapabilities.MinPower = readerCapabilities.TransmitPowerValues[0];
                readerCapabilities.MaxPower = readerCapabilities.TransmitPowerValues[readerCapabilities.TransmitPowerValues.Length - 1];
            }

            readerCapabilities.SelectFilterNumber = readerCaps.MaxNumPreFilters;

            return readerCapabilities;
        }

        /// <summary>
        /// Wraps each engine RegionInfo in a RegionInformation that shares the engine; a null list
        /// from the engine yields an empty result.
        /// </summary>
        private List<RegionInformation> GetSupportedRegions()
        {
            List<RegionInformation> supportedRegionsList = new List<RegionInformation>();
            List<Com.Zebra.Rfid.Api3.RegionInfo> supportdRegions = appEngineAndroid.GetSupportedRegions();
            if (supportdRegions != null)
            {
            foreach (Com.Zebra.Rfid.Api3.RegionInfo zebraRegionInfo in supportdRegions)
            {
                RegionInformation readerRegion = new RegionInformation(zebraRegionInfo, appEngineAndroid);
                supportedRegionsList.Add(readerRegion);
            }
            }
            return supportedRegionsList;
        }

        public void Connect()
        {
            // Cleared before connecting so the first end-summary event after this call rebuilds
            // Actions and Configuration.
            postConnectInitialized = false;

            String resultString = appEngineAndroid.RfidConnectReader(this.Id);

            // Any reply other than the success string is thrown as the exception message; a null
            // reply would raise NullReferenceException from Equals instead.
            if (!resultString.Equals(Constants.STATUS_SUCCESS))
            {
                throw new Exception(resultString);
            }
        }

        public void Disconnect()
        {
            // Only forwards to the engine; the post-connect flag and the cached capabilities and
            // regions are left as they are.
            String resultString = appEngineAndroid.RfidDisconnectReader();

            if (!resultString.Equals(Constants.STATUS_SUCCESS))
            {
                throw new Exception(resultString);
            }
        }

        public void DeInit()
        {
            // Same success check as Connect, applied to the engine's deinitialization reply.
            String resultString = appEngineAndroid.DeInitReader();

            if (!resultString.Equals(Constants.STATUS_SUCCESS))
            {
                throw new Exception(resultString);
            }
        }

        /// <summary>
        /// Replaces both wrappers with fresh instances on the shared engine and marks the
        /// connection as initialized; invoked from the end-summary handler.
        /// </summary>
        internal void PostConnectInitialize()
        {
            this.actions = new Actions(appEngineAndroid);
            this.configuration = new Configuration(appEngineAndroid);
            this.postConnectInitialized = true;
        }

        /// <summary>
        /// An event to notify of the proximity percent.
        /// </summary>
        /// <param name="readerID">
        /// Reader ID
        /// </param>
        /// <param name="proximityPercent">
        /// Proximity Percent
        /// </param>
        private void AppEngineProximityNotifyEvent(int readerID, int proximityPercent)
        {
            // The delegate is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation; the reader ID is not passed on.
            ProximityPercentEventHandler temp = ProximityPercent;
            if (temp != null)
            {
                temp(proximityPercent);
            }
        }

        /// <summary>
        /// An event to notify of a trigger notification.
        /// </summary>
        /// <param name="readerID">
        /// Reader ID
        /// </param>
        /// <param name="triggerType">
        /// Trigger Type
        /// </param>
        private void AppEngineTriggerNotifyEvent(int readerID, TriggerType triggerType)
        {
            // Same copy-then-invoke pattern; only the trigger type reaches subscribers.
            TriggerNotifyEventHandler temp = TriggerNotify;
            if (temp != null)
            {
                temp(triggerType);
            }
        }

        private void AppEnginOperationEndSummaryEvent(int readerID, EventStatus eventStatus, OperationEndSummaryEvent endSummary)
        {
            //# Since connect post initializations are not done in SDK
            if (!postConnectInitialized)
            {
                // Runs before subscribers are notified, so OperationEndSummary handlers already
                // see the rebuilt Actions and Configuration.
                PostConnectInitialize();
            }

            // The event status argument is dropped; only the summary object is passed on.
            OperationEndSummaryEventHandler temp = OperationEndSummary;
            if (temp != null)
            {
                temp(endSummary);
            }
        }


        private void AppEnginTempratureEvent(int readerID, EventStatus eventStatus, TemperatureEvent temperature)
        {
            TempratureEventHandler temp = Temprature;
            if (temp != null)
            {
                temp(temperature);
            }
        }

        private void AppEnginPowerEvent(int readerID, EventStatus eventStatus, PowerEvent power)
        {
            PowerEventHandler temp = Power;
            if (temp != null)
            {
                temp(power);
            }
        }

        private void AppEnginDatabaseEvent(int readerID, EventStatus eventStatus, DatabaseEvent database)
        {
            DatabaseEventHandler temp = Database;
            if (temp != null)
            {
                temp(database);
            }
        }

        private void AppEnginRadioEvent(int readerID, EventStatus eventStatus, RadioErrorEvent radioError)
        {
            RadioEventHandler temp = Radio;
            if (temp != null)
            {
                temp(radioError);
            }
        }

        private void AppEnginOperationStartEvent(int readerID, EventStatus eventStatus)
        {
            // Here the event status itself is forwarded, since it is the only payload besides the
            // reader ID.
            OperationStartEventHandler temp = OperationStart;
            if (temp != null)
            {
                temp(eventStatus);
            }
        }

        private void AppEnginOperationStopEvent(int readerID, EventStatus eventStatus)
        {
            OperationStopEventHandler temp = OperationStop;
            if (temp != null)
            {
                temp(eventStatus);
            }
        }
    }

}
