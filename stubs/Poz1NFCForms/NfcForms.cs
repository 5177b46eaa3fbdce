// Stand-in for Poz1.NFCForms' Android reader (NfcForms): turns an NFC discovery intent that the activity
// forwards into a NewTag event. The NFC reader is a plain stand-in: the tag in the field is the file that the
// setting (environment variable) NFC_TAG_FILE names, holding the tag's NDEF message as raw bytes; an empty
// file is a tag without NDEF data. With no such file no tag is in the field.
using System;
using System.IO;
using Android.Content;
using NdefLibrary.Ndef;
using Poz1.NFCForms.Abstract;

namespace Poz1.NFCForms.Droid
{
    public class NfcForms
    {
        public const string TagFileSetting = "NFC_TAG_FILE";

        private const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        private const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
        private const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";

        public event EventHandler<NfcFormsTag> NewTag;

        public void OnNewIntent(object sender, Intent e)
        {
            if (e.Action != ActionNdefDiscovered && e.Action != ActionTechDiscovered && e.Action != ActionTagDiscovered)
                return;
            string path = Environment.GetEnvironmentVariable(TagFileSetting);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return;

            byte[] rawMessage = File.ReadAllBytes(path);
            var tag = new NfcFormsTag { IsNdefSupported = rawMessage.Length > 0 };
            if (tag.IsNdefSupported)
                tag.NdefMessage = NdefMessage.FromByteArray(rawMessage);
            NewTag?.Invoke(sender, tag);
        }
    }
}
