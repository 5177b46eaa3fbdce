/*
 * Runs a server call on a worker thread and waits for it with a timeout and cancellation checks,
 * consulting a shared connection state monitor before, during and after the call. If the monitor
 * already reports offline, the call fails at once with the stored exception or a
 * RequestTimeoutException. When the call outlives the monitor's TimeoutSec, a connection check
 * runs on a second thread and repeats every IntervalSec while the call is pending; a failed check
 * ends the wait by throwing its error. For calls that drive monitoring, the monitor's timer is
 * paused before the call and restarted in the finally block with the outcome. Cancel lets another
 * thread make the waiting loops throw CancelledException.
 */
using AldeLin.Common;
using AldeLin.Login;
using AldeLin.Utils;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;
using System;

namespace AldeLin.WebService
{
    public class MonitoredTimeoutSoapCaller
    {
        /// <summary>
        /// Set by Cancel and never reset, so once canceled, every later Call on this instance
        /// throws CancelledException from its first wait loop.
        /// </summary>
        bool _IsCanceled = false;
        /// <summary>
        /// Fixed at construction; when false, Cancel does nothing.
        /// </summary>
        bool _IsCancelable = false;

        /// <summary>
        /// May be null. Then there is no offline check and no timeout, so Call simply waits for the
        /// normal call to finish.
        /// </summary>
        IConnectionStateMonitor _ConnectionStateMonitor = null;
        bool IsCanceled
        {
            get
            {
                lock (_Lock)
                {
                    return _IsCanceled;
                }
            }
        }

        object _Lock = new object();

        public MonitoredTimeoutSoapCaller(IConnectionStateMonitor connectionStateMonitor, bool isCancelable)
        {
            _ConnectionStateMonitor = connectionStateMonitor;
            _IsCancelable = isCancelable;
        }

