/*
 * Wraps the reader's configuration calls behind this library's own types. Each public property
 * forwards to an internal Get or Set method that converts between these types and the
 * Com.Zebra.Rfid.Api3 types and calls the shared AppEngineAndroid. Regulatory, start trigger, stop
 * trigger and tag report settings are read from the reader once and then kept in fields. Batch
 * mode and unique tag report are read again on every get. Each setter calls the reader before it
 * updates the field, so if that call throws, the kept value stays as it was. SetDeviceMode writes
 * a single attribute, and Antennas is built in the constructor from the same engine.
 */
using System;
using Com.Zebra.Rfid.Api3;
/// <summary>
/// This Class is to provide access to basic configuration settings of the RFID reader.
/// </summary>

namespace RentaLix
{
    public class Configuration
    {
        AppEngineAndroid appEngineAndroid;
        int id;
        private RegulatoryConfig regulatoryConfig;
        private StartTriggerConfiguration startTriggerConfiguration;
        private StopTriggerConfiguration stopTriggerConfiguration;
        private BatchMode batchModeConfiguration;
        private TagReportConfiguration tagReportConfiguration;
        private bool uniqueTagReport;
        private Antennas antennas;
        private int attributeModeSwitch = 0x680; // this attribute is used to select the mode
        private string attributeTypeModeSwitch = "B";
        private int rfidMode = 0;// this value is for rfid mode
        private int scannerMode = 1;// this value is for ssr mode
        /// <summary>
        /// Every reader call in this class goes through the engine passed here. Antennas is built
        /// from it at once, while the other settings stay null until they are first read or set.
        /// </summary>
        internal Configuration(AppEngineAndroid appEngineAndroid)
        {
            this.appEngineAndroid = appEngineAndroid;
            antennas = new Antennas(appEngineAndroid);
        }


        /// <summary>
        /// To set Device mode
        /// </summary>
        /// <param name="deviceMode"> device mode of the Reader like RFID / BARCODE</param>
        public void SetDeviceMode(DeviceMode deviceMode)
        {
            // Any mode other than RFID, including values added to DeviceMode later, selects
            // the scanner value.
            SetAttribute setAttribute = new SetAttribute();
            setAttribute.Attnum = attributeModeSwitch;
            setAttribute.Atttype = attributeTypeModeSwitch;
            // The int is sent as its decimal string, so RFID writes "0" and every other mode
            // writes "1".
            if (deviceMode == DeviceMode.RFID)
                setAttribute.Attvalue = rfidMode.ToString();
            else
                setAttribute.Attvalue = scannerMode.ToString();
           
            appEngineAndroid.SetAttribute(setAttribute);

        }

        /// <summary>
        /// To get/set region information
        /// </summary>
        public RegulatoryConfig RegulatoryConfig
        {
            get
            {

                // Only the first get queries the reader, and later gets return the same object.
                // Editing that returned object changes nothing on the reader until it is assigned
                // back through the setter.
                if (regulatoryConfig == null)
                {
                    regulatoryConfig = GetRegulatoryConfig();
                }
                return regulatoryConfig;
            }
            set
            {
                // The reader is configured first. If SetRegulatoryConfig throws on a non-Success
                // result, the assignment below is skipped and the old object is kept.
                SetRegulatoryConfig(value);
                regulatoryConfig = value;
            }
        }

        /// <summary>
        /// To get/set Start Trigger information
        /// </summary>
        public StartTriggerConfiguration StartTriggerConfiguration
        {
            get
            {

                // This follows the same rule as RegulatoryConfig: the reader is queried only while
                // the field is null.
                if (startTriggerConfiguration == null)
                {
                    startTriggerConfiguration = GetStartTriggerConfiguration();
                }
                return startTriggerConfiguration;
            }
            set
            {
                SetStartTriggerConfiguration(value);
                startTriggerConfiguration = value;
            }
        }

        /// <summary>
        /// To get/set Stop Trigger configuration
        /// </summary>
        public StopTriggerConfiguration StopTriggerConfiguration
        {
            get
            {

                // After a set, gets return the assigned object rather than the reader's translated
                // form of it.
                if (stopTriggerConfiguration == null)
                {
                    stopTriggerConfiguration = GetStopTriggerConfiguration();
                }
                return stopTriggerConfiguration;
            }
            set
            {
                SetStopTriggerConfiguration(value);
                stopTriggerConfiguration = value;
            }
        }

