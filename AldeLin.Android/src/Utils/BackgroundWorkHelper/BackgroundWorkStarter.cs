/*
 * Allows only one background work at a time across the app. Under a static lock, Start checks
 * whether the last helper is still in progress, and only then creates and starts a new one. A call
 * made while work is running is logged and dropped, and its workDone is never invoked.
 */
using System;

namespace AldeLin.Utils.BackgroundWorkHelper
{
    public class BackgroundWorkStarter
    {
        private static object _WorkHelperLock = new object();
        private static IIsInProgress _WorkHelper;

        public static void StartWithRet<T>(IProgressView progressView, Func<IProgressView, T> workToDo, Action<Exception, T> workDone) where T : class
        {
            if (Start(() =>
                {
                    var work = new BackgroundWorkHelper<T>(progressView);
                    work.DoWorkWithRet(workToDo, workDone);
                    return work;
                }) == false)
            {
                Trace.LogError("Thread already started!!!");
            }
        }

        public static void Start(IProgressView progressView, Action<IProgressView> workToDo, Action<Exception> workDone)
        {
            if (Start(() =>
                {
                    var work = new BackgroundWorkHelper<object>(progressView);
                    work.DoWork(workToDo, workDone);
                    return work;
                }) == false)
            {
                Trace.LogError("Thread already started!!!");
            }
        }

        /// <summary>
        /// Creating and starting the helper happen inside the lock, so two concurrent callers
        /// cannot both pass the check.
        /// </summary>
        private static bool Start(Func<IIsInProgress> startFunc)
        {
            lock (_WorkHelperLock)
            {
                if (IsInProgress)
                    return false;

                _WorkHelper = startFunc.Invoke();
                return true;
            }
        }

        /// <summary>
        /// False before any work has started; afterwards it reflects the most recent helper.
        /// </summary>
        public static bool IsInProgress
        {
            get
            {
                lock (_WorkHelperLock)
                {
                    if (_WorkHelper == null) return false;
                    return _WorkHelper.IsInProgress;
                }
            }
        }
    }
}
