/*
 * Time-only editor with a nullable TimeValue and current and clear callbacks.
 */
using System;

namespace AldeLin.Card.ModifyControl
{
    public interface ITimeEditorView : IViewBase
    {
        void InitWithTime(DateTime? time, Action currentClicked, Action clearClicked);

        DateTime? TimeValue { get; }
    }
}