        /// <summary>
        /// To get/set tag report configuration
        /// </summary>
        public TagReportConfiguration TagReportConfiguration
        {
            get
            {

                if (tagReportConfiguration == null)
                {
                    tagReportConfiguration = GetTagReportConfiguration();
                }
                return tagReportConfiguration;
            }
            set
            {
                SetTagReportConfiguration(value);
                tagReportConfiguration = value;
            }
        }

        /// <summary>
        /// get/set Batch Mode configuration
        /// </summary>
        public BatchMode BatchModeConfiguration
        {
            get
            {
                // Unlike the properties above, every get queries the reader again and overwrites
                // the field, so the field only mirrors the last value seen.
                batchModeConfiguration = GetBatchModeConfiguration();
                return batchModeConfiguration;
            }
            set
            {
                SetBatchModeConfiguration(value);
                batchModeConfiguration = value;
            }
        }

        /// <summary>
        /// To get/set unique Tag Report configuration
        /// </summary>
        public bool UniqueTagReport
        {
            get
            {
                // This is read from the reader on each get, as for BatchModeConfiguration.
                uniqueTagReport = GetUniqueTagReport();
                return uniqueTagReport;
            }
            set
            {
                SetUniqueTagReport(value);
                uniqueTagReport = value;
            }
        }

        /// <summary>
        /// To get/set Antenna Configuration
        /// <para>Only Enabled antennas and its configuration will
        /// be reported </para>
        /// </summary>
        public Antennas Antennas
        {
            get
            {
                // This returns the Antennas object created in the constructor; a null field is
                // reported as an exception with a not-connected message.
                if (antennas == null)
                {
                    throw new System.Exception("Reader not connected !");
                }
                return antennas;
            }
        }
        
        /// <summary>
        /// This API configures the reader with regulatory configuration parameter.
        /// </summary>
        internal void SetRegulatoryConfig(RegulatoryConfig regulatory)
        {
            // A new library config is built on each call, so the region, the hopping flag and, if
            // given, the channels are sent together.
            Com.Zebra.Rfid.Api3.RegulatoryConfig config = new Com.Zebra.Rfid.Api3.RegulatoryConfig();
            config.Region = regulatory.RegionCode;
            config.SetIsHoppingOn(regulatory.HoppingOn);
            if (regulatory.EnableChannels != null && regulatory.EnableChannels.Length > 0)
            {
                // Channels are held as object[], so each entry is turned into text with ToString;
                // for example, an int 5 becomes "5". A null or empty array leaves the enabled
                // channels unset on the config.
                string[] enableChannels = Array.ConvertAll(regulatory.EnableChannels, x => x.ToString());
                config.SetEnabledChannels(enableChannels);
            }

            string result = appEngineAndroid.SetRegulatoryConfig(config);
            // The engine reports status as a string. Anything other than exactly "Success" becomes
            // the exception message, so callers see the reader's own text.
            if (!result.Equals("Success"))
            {
                throw new System.Exception(result);
            }
        }

        /// <summary>
        ///  The API allows to get current regulatory configuration.
        /// </summary>
        /// <returns>returns RegulatoryConfig.class object containing current Regulatory configuration</returns>
        internal RegulatoryConfig GetRegulatoryConfig()
        {
            RegulatoryConfig configuration = new RegulatoryConfig();
            Com.Zebra.Rfid.Api3.RegulatoryConfig config = appEngineAndroid.GetRegulatoryConfig();
            configuration.RegionCode = config.Region;
            configuration.HoppingOn = config.IsHoppingon;
            // When the region reads as "NA", EnableChannels is left null. Otherwise it is always
            // an array, holding the channel strings as objects in the reader's order, and empty
            // when the reader lists no channels.
            if (config.Region != "NA")
            {
               
                object[] enable_channels = new object[config.GetEnabledchannels().Length];
                if (config.GetEnabledchannels().Length > 0)
                {
                    int i = 0;
                    foreach (string item in config.GetEnabledchannels())
                    {

                        enable_channels[i++] = item;
                    }
                }
                configuration.EnableChannels = enable_channels;
            }
            return configuration;
        }

