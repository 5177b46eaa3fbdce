using System;
using AldeLin.Common;

namespace AldeLin.Utils
{
    /// <summary>
    /// Provides support for using threads that can return data when they are ready.
    /// </summary>
    /// <remarks>
    /// This class is suitable for implementing a synchronous function over an asynchronous one.
    /// Note that most Windows Phone API calls are asynchronous, so this class is important.
    /// Otherwise, they don't return data when the call is finished. They just call the completed handler.
    /// </remarks>
    public static class ActionHelper
    {
        /// <summary>
        /// Call the provided action if it is not null.
        /// </summary>
        /// <param name="action">The action that might be called. It is allowed to be null.</param>
        public static void Call(Action action)
        {
            if (action != null)
            {
                action();
            }
        }

        /// <summary>
        /// Call the provided action if it is not null.
        /// </summary>
        /// <param name="action">The action that might be called. It may be null.</param>
        /// <param name="param">The parameter that action accepts.</param>
        public static void Call<T>(Action<T> action, T param)
        {
            if (action != null)
            {
                action(param);
            }
        }

        /// <summary>
        /// Runs an action in a thread to produce a result.
        /// </summary>
        /// <param name="func">The action to be executed in the thread.</param>
        /// <param name="parameters">Receives the result, the exception and the ready signal of the thread.</param>
        /// <remarks>
        /// This function is suitable for implementing a synchronous function
        /// over an asynchronous one.
        /// Note that most Windows Phone API calls are asynchronous, so this function is important.
        /// Otherwise, they don't return data when the call is finished. They just call the completed handler.
        /// The thread wraps the function into an action, so the function doesn't return a value,
        /// but the returned value is stored in the parameters object.
        /// </remarks>
        public static void CallInThread<T>(Func<T> func, ActionThreadParameters<T> parameters)
        {
            // Captured on the calling thread so the worker can record its parent in
            // ThreadHierarchy.
            int parentThreadId = MNPlatform.Inst.ThreadFunctions.GetThreadId();
            MNPlatform.Inst.StartThread(() =>
            {
                int? originalThreadId = ThreadHierarchy.Inst.Set(parentThreadId);

                try
                {
                    try
                    {
                        // The exception is kept rather than rethrown so the waiter gets it; the
                        // ready signal is always raised after success or failure.
                        parameters.Result = func();
                    }
                    catch (Exception ex)
                    {
                        Trace.LogError(ex);
                        parameters.Ex = ex;
                    }

                    // Set before the event so a woken waiter already sees IsFinished true.
                    parameters.IsFinished = true;
                    parameters.ReadyEvent.Set();
                }
                finally
                {
                    // Restores the previous mapping even if signalling throws.
                    ThreadHierarchy.Inst.Remove(originalThreadId);
                }
            }
            );
        }

        /// <summary>
        /// Runs an action in a thread to produce a result, waits for its termination and returns the result.
        /// </summary>
        /// <param name="func">The action to be executed in the thread.</param>
        /// <remarks>
        /// This function is suitable for implementing a synchronous function
        /// over an asynchronous one, and block tilll the thread function terminates.
        /// </remarks>
        public static T CallInThread<T>(Func<T> func, Func<bool> isCancelled)
        {
            ActionThreadParameters<T> parameters = new ActionThreadParameters<T>();

            CallInThread<T>(func, parameters);
            // Polls every 100 ms so that cancellation is checked; a cancelled call leaves the
            // worker running and throws at once.
            while (!MNPlatform.Inst.WaitOne(parameters.ReadyEvent, 100))
            {
                if (isCancelled())
                {
                    throw new Common.CancelledException();
                }
            }

            if (parameters.Ex != null)
            {
                // Rethrowing the stored exception replaces its original stack trace.
                throw parameters.Ex;
            }

            return parameters.Result;
        }

        /// <summary>
        /// Runs an action in a thread.
        /// </summary>
        /// <param name="func">The action to be executed in the thread.</param>
        /// <remarks>
        /// This function is suitable for starting an asynchronous function without knowing
        /// whether it has returned or not.
        /// </remarks>
        public static void CallInThread(Action func)
        {
            int parentThreadId = MNPlatform.Inst.ThreadFunctions.GetThreadId();
            MNPlatform.Inst.StartThread(() =>
            {
                int? originalThreadId = ThreadHierarchy.Inst.Set(parentThreadId);

                try
                {
                    // Exceptions are neither caught nor logged here; only the thread mapping is
                    // cleaned up.
                    func();
                }
                finally
                {
                    ThreadHierarchy.Inst.Remove(originalThreadId);
                }
            }
            );
        }
    }
}
