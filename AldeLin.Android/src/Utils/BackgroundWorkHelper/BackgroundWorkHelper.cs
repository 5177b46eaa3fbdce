/*
 * Runs one piece of work on a platform thread while a progress view is shown, then passes the
 * result or the thrown exception to a completion callback through the view's InvokeFinished.
 * DoWork (no result) and DoWorkWithRet store their delegates, and ThreadFunction picks the mode by
 * whether _WorkToDo is set. A lock guards _InProgress: it is set before the thread starts and
 * cleared once the work ends, before the completion callback runs. User idle detection is switched
 * off at start and back on in OnWorkDone. ThreadFunction nulls _ProgressView at the end, so an
 * instance serves one run only.
 */
using System;
using System.Collections.Generic;

namespace AldeLin.Utils.BackgroundWorkHelper
{
    public class BackgroundWorkHelper<RETURN_TYPE> : IIsInProgress where RETURN_TYPE : class
    {
        private Action<IProgressView> _WorkToDo;
        private Action<Exception> _WorkDone;

        private Func<IProgressView, RETURN_TYPE> _WorkToDoWithRet;
        private Action<Exception, RETURN_TYPE> _WorkDoneWithRet;

        private IProgressView _ProgressView;
        
        private bool _InProgress;
        private object _InProgressLock = new object();

        public BackgroundWorkHelper(IProgressView progressView)
        {
            _ProgressView = progressView;
        }

        /// <summary>
        /// _InProgress is set before the thread starts, so IsInProgress is already true when this
        /// call returns.
        /// </summary>
        public void DoWorkWithRet(Func<IProgressView, RETURN_TYPE> workToDo, Action<Exception, RETURN_TYPE> workDone)
        {
            lock (_InProgressLock)
            {
                _InProgress = true;
            }

            _WorkToDoWithRet = workToDo;
            _WorkDoneWithRet = workDone;

            _ProgressView.IsProgressVisible = true;
            _ProgressView.IsBackgroundWorkerFinished = false;
            MNPlatform.Inst.SetUserIdleDetectionMode(false);
            MNPlatform.Inst.StartThread(() => ThreadFunction());
        }

        public void DoWork(Action<IProgressView> workToDo, Action<Exception> workDone)
        {
            lock (_InProgressLock)
            {
                _InProgress = true;
            }

            _WorkToDo = workToDo;
            _WorkDone = workDone;

            _ProgressView.IsProgressVisible = true;
            _ProgressView.IsBackgroundWorkerFinished = false;
            MNPlatform.Inst.SetUserIdleDetectionMode(false);
            MNPlatform.Inst.StartThread(() => ThreadFunction());
        }

        /// <summary>
        /// Runs on the worker thread. A thrown exception is logged and kept, and the work delegates
        /// are cleared either way. The completion payload pairs the result, the exception or null
        /// with the view. The view travels in that pair because _ProgressView is nulled in finally,
        /// possibly before OnWorkDone runs.
        /// </summary>
        public void ThreadFunction()
        {
            Exception exWork = null;
            RETURN_TYPE returnObj = default(RETURN_TYPE);

            try
            {
                if (_WorkToDo != null)
                {
                    _WorkToDo.Invoke(_ProgressView);
                }
                else
                {
                    returnObj = _WorkToDoWithRet.Invoke(_ProgressView);
                }
            }
            catch (Exception exc)
            {
                Trace.LogError(exc);
                exWork = exc;
            }
            finally
            {
                _WorkToDo = null;
                _WorkToDoWithRet = null;
            }

            // Cleared before dispatching completion, so a completion callback can start new work
            // through BackgroundWorkStarter.
            _ProgressView.IsBackgroundWorkerFinished = true;
            lock (_InProgressLock)
            {
                _InProgress = false;
            }

            try
            {
                if (exWork != null)
                {
                    _ProgressView.InvokeFinished(OnWorkDone, new KeyValuePair<object, IProgressView>(exWork, _ProgressView));
                }
                else if (_WorkDoneWithRet != null)
                {
                    _ProgressView.InvokeFinished(OnWorkDone, new KeyValuePair<object, IProgressView>(returnObj, _ProgressView));
                }
                else
                {
                    _ProgressView.InvokeFinished(OnWorkDone, new KeyValuePair<object, IProgressView>(null, _ProgressView));
                }
            }
            catch (Exception exc)
            {
                Trace.LogError(exc);
            }
            finally
            {
                lock (_InProgressLock)
                {
                    _InProgress = false;
                }

                _ProgressView = null;
            }
        }

        /// <summary>
        /// Runs via InvokeFinished. It hides the progress view, turns idle detection back on, then
        /// calls the done callback of whichever mode was used, with the exception or the result.
        /// Both done callbacks are cleared afterwards, even if they throw.
        /// </summary>
        private void OnWorkDone(object param)
        {
            try
            {
                //drop progress dialog
                (((KeyValuePair<object, IProgressView>)param).Value as IProgressView).IsProgressVisible = false;
            }
            catch (Exception exc)
            {
                Trace.LogError(exc);
            }

            object retVal = ((KeyValuePair<object, IProgressView>)param).Key;
            try
            {
                MNPlatform.Inst.SetUserIdleDetectionMode(true);
                //if work already done with exception then invoke _WorkDone   
                if (retVal is Exception)
                {
                    if (_WorkDoneWithRet != null)
                        _WorkDoneWithRet.Invoke(retVal as Exception, null);
                    else
                        _WorkDone.Invoke(retVal as Exception);

                    return;
                }

                //if work already done correctly then invoke _WorkDoneWithRet
                if (_WorkDoneWithRet != null)
                    _WorkDoneWithRet.Invoke(null, retVal as RETURN_TYPE);
                else //or _WorkDone
                    _WorkDone.Invoke(null);
            }
            finally
            {
                _WorkDoneWithRet = null;
                _WorkDone = null;
            }
        }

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