        /// <summary>
        /// The API allows to get current Start Trigger configuration.
        /// </summary>
        /// <returns>returns StartTriggerConfigurationSDK class object containing Start Trigger information</returns>
        internal StartTriggerConfiguration GetStartTriggerConfiguration()
        {
            StartTriggerConfiguration configuration = new StartTriggerConfiguration();
            TriggerInfo triggerInfo = appEngineAndroid.GetStartTriggerConfiguration();
            // The reader type maps to the two flags as follows: immediate gives false/false,
            // handheld true/true and periodic false/true. Any other type leaves both at their
            // false defaults.
            if (triggerInfo.StartTrigger.TriggerType == START_TRIGGER_TYPE.StartTriggerTypeImmediate)
            {
                configuration.StartOnHandheldTrigger = false;
                configuration.RepeatMonitoring = false;
            }
            else if (triggerInfo.StartTrigger.TriggerType == START_TRIGGER_TYPE.StartTriggerTypeHandheld)
            {
                configuration.StartOnHandheldTrigger = true;
                configuration.RepeatMonitoring = true;
            }
            else if (triggerInfo.StartTrigger.TriggerType == START_TRIGGER_TYPE.StartTriggerTypePeriodic)
            {
                configuration.StartOnHandheldTrigger = false;
                configuration.RepeatMonitoring = true;
            }

            // Period is copied whatever the trigger type, so StartDelay holds the periodic value
            // even for immediate or handheld starts.
            configuration.StartDelay = triggerInfo.StartTrigger.Periodic.Period;

            // Only a pressed event maps to TRIGGERTYPE_PRESS; every other event reads as
            // TRIGGERTYPE_RELEASE.
            if (triggerInfo.StartTrigger.Handheld.HandheldTriggerEvent == HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerPressed)
                configuration.TriggerType = TriggerType.TRIGGERTYPE_PRESS;
            else
                configuration.TriggerType = TriggerType.TRIGGERTYPE_RELEASE;
            return configuration;
        }

        /// <summary>
        /// The API configures the RFID interface start trigger settings.
        /// </summary>
        /// <param name="configuration"> is an object of StartTriggerConfigurationSDK class</param>
        internal void SetStartTriggerConfiguration(StartTriggerConfiguration configuration)
        {
            TriggerInfo triggerInfo = new TriggerInfo();
            // Handheld is selected whenever StartOnHandheldTrigger is true, with or without
            // repeat monitoring.
            if (configuration.StartOnHandheldTrigger == false && configuration.RepeatMonitoring == false)
                triggerInfo.StartTrigger.TriggerType = START_TRIGGER_TYPE.StartTriggerTypeImmediate;
            else if (configuration.StartOnHandheldTrigger == true)
                triggerInfo.StartTrigger.TriggerType = START_TRIGGER_TYPE.StartTriggerTypeHandheld;
            else if (configuration.StartOnHandheldTrigger == false && configuration.RepeatMonitoring == true)
                triggerInfo.StartTrigger.TriggerType = START_TRIGGER_TYPE.StartTriggerTypePeriodic;
            // For example, StartOnHandheldTrigger true with RepeatMonitoring false is sent as
            // handheld, and GetStartTriggerConfiguration reads that back with RepeatMonitoring
            // true. Period and handheld event are always sent, even when the chosen type does not
            // use them.
            triggerInfo.StartTrigger.Periodic.Period = configuration.StartDelay;
            if (configuration.TriggerType == TriggerType.TRIGGERTYPE_PRESS)
                triggerInfo.StartTrigger.Handheld.HandheldTriggerEvent = HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerPressed;
            else
                triggerInfo.StartTrigger.Handheld.HandheldTriggerEvent = HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerReleased;

            appEngineAndroid.SetStartTriggerConfiguration(triggerInfo);
        }

