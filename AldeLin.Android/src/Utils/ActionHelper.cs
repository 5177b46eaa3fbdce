/*
 * Invokes callbacks only when they are non-null, and runs a function on a platform-started thread,
 * handing back its result or exception through a parameters object whose ReadyEvent is signalled
 * when the function ends.
 */
using System;

namespace AldeLin.Utils
{
    public static class ActionHelper
    {
        public static void Call(Action action)
        {
            if (action != null)
            {
                action();
            }
        }

        public static void Call<T>(Action<T> action, T param)
        {
            if (action != null)
            {
                action(param);
            }
        }

        public static void CallInThread<T>(Func<T> func, ActionThreadParameters<T> parameters)
        {
            MNPlatform.Inst.StartThread(() =>
            {
                try
                {
                    parameters.Result = func();
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                    parameters.Ex = ex;
                }
                // Set on success and failure alike, and before the event, so a thread woken by
                // ReadyEvent already sees it true.
                parameters.IsFinished = true;
                parameters.ReadyEvent.Set();
            });
        }
    }
}
