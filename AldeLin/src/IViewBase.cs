/*
 * Base view contract: key event hook and handling, UI readiness and destruction.
 */
using System;
using AldeLin.Common.ViewModelController;

namespace AldeLin
{
    public interface IViewBase
    {
        void SetOnKeyEventOccured(Func<MNKeyEventData, bool> onKeyEventOccured);

        bool HandleKeyEvent(MNKeyEventData keyEventData);

        bool IsUIReady { get; }

        void Destroy();
    }
}