        /// <summary>
        /// The API allows to get current Stop Trigger configuration.
        /// </summary>
        /// <returns>returns StopTriggerConfigurationSDK class object containing Stop Trigger information</returns>
        internal StopTriggerConfiguration GetStopTriggerConfiguration()
        {
            StopTriggerConfiguration configuration = new StopTriggerConfiguration();
            TriggerInfo triggerInfo = appEngineAndroid.GetStopTriggerConfiguration();
            // Each reader type sets only its own flags. The immediate type, or any type not
            // listed, leaves every flag false and StopTimeout at 0. The TriggerType set inside the
            // branches is replaced by the handheld event check after them.
            if (triggerInfo.StopTrigger.TriggerType == STOP_TRIGGER_TYPE.StopTriggerTypeHandheldWithTimeout)
            {
                configuration.StopOnHandheldTrigger = true;
                configuration.StopTimeout = triggerInfo.StopTrigger.Handheld.HandheldTriggerTimeout;
                configuration.TriggerType = TriggerType.TRIGGERTYPE_RELEASE;

            }
            else if (triggerInfo.StopTrigger.TriggerType == STOP_TRIGGER_TYPE.StopTriggerTypeDuration)
            {
                // For the duration type, StopTimeout carries the duration in milliseconds, and
                // DurationMilliSecond on the result is not set.
                configuration.StopOnTimeout = true;
                configuration.StopTimeout = triggerInfo.StopTrigger.DurationMilliSeconds;
                configuration.TriggerType = TriggerType.TRIGGERTYPE_PRESS;
            }
            else if (triggerInfo.StopTrigger.TriggerType == STOP_TRIGGER_TYPE.StopTriggerTypeTagObservationWithTimeout)
            {
                // Tag observation maps to StopOnTagCount plus StopOnTimeout, which is the flag
                // pair SetStopTriggerConfiguration turns back into this same type.
                configuration.StopOnTagCount = true;
                configuration.StopOnTimeout = true;
                configuration.StopTagCount = triggerInfo.StopTrigger.TagObservation.GetN();
                configuration.StopTimeout = triggerInfo.StopTrigger.TagObservation.Timeout;
            }
            else if (triggerInfo.StopTrigger.TriggerType == STOP_TRIGGER_TYPE.StopTriggerTypeNAttemptsWithTimeout)
            {
                configuration.StopOnInventoryCount = true;
                configuration.StopOnTimeout = true;
                configuration.StopInventoryCount = triggerInfo.StopTrigger.NumAttempts.GetN();
                configuration.StopTimeout = triggerInfo.StopTrigger.NumAttempts.Timeout;
            }
            else if (triggerInfo.StopTrigger.TriggerType == STOP_TRIGGER_TYPE.StopTriggerTypeAccessNAttemptsWithTimeout)
            {
                // The access attempts type is read into the same inventory count fields as the
                // plain attempts type, so a later set sends it back as
                // StopTriggerTypeNAttemptsWithTimeout.
                configuration.StopOnInventoryCount = true;
                configuration.StopOnTimeout = true;
                configuration.StopInventoryCount = triggerInfo.StopTrigger.NumAttempts.GetN();
                configuration.StopTimeout = triggerInfo.StopTrigger.NumAttempts.Timeout;
            }
            if (triggerInfo.StopTrigger.Handheld.HandheldTriggerEvent == HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerPressed)
                configuration.TriggerType = TriggerType.TRIGGERTYPE_PRESS;
            else
                configuration.TriggerType = TriggerType.TRIGGERTYPE_RELEASE;

            return configuration;
        }

