/*
 * Reads NFC tags as barcode input. Turning IsEnabled on enables NFC foreground dispatch on the
 * current activity for NDEF and MIFARE Classic tags, and turning it off disables it. Intents
 * handed to OnNewIntent go to NfcForms, which raises NewTag. HandleNewTag turns each NDEF record
 * into a string, shows it in a toast and passes it to OnTagRead. _IsRegistered keeps enable and
 * disable from being repeated.
 */
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using AldeLin.Barcode.Exceptions;
using AldeLin.Utils;
using NdefLibrary.Ndef;
using Plugin.CurrentActivity;
using Poz1.NFCForms.Abstract;
using Poz1.NFCForms.Droid;
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;

namespace AldeLin.Barcode
{
    public class BarcodeReaderNFC : BarcodeReaderDeviceBase
    {
        private NfcAdapter _NFCAdapter;

        private NfcForms _NFCForm;

        private Android.App.Activity Activity => CrossCurrentActivity.Current.Activity;

        private bool _IsRegistered = false;

        public override bool IsEnabled
        {
            get
            {
                return base.IsEnabled;
            }
            set
            {
                base.IsEnabled = value;

                if (value == true)
                {
                    // Foreground dispatch is switched on and off with IsEnabled.
                    OnResume();
                }
                else
                {
                    OnPause();
                }
            }
        }

        public BarcodeReaderNFC()
        {
            // Fails construction when the device has no NFC adapter, so every created instance
            // holds a non-null _NFCAdapter.
            Android.Nfc.NfcManager manager = (Android.Nfc.NfcManager)Android.App.Application.Context.GetSystemService(Context.NfcService);
            if (manager.DefaultAdapter == null)
            {
                throw new BarcodeScannerInitializationException();
            }

            _NFCAdapter = manager.DefaultAdapter;
            _NFCForm = new NfcForms();
            // NewTag is raised from inside OnNewIntent, through NfcForms.
            _NFCForm.NewTag += HandleNewTag;
        }

        public void OnResume()
        {
            if (_IsRegistered)
            {
                return;
            }

            if (_NFCAdapter != null)
            {
                // SingleTop makes the dispatched tag intent go back to the running activity
                // instead of starting a new copy of it.
                Intent intent = new Intent(Activity, Activity.GetType()).AddFlags(ActivityFlags.SingleTop);

                // Each inner string array lists technologies a tag must all support; the outer
                // array is a list of alternatives. So a tag matches if it supports Ndef or
                // MifareClassic.
                _NFCAdapter.EnableForegroundDispatch(Activity, 
                    Android.App.PendingIntent.GetActivity(Activity, 0, intent, Android.App.PendingIntentFlags.Mutable),
                    new[] { new IntentFilter(NfcAdapter.ActionTechDiscovered) },
                    new string[][]
                    {
                        new string[] { Java.Lang.Class.FromType(typeof(Ndef)).Name },
                        new string[] { Java.Lang.Class.FromType(typeof(MifareClassic)).Name },
                    });

                _IsRegistered = true;
            }
        }

        public void OnPause()
        {
            if (!_IsRegistered)
            {
                return;
            }

            if (_NFCAdapter != null)
            {
                _NFCAdapter.DisableForegroundDispatch(Activity);
                _IsRegistered = false;
            }
        }

        public void OnNewIntent(Android.Content.Intent intent)
        {
            _NFCForm.OnNewIntent(Activity, intent);
        }

        private void HandleNewTag(object sender, NfcFormsTag e)
        {
            // Tags without NDEF support are ignored.
            if (e.IsNdefSupported)
            {
                var barcodeTagList = ReadNDEFMEssage(e.NdefMessage);
                foreach (string barcodedText in barcodeTagList)
                {
                    // Every record produces a toast and then an OnTagRead call, so a tag with
                    // three records produces three reads.
                    MNPlatform.Inst.ToastHelper.Show("Barcoded text: " + barcodedText);
                    OnTagRead(barcodedText, null, barcodedText);
                }
            }
        }

        private List<string> ReadNDEFMEssage(NdefLibrary.Ndef.NdefMessage message)
        {
            // A null message yields an empty list, not null.
            List<string> records = new List<string>();
            if (message == null)
                return records;

            foreach (NdefLibrary.Ndef.NdefRecord record in message)
            {
                try
                {
                    // Record kinds are tried in a fixed order: smart poster, URI, then text. Any
                    // other record falls through to its raw payload decoded as UTF-8.
                    if (record.CheckSpecializedType(false) == typeof(NdefSpRecord))
                    {
                        //http://msdn.microsoft.com/en-us/library/cc189082(v=MSDN.10)
                        NdefSpRecord spRecord = new NdefSpRecord(record);
                        string spInfo = String.Format("Title: {0} (" + spRecord.TitleCount() + ")", spRecord.Titles[0].Text);
                        spInfo += "URI: " + spRecord.Uri;
                        spInfo += String.Format("Action set: {0}", spRecord.ActionInUse());
                        records.Add(spInfo);
                        continue;
                    }

                    if (record.CheckSpecializedType(false) == typeof(NdefUriRecord))
                    {
                        NdefUriRecord uriRecord = new NdefUriRecord(record);
                        records.Add(uriRecord.Uri);
                        continue;
                    }

                    if (record.CheckSpecializedType(false) == typeof(NdefTextRecord))
                    {
                        NdefTextRecord textRecord = new NdefTextRecord(record);
                        records.Add(textRecord.Text);
                        continue;
                    }
                    var bc = Encoding.UTF8.GetString(record.Payload, 0, record.Payload.Length);
                    records.Add(bc);
                }
                catch (Exception exception)
                {
                    // An exception in one record is logged, and that record is skipped. The other
                    // records are still returned.
                    MNPlatform.Inst.TraceHandler.LogError(exception);
                }
            }
            return records;
        }
    }
}
