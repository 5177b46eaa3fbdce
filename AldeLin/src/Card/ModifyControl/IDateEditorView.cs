using System;

namespace AldeLin.Card.ModifyControl
{
    /// <summary>
    /// Editor for Date only
    /// </summary>
    public interface IDateEditorView : IViewBase
    {
        /// <summary>
        /// A null date means the field has no value; clearClicked leads to that state.
        /// </summary>
        void InitWithDate(DateTime? date, Action currentClicked, Action clearClicked);

        DateTime? DateValue { get; }
    }
}