        /// <summary>
        /// The API configures the RFID interface stop trigger settings.
        /// </summary>
        /// <param name="configuration"> is an object of StopTriggerConfigurationSDK class</param>
        internal void SetStopTriggerConfiguration(StopTriggerConfiguration configuration)
        {
            TriggerInfo triggerInfo = new TriggerInfo();
            // The checks run in a fixed order: handheld, then timeout alone, then tag count with
            // timeout, then inventory count with timeout, else immediate. For example, tag count,
            // inventory count and timeout all true sends tag observation, while tag count true
            // with timeout false sends immediate.
            if (configuration.StopOnHandheldTrigger == true)
            {
                // In handheld mode StopTimeout is used as the handheld timeout, and the other
                // flags are ignored.
                triggerInfo.StopTrigger.Handheld.HandheldTriggerTimeout = configuration.StopTimeout;
                triggerInfo.StopTrigger.TriggerType = STOP_TRIGGER_TYPE.StopTriggerTypeHandheldWithTimeout;
            }
            else if (configuration.StopOnTimeout == true && configuration.StopOnTagCount == false && configuration.StopOnInventoryCount == false)
            {
                // StopTimeout, not DurationMilliSecond, supplies the duration. StopOnAccessCount
                // and StopAccessCount are not read anywhere in this method.
                triggerInfo.StopTrigger.DurationMilliSeconds = configuration.StopTimeout;
                triggerInfo.StopTrigger.TriggerType = STOP_TRIGGER_TYPE.StopTriggerTypeDuration;
            }
            else if (configuration.StopOnTagCount == true && configuration.StopOnTimeout == true)
            {
                // The count is cast to short. In the default unchecked context a value above 32767
                // wraps; for example, 40000 becomes -25536.
                triggerInfo.StopTrigger.TagObservation.SetN((short)configuration.StopTagCount);
                triggerInfo.StopTrigger.TagObservation.Timeout = configuration.StopTimeout;
                triggerInfo.StopTrigger.TriggerType = STOP_TRIGGER_TYPE.StopTriggerTypeTagObservationWithTimeout;
            }
            else if (configuration.StopOnInventoryCount == true && configuration.StopOnTimeout == true)
            {
                // The same short cast applies as for the tag count.
                triggerInfo.StopTrigger.NumAttempts.SetN((short)configuration.StopInventoryCount);
                triggerInfo.StopTrigger.NumAttempts.Timeout = configuration.StopTimeout;
                triggerInfo.StopTrigger.TriggerType = STOP_TRIGGER_TYPE.StopTriggerTypeNAttemptsWithTimeout;
            }
            else
            {
                triggerInfo.StopTrigger.TriggerType = STOP_TRIGGER_TYPE.StopTriggerTypeImmediate;
            }
            // The handheld event is sent for every stop type, not only the handheld ones.
            if (configuration.TriggerType == TriggerType.TRIGGERTYPE_PRESS)
                triggerInfo.StopTrigger.Handheld.HandheldTriggerEvent = HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerPressed;
            else
                triggerInfo.StopTrigger.Handheld.HandheldTriggerEvent = HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerReleased;

            appEngineAndroid.SetStopTriggerConfiguration(triggerInfo);
        }

        /// <summary>
        /// The API allows to read batch mode configuration.
        /// </summary>
        /// <returns>returns BATCH_MODE i.e either 
        ///		   AUTO/ENABLE/DISABLE</returns>
        internal BatchMode  GetBatchModeConfiguration()
        {
            // AUTO is the starting value, so a reader value that matches none of the three stays
            // AUTO.
            BatchMode configuration = BatchMode.AUTO;
            BATCH_MODE batchMode = appEngineAndroid.GetBatchMode();
            if (batchMode == BATCH_MODE.Enable)
                configuration = BatchMode.ENABLE;
            else if (batchMode == BATCH_MODE.Disable)
                configuration = BatchMode.DISABLE;
            else if (batchMode == BATCH_MODE.Auto)
                configuration = BatchMode.AUTO;
            return configuration;
        }

        /// <summary>
        /// The API allows to set batch mode on reader.
        /// </summary>
        /// <param name="batchMode">(EnumUtils.BATCH_MODE batchMode)
        ///		is an enum containing Enable, Disable AUTO setting for Batch mode</param>
        internal void SetBatchModeConfiguration(BatchMode batchMode)
        {
            BATCH_MODE batch_mode;
            // Any value other than ENABLE or DISABLE is sent as Auto.
            if (batchMode == BatchMode.ENABLE)
                batch_mode = BATCH_MODE.Enable;
            else if (batchMode == BatchMode.DISABLE)
                batch_mode = BATCH_MODE.Disable;
            else
                batch_mode = BATCH_MODE.Auto;

            appEngineAndroid.SetBatchMode(batch_mode);
        }
        
        /// <summary>
        /// The API is used to get unique Tag report configuration
        /// </summary>
        /// <returns> boolean containing configuration value of unique tag report</returns>
        internal bool GetUniqueTagReport()
        {
            // This starts as false, so any reader setting other than Enable reads as false.
            bool uniqueTagReport = false;
            UNIQUE_TAG_REPORT_SETTING tagReport = appEngineAndroid.GetUniqueTagReport();
            if (tagReport == UNIQUE_TAG_REPORT_SETTING.Enable)
                uniqueTagReport = true;
            else if (tagReport == UNIQUE_TAG_REPORT_SETTING.Disable)
                uniqueTagReport = false;
            return uniqueTagReport;
        }

