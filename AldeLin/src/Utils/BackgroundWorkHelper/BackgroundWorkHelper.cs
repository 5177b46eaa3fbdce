/*
 * Runs one piece of background work at a time. The static starter keeps the latest helper under a
 * lock and refuses new work while that helper reports it is in progress. Each helper shows the
 * progress view, turns off user idle detection and runs the work through
 * ActionHelper.CallInThread. The exception or result then goes to the view's InvokeFinished, whose
 * callback hides the view, restores idle detection and calls workDone.
 */
using System;
using System.Collections.Generic;
using AldeLin.Utils;

namespace AldeLin.Utils.BackgroundWorkHelper
{
    public class BackgroundWorkStarter
    {
        public static void StartWithRet<T>(IProgressView progressView, Func<IProgressView, T> workToDo, Action<Exception, T> workDone) where T : class
        {
            // A refused start only logs an error, and its workDone is not called.
            if (!Start(() => { var bwh = new BackgroundWorkHelper<T>(progressView); bwh.DoWorkWithRet(workToDo, workDone); return bwh; }))
            {
                Trace.LogError($"Thread already started!!!");
            }
        }

        public static void Start(IProgressView progressView, Action<IProgressView> workToDo, Action<Exception> workDone)
        {
            if (!Start(() => { var bwh = new BackgroundWorkHelper<Object>(progressView); bwh.DoWork(workToDo, workDone); return bwh; }))
            {
                Trace.LogError($"Thread already started!!!");
            }
        }

        /// <summary>
        /// Guards _WorkHelper, which holds the last started helper and is never reset to null after
        /// its work ends.
        /// </summary>
        private static Object _WorkHelperLock = new object();
        private static IIsInProgress _WorkHelper = null;

        private static bool Start(Func<IIsInProgress> startFunc)
        {
            // The check and the launch share one lock, so two concurrent calls cannot both pass
            // the check.
            lock (_WorkHelperLock)
            {
                if (IsInProgress)
                    return false;

                _WorkHelper = startFunc();
                return true;
            }
        }

        public static bool IsInProgress
        {
            get
            {
                lock (_WorkHelperLock)
                {
                    if (_WorkHelper == null)
                        return false;

                    return _WorkHelper.IsInProgress;
                }
            }
        }
    }

    public class BackgroundWorkHelper<RETURN_TYPE> : IIsInProgress where RETURN_TYPE : class
    {
        public BackgroundWorkHelper(IProgressView progressView)
        {
            _ProgressView = progressView;
        }

        public void DoWorkWithRet(Func<IProgressView, RETURN_TYPE> workToDo, Action<Exception, RETURN_TYPE> workDone)
        {
            lock (_InProgressLock) { _InProgress = true; }
            _WorkToDoWithRet = workToDo;
            _WorkDoneWithRet = workDone;
            _ProgressView.IsProgressVisible = true;
            _ProgressView.IsBackgroundWorkerFinished = false;
            // Turned back on in OnWorkDone once the completion callback runs.
            MNPlatform.Inst.SetUserIdleDetectionMode(false);
            ActionHelper.CallInThread(() => ThreadFunction());
        }

        public void DoWork(Action<IProgressView> workToDo, Action<Exception> workDone)
        {
            lock (_InProgressLock) { _InProgress = true; }
            _WorkToDo = workToDo;
            _WorkDone = workDone;
            _ProgressView.IsProgressVisible = true;
            _ProgressView.IsBackgroundWorkerFinished = false;
            MNPlatform.Inst.SetUserIdleDetectionMode(false);
            ActionHelper.CallInThread(() => ThreadFunction());
        }

        public void ThreadFunction()
        {
            Exception ex = null;
            RETURN_TYPE retVal = default(RETURN_TYPE);

            try
            {
                // DoWork sets _WorkToDo and DoWorkWithRet leaves it null, so this branch picks
                // whichever entry point was used.
                if (_WorkToDo != null)
                    _WorkToDo(_ProgressView);
                else
                    retVal = _WorkToDoWithRet(_ProgressView);
            }
            catch (Exception ex2)
            {
                // Failures are caught and handed to workDone instead of escaping the worker
                // thread.
                Trace.LogError(ex2);
                ex = ex2;
            }
            finally
            {
                // Only the work delegates are cleared here, because OnWorkDone still needs the
                // done delegates and clears them itself.
                _WorkToDo = null;
                _WorkToDoWithRet = null;
            }

            _ProgressView.IsBackgroundWorkerFinished = true;

            // Clearing the flag before the completion callback lets the starter accept new work
            // while this helper's workDone is still pending.
            lock (_InProgressLock) { _InProgress = false; }
            try
            {
                // The pair's key is the exception, the result, or null for work without a return
                // value. For example, a failing DoWork call passes its exception.
                if (ex != null)
                    _ProgressView.InvokeFinished(OnWorkDone, new KeyValuePair<Object, IProgressView>(ex, _ProgressView));
                else if (_WorkDoneWithRet != null)
                    _ProgressView.InvokeFinished(OnWorkDone, new KeyValuePair<Object, IProgressView>(retVal, _ProgressView));
                else
                    _ProgressView.InvokeFinished(OnWorkDone, new KeyValuePair<Object, IProgressView>(null, _ProgressView));
            }
            catch (Exception ex2)
            {
                Trace.LogError(ex2);
            }
            finally
            {
                lock (_InProgressLock) { _InProgress = false; }
                // OnWorkDone reads the view from the pair rather than from this field, because the
                // field is cleared here whether or not the callback has run yet.
                _ProgressView = null;
            }
        }

        private void OnWorkDone(Object param)
        {
            // Hiding the view is guarded on its own so that a failure there still lets workDone
            // run.
            try { ((KeyValuePair<Object, IProgressView>)param).Value.IsProgressVisible = false; }
            catch (Exception ex) { Trace.LogError(ex); }

            Object retVal = ((KeyValuePair<Object, IProgressView>)param).Key;
            try
            {
                MNPlatform.Inst.SetUserIdleDetectionMode(true);
                if (retVal is Exception)
                {
                    // A failed run passes default(RETURN_TYPE), which is null given the class
                    // constraint, to the typed callback.
                    if (_WorkDoneWithRet != null)
                        _WorkDoneWithRet((Exception)retVal, default(RETURN_TYPE));
                    else
                        _WorkDone((Exception)retVal);
                }
                else
                {
                    if (_WorkDoneWithRet != null)
                        _WorkDoneWithRet(null, (RETURN_TYPE)retVal);
                    else
                        _WorkDone(null);
                }
            }
            finally
            {
                // Both are cleared so the helper drops its references to the callbacks after
                // reporting.
                _WorkDoneWithRet = null;
                _WorkDone = null;
            }
        }

        Action<IProgressView> _WorkToDo;
        Action<Exception> _WorkDone;

        Func<IProgressView, RETURN_TYPE> _WorkToDoWithRet;
        Action<Exception, RETURN_TYPE> _WorkDoneWithRet;

        IProgressView _ProgressView = null;
        bool _InProgress = false;
        Object _InProgressLock = new object();

        public bool IsInProgress
        {
            get
            {
                lock (_InProgressLock)
                {
                    return _InProgress;
                }
            }
        }
    }
}
