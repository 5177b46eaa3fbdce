/*
 * Base for readers fed key events; subclasses decide whether each event is consumed and how
 * partial input is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;
using AldeLin.Model.Configuration;
using AldeLin.Database;

namespace AldeLin.Barcode
{
    public abstract class BarcodeReaderKeyboardBase : BarcodeReaderDeviceBase
    {
        #region Methods

        public abstract bool HandleKeyEvent(MNKeyEventData keyEventData);

        public abstract void Reset();

        /// <summary>
        /// Lists of different length are unequal at once; otherwise elements are compared pairwise
        /// with Equals and the loop stops at the first mismatch. Both lists must be non-null.
        /// </summary>
        public static bool KeyEventListsAreEqual(List<MNKeyEventData> list1, List<MNKeyEventData> list2)
        {
            if (list1.Count != list2.Count) return false;
            var equal = true;
            for (var i = 0; i < list1.Count; ++i)
            {
                if (!list1[i].Equals(list2[i]))
                {
                    equal = false;
                    break;
                }
            }
            return equal;
        }
        
        #endregion
    }    
}