        /// <summary>
        /// The API is used to set unique Tag report
        /// </summary>
        /// <param name="uniqueTagReport">Boolean to configure unique tag report configuration </param>
        internal void SetUniqueTagReport(bool uniqueTagReport)
        {
            // The bool is passed straight to the engine; the getter converts the reader's enum
            // back into a bool.
            appEngineAndroid.SetUniqueTagReport(uniqueTagReport);
        }

        /// <summary>
        /// The API is used to get report fields to include in a tag report
        /// </summary>
        /// <returns>Returns TagReportConfigurationSDK class object which
        ///		is a tag fields that are supported by the device.</returns>
        internal TagReportConfiguration GetTagReportConfiguration()
        {
            TagReportConfiguration tagReportConfigSDK = new TagReportConfiguration();
            TagStorageSettings tagStorageSettings = appEngineAndroid.GetTagReportConfiguration();
            // Each flag is true when its field appears anywhere in the reader's list, so order and
            // repeats make no difference.
            TAG_FIELD[] tagFields = tagStorageSettings.GetTagFields();
            tagReportConfigSDK.FirstSeenTime = (System.Array.Exists(tagFields, element => element == TAG_FIELD.FirstSeenTimeStamp));
            tagReportConfigSDK.LastSeenTime = (System.Array.Exists(tagFields, element => element == TAG_FIELD.LastSeenTimeStamp));
            tagReportConfigSDK.Pc = (System.Array.Exists(tagFields, element => element == TAG_FIELD.Pc));
            tagReportConfigSDK.Rssi = (System.Array.Exists(tagFields, element => element == TAG_FIELD.PeakRssi));
            tagReportConfigSDK.Phase = (System.Array.Exists(tagFields, element => element == TAG_FIELD.PhaseInfo));
            tagReportConfigSDK.ChannelIdx = (System.Array.Exists(tagFields, element => element == TAG_FIELD.ChannelIndex));
            tagReportConfigSDK.TagSeenCount = (System.Array.Exists(tagFields, element => element == TAG_FIELD.TagSeenCount));
            return tagReportConfigSDK;
        }

        /// <summary>
        ///  The API is used to settag report fields to include in a tag report
        /// </summary>
        /// <param name="tagReportConfiguration">Tag fields that are enabled to build tag list.</param>
        internal void SetTagReportConfiguration(TagReportConfiguration tagReportConfiguration)
        {
            TagStorageSettings tagStorageSettings = new TagStorageSettings();
            // Sized for all seven flags. Slots that are not used are trimmed before the list
            // is passed to SetTagFields.
            TAG_FIELD[] tagFields = new TAG_FIELD[7];
            // i is both the next write position and the count of chosen fields. Fields go in a
            // fixed order, so setting Pc and Rssi gives [Pc, PeakRssi] with i ending at 2. With no
            // flag set, an empty array is sent.
            int i = 0;
            if (tagReportConfiguration.FirstSeenTime == true)
            {
                tagFields[i] = TAG_FIELD.FirstSeenTimeStamp;
                i++;
            }
            if (tagReportConfiguration.LastSeenTime == true)
            {
                tagFields[i] = TAG_FIELD.LastSeenTimeStamp;
                i++;
            }
            if (tagReportConfiguration.Pc == true)
            {
                tagFields[i] = TAG_FIELD.Pc;
                i++;
            }
            if (tagReportConfiguration.Rssi == true)
            {
                tagFields[i] = TAG_FIELD.PeakRssi;
                i++;
            }
            if (tagReportConfiguration.Phase == true)
            {
                tagFields[i] = TAG_FIELD.PhaseInfo;
                i++;
            }
            if (tagReportConfiguration.ChannelIdx == true)
            {
                tagFields[i] = TAG_FIELD.ChannelIndex;
                i++;
            }
            if (tagReportConfiguration.TagSeenCount == true)
            {
                tagFields[i] = TAG_FIELD.TagSeenCount;
                i++;
            }
            Array.Resize(ref tagFields, i);
            tagStorageSettings.SetTagFields(tagFields);
            // A new settings object is built on each call and holds only the fields chosen above.
            appEngineAndroid.SetTagReportConfiguration(tagStorageSettings);
        }
    }
}
