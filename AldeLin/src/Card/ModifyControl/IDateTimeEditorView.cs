/*
 * Editor with separate nullable date and time values, plus current and clear callbacks.
 */
using System;

namespace AldeLin.Card.ModifyControl
{
    public interface IDateTimeEditorView : IViewBase
    {
        void Init(DateTime? date, DateTime? time, Action currentClicked, Action clearClicked);

        DateTime? TimeValue { get; }
        DateTime? DateValue { get; }
    }
}