        // if monitored thread does not return from soap call until timeout expires, connection check should be started
        public T Call<T>(Func<T> f, ServerCallParam par, bool connectionStateChangedCallNeeded, ServerCallType serverCallType)
        {
            Trace.LogDebug("MonitoredTimeoutSoapCaller: called");

            // True when the monitor is offline with a license or O365 login error but ForceCall
            // lets the call proceed. The finally block then hands the monitor its own state back
            // instead of this call's outcome.
            var connMonitorIgnoredLicenseOrLoginException = false;

            var connectionStateMonitor = _ConnectionStateMonitor;
            if (connectionStateMonitor != null)
            {
                if (!connectionStateMonitor.IsOnline)
                {
                    Trace.LogDebug("MonitoredTimeoutSoapCaller: monitored connection error");
                    if (connectionStateMonitor.Exception != null)
                    {
                        // License and O365 login errors are rethrown unchanged unless ForceCall is
                        // set. Any other stored error is wrapped in RequestTimeoutException, and
                        // an offline monitor without an exception also yields
                        // RequestTimeoutException.
                        if (connectionStateMonitor.Exception is InvalidLicenseException || connectionStateMonitor.Exception is O365AuthenticationFailedException)
                        {
                            // if it is license or login exception, then we should not throw it if it should be ignored.
                            if (!par.ForceCall)
                            {
                                throw connectionStateMonitor.Exception;
                            }

                            connMonitorIgnoredLicenseOrLoginException = true;
                        }
                        else
                        {
                            throw new RequestTimeoutException(connectionStateMonitor.Exception);
                        }
                    }
                    else
                    {
                        throw new RequestTimeoutException("Error occured during connection state monitoring");
                    }
                }
            }


            if (connectionStateMonitor != null)
            {
                // Only calls that drive monitoring pause its timer. The finally block restarts it
                // under the same condition, except when this caller was canceled.
                if (connectionStateChangedCallNeeded || par.ForceToSetConnectionMonitoring)
                {
                    connectionStateMonitor.StopBeforeSoapCall();
                }
            }


            // The worker threads report through these holders: ReadyEvent is signalled on
            // completion, and IsFinished, Ex and Result carry the outcome.
            ActionThreadParameters<T> normalCallParameters = new ActionThreadParameters<T>();
            ActionThreadParameters<Object> checkParameters = new ActionThreadParameters<Object>();

            try
            {
                CallNormalCallInThread(f, normalCallParameters, serverCallType);

                // Without a monitor there is no timeout, and the normal call is awaited until it ends.
                var endTime = connectionStateMonitor != null ? MNPlatform.Inst.GetNow().AddSeconds(connectionStateMonitor.TimeoutSec) : DateTime.MaxValue;
                var isTimeout = true;
                // Waits in short WaitOne slices so cancellation is checked between them. For
                // example, with TimeoutSec 5, endTime is five seconds after the call was started.
                while (MNPlatform.Inst.GetNow() < endTime)
                {
                    HandleCancellation();

                    if (MNPlatform.Inst.WaitOne(normalCallParameters.ReadyEvent, 100))
                    {
                        // normal call finished within timeout range
                        isTimeout = false;
                        break;
                    }

                }

                // isTimeout stays true only when the loop ran out at endTime without the normal
                // call signalling ready.
                if (isTimeout)
                {
                    // call timed out: start connection monitoring
                    Trace.LogDebug("MonitoredTimeoutSoapCaller: normal call timeout expired");

                    CallConnectionCheckInThread(checkParameters, serverCallType);

                    DateTime lastConnectionCheck = MNPlatform.Inst.GetNow();

                    // Read once; interval changes made while this call waits are not seen.
                    int intervalSec = connectionStateMonitor.IntervalSec;
                    while (true)
                    {

                        if (MNPlatform.Inst.WaitOne(normalCallParameters.ReadyEvent, 100))
                        {
                            Trace.LogDebug("MonitoredTimeoutSoapCaller: normal call finished (ready)");
                            break;
                        }

                        HandleCancellation();

                        // The check's event is only awaited while the check is still running. A
                        // successful check with IntervalSec 0 or less ends the loop, and the call
                        // is then awaited below with no time limit.
                        if (!checkParameters.IsFinished && MNPlatform.Inst.WaitOne(checkParameters.ReadyEvent, 100))
                        {
                            if (checkParameters.Ex != null)
                            {
                                Trace.LogDebug("MonitoredTimeoutSoapCaller: connection check finished with error");
                                throw checkParameters.Ex;
                            }
                            
                            if (intervalSec <= 0)
                            {
                                break;
                            }
                        }
                        // Example with IntervalSec 10: a finished check is restarted once more
                        // than 10 seconds have passed since the last one started. The ready event
                        // is reset first, so the wait above does not see the old signal.
                        if (checkParameters.IsFinished && intervalSec > 0)
                        {
                            if ((MNPlatform.Inst.GetNow() - lastConnectionCheck).TotalSeconds > intervalSec)
                            {
                                Trace.LogDebug("MonitoredTimeoutSoapCaller: connection check started again");
                                checkParameters.IsFinished = false;
                                checkParameters.ReadyEvent.Reset();
                                CallConnectionCheckInThread(checkParameters, serverCallType);
                                lastConnectionCheck = MNPlatform.Inst.GetNow();
                            }
                        }
                        // Catches a failed check whose completion showed up through IsFinished
                        // before the event wait above was reached.
                        if (checkParameters.IsFinished && checkParameters.Ex != null)
                        {
                            Trace.LogDebug("MonitoredTimeoutSoapCaller: connection check finished with error 2.");

                            throw checkParameters.Ex;
                        }
                    }

                    // Reached after a break. If the break came from the normal call being ready,
                    // this returns at once; after a successful single check, it waits for the call
                    // while still honouring Cancel.
                    if (checkParameters.IsFinished)
                    {
                        while (!MNPlatform.Inst.WaitOne(normalCallParameters.ReadyEvent, 100))
                        {
                            HandleCancellation();
                        }
                    }
                    Trace.LogDebug("MonitoredTimeoutSoapCaller: normal call finished");
                }

                // The worker's exception is rethrown on the calling thread; otherwise its Result
                // is returned.
                if (normalCallParameters.Ex != null)
                {
                    Trace.LogDebug("MonitoredTimeoutSoapCaller: error in normal call");

                    throw normalCallParameters.Ex;
                }

                return normalCallParameters.Result;
            }
            finally
            {
                if (!IsCanceled && connectionStateMonitor != null)
                    if (connectionStateChangedCallNeeded || par.ForceToSetConnectionMonitoring)
                        // regardless of successful or exceptional ending start connection state monitor -> soap call is finished and monitoring shhould be started anyway
                    {
                        bool isOnline = false;
                        Exception ex = null;
                        // Reports the outcome. If the normal call finished, it counts as online
                        // unless its error is a disconnect per IsDisconnectedException. Otherwise
                        // a finished check decides, and if neither finished, the report is offline
                        // with no exception. For example, a non-disconnect error gives isOnline
                        // true and ex null, so the state change is reported.
                        if (connMonitorIgnoredLicenseOrLoginException)
                        {
                            connectionStateMonitor.StartAfterSoapCall(connectionStateMonitor.IsOnline, connectionStateMonitor.Exception, true);
                        }
                        else
                        {
                            if (normalCallParameters.IsFinished)
                            {
                                isOnline = normalCallParameters.Ex == null || !AldeLinServiceCaller.IsDisconnectedException(normalCallParameters.Ex);
                                if (!isOnline)
                                    ex = normalCallParameters.Ex;
                            }
                            // connection monitoring is on if the timeout is greater than 0
                            else if (checkParameters.IsFinished)
                            {
                                isOnline = checkParameters.Ex == null;
                                ex = checkParameters.Ex;
                            }

                            // The last argument suppresses the state change only when ex is
                            // assignable to par.NotDisplayableExceptionType.
                            connectionStateMonitor.StartAfterSoapCall(
                                isOnline,
                                ex,
                                par.NotDisplayableExceptionType == null || ex == null || !MNPlatform.Inst.IsTypeAssignableFrom(ex.GetType(), par.NotDisplayableExceptionType));
                        }
                    }
            }
        }

