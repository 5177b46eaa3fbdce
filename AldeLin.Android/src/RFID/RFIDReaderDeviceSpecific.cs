/*
 * Receives RFID tags as Android broadcast intents. A DeviceSpecificBroadcastReceiver built from
 * the settings passes each intent's text to a callback, which parses it into RFIDReadItem objects
 * and reports them between HandleStart and HandleFinish. Initialize registers the receiver on the
 * current activity for the configured action and optional category, and DeInitialize unregisters
 * it. Toggling IsEnabled calls one or the other.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using AldeLin.Barcode;
using AldeLin.Utils;

namespace AldeLin.RFID
{
    public class RFIDReaderDeviceSpecific : BarcodeReaderRFIDBase
    {
        DeviceSpecificBroadcastReceiver _BroadcastReceiver;
        bool _IsRegistered = false;
        Context _RegisteredContext;
        ReaderSettingsDeviceSpecific _Settings;
        public override bool IsEnabled
        {
            get
            {
                return base.IsEnabled;
            }

            set
            {
                base.IsEnabled = value;
                // Enabling registers the receiver and disabling unregisters it, so IsEnabled
                // decides whether intents are received at all.
                if (value)
                {
                    Initialize();
                }
                else
                { 
                    DeInitialize();
                }
            }
        }

        public RFIDReaderDeviceSpecific(ReaderSettingsDeviceSpecific settingsDeviceSpecific) : base()
        {
            _Settings = settingsDeviceSpecific;
            _BroadcastReceiver = new DeviceSpecificBroadcastReceiver(_Settings);
            _BroadcastReceiver.BarcodeScanned = delegate (string barcodedText)
            {
                HandleStart();
                try
                {
                    // Expects comma-separated entries of the form id#count#rssi. For example,
                    // "A1#3#-45,X" yields one item with id A1, count 3 and RSSI -45, while "X"
                    // splits into one part and is skipped.
                    string[] tags = barcodedText.Split(",");
                    List<RFIDReadItem> rfids = new List<RFIDReadItem>();
                    foreach (string tagRow in tags)
                    {
                        string[] tagData = tagRow.Split("#");
                        if (tagData.Length == 3)
                        {
                            // A non-numeric count, or an RSSI outside the short range, throws here
                            // and drops the whole batch: nothing reaches HandleRead and only the
                            // log entry remains.
                            RFIDReadItem item = new RFIDReadItem(tagData[0], int.Parse(tagData[1]), short.Parse(tagData[2]));
                            ParseTagId(item);
                            rfids.Add(item);
                        }
                    }
                    // An intent with no well-formed entries produces no read, but still gets the
                    // start and finish notifications.
                    if (rfids.Count > 0)
                        HandleRead(rfids);
                }
                catch (Exception)
                {
                    Trace.LogError("Parse of RFID Intent failed. Content: " + barcodedText);
                }
                finally
                {
                    // Runs on success and on failure, so every HandleStart above is paired with a
                    // HandleFinish.
                    HandleFinish();
                }
            };
        }

        Android.App.Activity Activity
        {
            get
            {
                return Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
            }
        }
        /// <summary>
        /// Fills TagUri from the key and Text from the value of the pair returned by ParseEPCTag.
        /// </summary>
        public override void ParseTagId(RFIDReadItem item)
        {
            KeyValuePair<string, string> rv = RFID.TagTranslation.EPCTagTranslate.ParseEPCTag(item.Id);
            item.TagUri = rv.Key;
            item.Text = rv.Value;
        }
        public override void Initialize()
        {
            // Removes any earlier registration first, so repeated Initialize calls leave exactly
            // one registration of the receiver.
            DeInitialize();
            IntentFilter filter = new IntentFilter();
            filter.AddAction(_Settings.DeviceSpecAction);
            string category = _Settings.DeviceSpecCategory;
            if (!string.IsNullOrEmpty(category))
            {
                filter.AddCategory(category);
            }
            // The receiver is registered on the current activity, which is kept so DeInitialize
            // unregisters it from that same activity.
            _RegisteredContext = Activity;
            _RegisteredContext.RegisterReceiver(_BroadcastReceiver, filter);
            _IsRegistered = true;
            DeviceName = "RFID by Intent";
        }

        public override void DeInitialize()
        {
            // Returns at once when nothing is registered, so calling it twice, or before
            // Initialize, never reaches UnregisterReceiver.
            if (!_IsRegistered)
                return;
            _RegisteredContext.UnregisterReceiver(_BroadcastReceiver);
            _RegisteredContext = null;
            _IsRegistered = false;
            DeviceName = "";
        }
    }
}
