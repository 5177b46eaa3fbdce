// Stand-in for Poz1.NFCForms' NfcFormsTag: a tag that came into the field and the NDEF message it holds.
using NdefLibrary.Ndef;

namespace Poz1.NFCForms.Abstract
{
    public class NfcFormsTag
    {
        public bool IsNdefSupported { get; set; }

        public NdefMessage NdefMessage { get; set; }
    }
}