        /// <summary>
        /// Only sets the flag; the waiting loops in Call throw at their next HandleCancellation.
        /// </summary>
        public void Cancel()
        {
            if (!_IsCancelable)
            {
                return;
            }

            lock (_Lock)
            {
                _IsCanceled = true;
                Trace.LogDebug("MonitoredTimeoutSoapCaller::Cancel: called");
            }
        }

        private void HandleCancellation()
        {
            if (IsCanceled)
            {
                Trace.LogDebug("MonitoredTimeoutSoapCaller: HandleCancellation: canceled");
                throw new CancelledException();
            }
        }
    
        /// <summary>
        /// Runs f on a worker thread with serverCallType set for its duration, removing it in
        /// finally even when f throws. Call reads the outcome from callParameters.
        /// </summary>
        private void CallNormalCallInThread<T>(Func<T> f, ActionThreadParameters<T> callParameters, ServerCallType serverCallType)
        {
            ActionHelper.CallInThread(() =>
            {
                ThreadHierarchy.Inst.SetName("hcn");

                Trace.LogDebug("MonitoredTimeoutSoapCaller: call normal soap");
                var now = MNPlatform.Inst.GetNow();
                
                ServerCallTypeContainer.Inst.Set(serverCallType);
                try
                {
                    return f();
                }
                finally
                {
                    ServerCallTypeContainer.Inst.Remove();
                    var after = MNPlatform.Inst.GetNow();
                    Trace.LogDebug("MonitoredTimeoutSoapCaller: normal soap call finished, elapsed time = {0}", (after - now).ToString());
                }
            },
                callParameters);
        }

        /// <summary>
        /// Runs the monitor's CheckNow on another thread under the same call type. The null return
        /// only satisfies the result-returning delegate shape.
        /// </summary>
        private void CallConnectionCheckInThread(ActionThreadParameters<Object> checkParameters, ServerCallType serverCallType)
        {
            ActionHelper.CallInThread(() =>
            {
                ThreadHierarchy.Inst.SetName("hcc");

                Trace.LogDebug("MonitoredTimeoutSoapCaller: check connection");
                ServerCallTypeContainer.Inst.Set(serverCallType);
                try
                {
                    _ConnectionStateMonitor.CheckNow();
                }
                finally
                {
                    ServerCallTypeContainer.Inst.Remove();
                }
                return null;
            },
                checkParameters);
        }
    }
}
