using AldeLin.Common;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model.Configuration;
using AldeLin.State;
using System.Text;

namespace AldeLin.Pages
{
    /// <summary>
    /// Used on control what page is in focus; actions are relative to the in-focus page
    /// </summary>
    public class FocusedPageIndex
    {
        /// <summary>
        /// The current in-focus page as we focus back and forth between pages 
        /// </summary>
        int _CurrentA;

        /// <summary>
        /// The page in focus as it was last set by the user with a mouse or keyboard activation
        /// </summary>
        int _LastUserSetA;

        /// <summary>
        /// -1 marks "no page" until an index is assigned; both flags start false.
        /// </summary>
        public FocusedPageIndex()
        {
            _CurrentA = -1;
            _LastUserSetA = -1;
        }

        public int CurrentIndexA
        {
            get
            {
                return _CurrentA;
            }
            // Any assignment, including -1, marks the index as set. Only writing IsCurrentIndexSet
            // directly clears it again.
            set
            {
                _CurrentA = value;
                IsCurrentIndexSet = true;
            }
        }

        public int LastUserSetIndexA
        {
            get
            {
                return _LastUserSetA;
            }
            // Like CurrentIndexA, assigning marks this index as set regardless of the value.
            set
            {
                _LastUserSetA = value;
                IsLastUserSetIndexSet = true;
            }
        }

        public bool IsCurrentIndexSet { get; set; }

        public bool IsLastUserSetIndexSet { get; set; }

        /// <summary>
        /// Example output: "Current set = True, val = 2 | LastUserSet set = False, val = -1".
        /// </summary>
        public override string ToString()
        {
            var rslt = new StringBuilder();
            rslt.AppendFormat("Current set = {0}, val = {1} |",IsCurrentIndexSet,CurrentIndexA);
            rslt.AppendFormat(" LastUserSet set = {0}, val = {1}", IsLastUserSetIndexSet, LastUserSetIndexA);

            return rslt.ToString();
        }
    }
}
