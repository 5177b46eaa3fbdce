/*
 * Declares the key-event and reset operations each keyboard barcode reader must implement, plus a
 * helper that compares two recorded key-event sequences.
 */
using System.Collections.Generic;

using AldeLin.Common.ViewModelController;
using AldeLin.ViewModelController;
using AldeLin.Common;

namespace AldeLin.Barcode
{
    /// <summary>
    /// Base class for handling barcode keyboard input.
    /// </summary>
    public abstract class BarcodeReaderKeyboardBase : BarcodeReaderDeviceBase
    {
        public abstract bool HandleKeyEvent(MNKeyEventData keyEventData);
        public abstract void Reset();

        /// <summary>
        /// Equal only when both lists have the same length and each pair at the same index matches
        /// by Equals; two empty lists are equal.
        /// </summary>
        public static bool KeyEventListsAreEqual(List<MNKeyEventData> list1, List<MNKeyEventData> list2)
        {
            if (list1.Count != list2.Count)
            {
                return false;
            }

            bool bResult = true;
            for (int i = 0; i < list1.Count; i++)
            {
                if (!list1[i].Equals(list2[i]))
                {
                    bResult = false;
                    break;
                }
            }
            return bResult;
        }
    }
}
