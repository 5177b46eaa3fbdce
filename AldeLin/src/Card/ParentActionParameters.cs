/*
 * Carries options for an action on a parent card. The base type asks for a confirmation dialog by
 * default, while the RFID finish variant turns it off and adds the RSSI filter value and tag
 * counts.
 */
using AldeLin.Model.Configuration;

namespace AldeLin.Card
{
    public class ParentActionParameters
    {
        public bool IsConfirmationDialogDisplayingNeeded { get; set; }

        public ParentActionParameters()
        {
            this.IsConfirmationDialogDisplayingNeeded = true;
        }
    }

    public class ParentActionParametersRFIDFinish : ParentActionParameters
    {
        public short RSSIFilterValue { get; set; }

        /// <summary>
        /// Nullable, so an unknown count can be told apart from zero.
        /// </summary>
        public int? CountOfExpected { get; set; } // actual count may not be filled

        public int? CountOfFound { get; set; } // actual count may not be filled

        public int CountOfNew { get; set; }

        public int CountOfFailed { get; set; }

        public int CountOfFoundRSSIFiltered { get; set; }

        public int CountOfNewRSSIFiltered { get; set; }

        public int CountOfFailedRSSIFiltered { get; set; }

        public ParentActionParametersRFIDFinish()
        {
            this.IsConfirmationDialogDisplayingNeeded = false;
        }
    }
}
