using Com.Zebra.Rfid.Api3;
using System;
using System.Collections.Generic;

namespace RentaLix
{
    /// <summary>
    /// Owns one AppEngineAndroid and relays its discovery, connection, tag and batch-mode callbacks
    /// as public events; each Readers instance gets its own engine.
    /// </summary>
    public class Readers
    {
        /// <summary>
        /// Every Reader returned from here shares this engine, so its state is common to all of
        /// them.
        /// </summary>
        AppEngineAndroid sharedAppEngineAndroid;

        private bool readerBatchMode;

        // A delegate type for hooking reader appeared event notify.
        public delegate void ReaderAppearedEventHandler(Reader readerInfo);
        /// A delegate type for hooking reader disappeared event notify.
        public delegate void ReaderDisappearedEventHandler(int readerID);

        public delegate void ReaderConnectedEventHandler(Reader readerInfo);

        public delegate void ReaderDisconnectedEventHandler(int readerID);

        // A delegate type for hooking tag/event data reception.
        public delegate void ReaderNotifyDataEventHandler(TagData tagData);

        // A delegate type for hooking reader operation batch mode
        public delegate void OperationBatchmodeEventHandler(EventStatus eventStatus);

        private bool device_detection;

        private bool reconnection;

        /// <summary>
        /// An event to notify of a reader appearance.
        /// </summary>
        public event ReaderAppearedEventHandler Appeared;
        /// <summary>
        /// An event to notify of a reader disappearance.
        /// </summary>
        public event ReaderDisappearedEventHandler Disappeared;

        public event ReaderConnectedEventHandler Connected;

        public event ReaderDisconnectedEventHandler Disconnected;

        /// <summary>
        /// An event to notify of tag/event data reception.
        /// </summary>
        public event ReaderNotifyDataEventHandler TagDataEvent;

        /// <summary>
        /// An event to notify of a reader operation in batch mode.
        /// </summary>
        public event OperationBatchmodeEventHandler OperationBatchmode;

        /// <summary>
        /// Constructor. Map the App Engine's events to our own events and wait for those.
        /// </summary>
        internal Readers()
        {
            // The engine is created before the handlers are attached, so callbacks raised during
            // construction of the engine itself are not relayed.
            sharedAppEngineAndroid = new AppEngineAndroid();
            
            sharedAppEngineAndroid.ReaderHasAppearedEvent += new AppEngineAndroid.ReaderHasAppearedEventHandler(AppEnginReaderHasAppearedEvent);
            sharedAppEngineAndroid.ReaderHasDisappearedEvent += new AppEngineAndroid.ReaderHasDisappearedEventHandler(AppEnginReaderHasDisappearedEvent);
            sharedAppEngineAndroid.ReaderConnectedEvent += new AppEngineAndroid.CommunicationSessionEstablishedEventHandler(AppEnginCommunicationSessionEstablishedEvent);
            sharedAppEngineAndroid.ReaderDisconnectedEvent += new AppEngineAndroid.RfidReaderDisconnectedEventHandler(AppEnginCommunicationSessionTerminatedEvent);
            sharedAppEngineAndroid.ReaderHasNotifyEvent += new AppEngineAndroid.ReaderHasNotifyEventHandler(AppEnginReaderHasNotifyEvent);
            sharedAppEngineAndroid.OperationBatchmodeEvent += new AppEngineAndroid.OperationBatchmodeEventHandler(AppEnginOperationBatchmodeEvent);
        }

        /// <summary>
        /// Function to retrieve the Current API Version
        /// </summary>
        /// <returns>
        /// Returns the Version of the API
        /// </returns>
        public String GetSDKVersion()
        {
            // The empty default is overwritten right away; whatever the engine returns, including
            // null, is passed through unchanged.
            String sdkVersion = "";

            sdkVersion = sharedAppEngineAndroid.RfidGetSdkVersion();

            return sdkVersion;
        }

        /// <summary>
        /// Retrives available readers.
        /// </summary>
        /// <returns>
        /// A list of available readers.
        /// </returns>
        public List<Reader> GetReaders()
        {
            // This empty list is replaced by the engine's list, so the caller gets exactly what
            // the engine returns, null included.
            List<Reader> readers = new List<Reader>();

            readers = sharedAppEngineAndroid.RfidGetAvailableReaderList();

            return readers;
        }

        private void AppEnginReaderHasAppearedEvent(Reader availableReader)
        {
            // Copying the delegate first means a subscriber removed on another thread between the
            // null check and the call cannot cause a NullReferenceException; the same pattern is
            // used in every relay below.
            ReaderAppearedEventHandler temp = Appeared;
            if (temp != null)
            {
                temp(availableReader);
            }
        }

        /// <summary>
        /// An event to notify of a reader disappearance.
        /// </summary>
        /// <param name="readerID">
        /// Reader ID
        /// </param>
        private void AppEnginReaderHasDisappearedEvent(int readerID)
        {
            ReaderDisappearedEventHandler temp = Disappeared;
            if (temp != null)
            {
                temp(readerID);
            }
        }

        /// <summary>
        /// Event for reader connect
        /// </summary>
        /// <param name="activeReader"></param>
        private void AppEnginCommunicationSessionEstablishedEvent(Reader activeReader)
        {
            ReaderConnectedEventHandler temp = Connected;
            if (temp != null)
            {
                temp(activeReader);
            }

        }

        /// <summary>
        /// Event for reader disconnect
        /// </summary>
        /// <param name="readerID"></param>
        private void AppEnginCommunicationSessionTerminatedEvent(int readerID)
        {
            ReaderDisconnectedEventHandler temp = Disconnected;
            if (temp != null)
            {
                temp(readerID);
            }
        }

        /// <summary>
        /// An event to notify of tag and other reader events.
        /// </summary>
        /// <param name="readerID">
        /// Reader ID
        /// </param>
        /// <param name="tagData">
        /// Tag information
        /// </param>
        private void AppEnginReaderHasNotifyEvent(int readerID, TagData tagData)
        {
            ReaderNotifyDataEventHandler temp = TagDataEvent;
            if (temp != null)
            {
                temp(tagData);
            }
        }

        /// <summary>
        /// Set the Operation mode
        /// </summary>
        /// <param name="opMode"></param>
        public void SetOperationMode(OpMode opMode)
        {

        }

        private void AppEnginOperationBatchmodeEvent(int readerID, EventStatus eventStatus)
        {
            // Once set, this flag is never cleared in this class.
            readerBatchMode = true;

            OperationBatchmodeEventHandler temp = OperationBatchmode;
            if (temp != null)
            {
                temp(eventStatus);
            }
        }
    }

}
