/*
 * Runs a server call on a worker thread in cooperation with the shared ConnectionStateMonitor.
 * Call refuses to start while the monitor reports offline, except that an InvalidLicenseException
 * or O365AuthenticationFailedException lets a forced call through. Around the call it may pause
 * the monitor, and in the finally block it restarts the monitor with the state that the call or a
 * connection check revealed. If the call runs longer than 5000 ms, connection checks run on a
 * second thread and repeat while the call is pending. A failed check ends the wait by throwing
 * that check's exception.
 */
using System;
using AldeLin.Login;
using AldeLin.Utils;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;

namespace AldeLin.WebService
{
    public class MonitoredTimeoutSoapCaller
    {
        /// <summary>
        /// The flags connectionStateChangedCallNeeded and par.ForceToSetConnectionMonitoring decide
        /// whether the monitor is paused and restarted. serverCallType is set on ServerCaller
        /// inside both worker threads.
        /// </summary>
        public T Call<T>(Func<T> f, ServerCallParam par, bool connectionStateChangedCallNeeded, ServerCallType serverCallType)
        {
            Trace.LogDebug("MonitoredTimeoutSoapCaller: called");
            #region check for connection errors first
            // Marks a call that goes ahead despite a license or authentication error, so the
            // finally block restarts monitoring with the monitor's own state.
            bool invalidLicenseException = false;
            ConnectionStateMonitor connectionMonitor = ConnectionStateMonitor.Instance;
            // A null monitor skips all checks, pausing and restarting; only a monitor that reports
            // offline blocks the call here.
            if (connectionMonitor != null && connectionMonitor.IsOnline == false)
            {
                Trace.LogDebug("MonitoredTimeoutSoapCaller: monitored connection error");
                if (connectionMonitor.Exception != null)
                {
                    if (connectionMonitor.Exception is InvalidLicenseException ||
                        connectionMonitor.Exception is O365AuthenticationFailedException)
                    {
                        //Nem-e tudunk hívni az adott metódushoz
                        if (!par.ForceCall)
                        {
                            throw connectionMonitor.Exception;
                        }
                        invalidLicenseException = true;
                        //Tovabblépünk valódi hívásnak
                    }
                    else
                    {
                        // Any other stored error is wrapped in RequestTimeoutException, and being
                        // offline with no stored error throws one as well, so the call is not
                        // attempted.
                        throw new RequestTimeoutException(connectionMonitor.Exception);
                    }
                }
                else
                {
                    throw new RequestTimeoutException("Error occured during connection state monitoring");
                }
            }
            #endregion

            #region connection monitoring stop
            if (connectionMonitor != null)
            {
                if (connectionStateChangedCallNeeded || par.ForceToSetConnectionMonitoring)
                {
                    // Paused under the same condition the finally block uses to restart the
                    // monitor, so each stop is paired with a start.
                    connectionMonitor.StopBeforeSoapCall();
                }
            }
            #endregion
            
            var selectedSoapCallParam = new ActionThreadParameters<T>();
            var selectedMonitoringParam = new ActionThreadParameters<object>();
            try
            {
                #region selected soap call
                CallNormalCallInThread(f, selectedSoapCallParam, serverCallType);
                // Example: a call returning in 2 seconds ends here with no connection check, while
                // one still running after 5000 ms enters the loop below.
                if (MNPlatform.Inst.WaitOne(selectedSoapCallParam.ReadyEvent, 5000))
                {
                #region selected soap call finished
                    Trace.LogDebug("MonitoredTimeoutSoapCaller: normal call finished");
                #endregion
                }
                else
                {
                #region selected soap call timeouted
                    Trace.LogDebug("MonitoredTimeoutSoapCaller: normal call timeout expired");
                    #region start monitoring call
                    //Monitorozó saját magát újra fogja szervezni amúgy is, így nincs szükség a monitorozás újraindítására
                    CallConnectionCheckInThread(selectedMonitoringParam, serverCallType);
                    #endregion

                    #region wait results
                    DateTime lastConnectionCheckTime = DateTime.Now;
                    // Each pass waits up to 100 ms on the call and up to 100 ms on a pending
                    // check. The loop ends when the call finishes, or when a check finishes while
                    // IntervalSecs is zero or less. It throws when a check fails.
                    while (true)
                    {
                        if (MNPlatform.Inst.WaitOne(selectedSoapCallParam.ReadyEvent, 100))
                        {
                        #region selected thread finished
                            Trace.LogDebug("MonitoredTimeoutSoapCaller: normal call finished");
                            break;
                        #endregion
                        }
                        // The IsFinished test lets a completed check be handled here only once;
                        // later passes deal with it through the restart and error tests below.
                        if (!selectedMonitoringParam.IsFinished && MNPlatform.Inst.WaitOne(selectedMonitoringParam.ReadyEvent,
                                                                              100
                                                                              ))
                        {
                        #region monitoring thread finished
                            if (selectedMonitoringParam.Ex != null)
                            {
                                Trace.LogDebug(
                                    "MonitoredTimeoutSoapCaller: connection check finished with error");
                                throw selectedMonitoringParam.Ex;
                            }
                            else if (ConnectionStateMonitor.Instance.IntervalSecs <= 0)
                            {
                                break; //Felfüggesztve
                            }
                        #endregion
                        }
                        // Example: with IntervalSecs 3, a 12-second call gets a check at about 5
                        // seconds, and new checks start once the previous one has finished and
                        // more than 3 seconds have passed since it started.
                        if (selectedMonitoringParam.IsFinished &&
                                 ConnectionStateMonitor.Instance.IntervalSecs > 0)
                        {
                            if ((DateTime.Now - lastConnectionCheckTime).TotalSeconds >
                                ConnectionStateMonitor.Instance.IntervalSecs)
                            {
                            #region monitoring thread timeouted
                                Trace.LogDebug(
                                    "MonitoredTimeoutSoapCaller: connection check started again");
                                // The flag and event are reset before reuse so that the next waits
                                // observe the new check instead of the finished one.
                                selectedMonitoringParam.IsFinished = false;
                                selectedMonitoringParam.ReadyEvent.Reset();
                                CallConnectionCheckInThread(selectedMonitoringParam, serverCallType);
                                lastConnectionCheckTime = DateTime.Now;
                                continue;
                            #endregion
                            }
                        }
                        // Catches a failed check whose finish the wait above did not handle
                        // because IsFinished was already set.
                        if (selectedMonitoringParam.IsFinished && selectedMonitoringParam.Ex != null)
                        {
                        #region selected soap thread timeouted or failed and monitoring is invalid
                            Trace.LogDebug("MonitoredTimeoutSoapCaller: connection check finished with error 2.");
                            //Selected soap call surely failed (either timeouted or got an exception) and monitoring is not valid anymore
                            throw selectedMonitoringParam.Ex;
                        #endregion
                        }
                    }
                    #endregion
                    #region check finish reason
                    // After the interval-based break the call may still be running, so this waits
                    // for it with no time limit; if the call already finished, the wait returns at
                    // once.
                    if (selectedMonitoringParam.IsFinished)
                    {
                        //Timeouted (but not failed) soap call and monitoring, let's wait for result
                        selectedSoapCallParam.ReadyEvent.WaitOne();
                    }
                    Trace.LogDebug("MonitoredTimeoutSoapCaller: normal call finished");
                    #endregion
                #endregion
                }
                // The call's own exception is rethrown only after the wait, whether the call
                // failed within 5000 ms or later.
                if (selectedSoapCallParam.Ex != null)
                {
                    Trace.LogDebug("MonitoredTimeoutSoapCaller: error in normal call");
                    throw selectedSoapCallParam.Ex;
                }
                return selectedSoapCallParam.Result;
                #endregion
            }
            finally
            {
                #region connection monitoring start
                if (connectionMonitor != null)
                {
                    if (connectionStateChangedCallNeeded || par.ForceToSetConnectionMonitoring)
                    {
                    #region determine state
                        bool state = false;
                        Exception exception = null;
                        // In the license or authentication case, the monitor restarts with its own
                        // online flag and stored exception, ignoring the call's outcome.
                        if (invalidLicenseException)
                        {
                            //Ha letiltott licensz volt
                            connectionMonitor.StartAfterSoapCall(connectionMonitor.IsOnline, connectionMonitor.Exception, true);
                        }
                        else
                        {
                            // A finished call decides the state: online unless its exception is
                            // one AldeLinServiceCaller.IsDisconnectedException accepts, and only
                            // that exception is passed on. Otherwise a finished check decides. If
                            // neither has finished, the state is offline with no exception.
                            if (selectedSoapCallParam.IsFinished)
                            {
                                state = selectedSoapCallParam.Ex == null ||
                                        !AldeLinServiceCaller.IsDisconnectedException(selectedSoapCallParam.Ex);
                                if (!state)
                                {
                                    exception = selectedSoapCallParam.Ex;
                                }
                            }
                            else if (selectedMonitoringParam.IsFinished)
                            {
                                state = selectedMonitoringParam.Ex == null;
                                exception = selectedMonitoringParam.Ex;
                            }
                            #region call
                            // The last argument is false only when an exception is passed and it
                            // is assignable to par.NotDisplayableExceptionType.
                            connectionMonitor.StartAfterSoapCall(
                                state, exception, par.NotDisplayableExceptionType == null || exception == null ||
                                                  !MNPlatform.Inst.IsTypeAssignableFrom(exception.GetType(),
                                                                                        par.NotDisplayableExceptionType));
                            #endregion
                        }
                    #endregion
                    }
                }
                #endregion
            }
        }
        #region call in thread methods
        /// <summary>
        /// Sets the call type on the shared ServerCaller inside the worker thread before invoking
        /// f, and logs the elapsed time in a finally block so failed calls are timed too. Call
        /// reads the outcome from callParameters.
        /// </summary>
        private static void CallNormalCallInThread<T>(Func<T> f, ActionThreadParameters<T> callParameters, ServerCallType serverCallType)
        {
            ActionHelper.CallInThread(() =>
            {
                Trace.LogDebug("MonitoredTimeoutSoapCaller: call normal soap");
                SessionManager.Instance.ServerCaller.SetCallType(serverCallType);
                DateTime start = MNPlatform.Inst.GetNow();
                try{
                return f();} 
                 finally {
                      DateTime end = MNPlatform.Inst.GetNow();
                      Trace.LogDebug("MonitoredTimeoutSoapCaller: normal soap call finished, elapsed time = {0}", (end - start).ToString() );
                 }
            }
                           , callParameters);
        }
        /// <summary>
        /// Runs ConnectionStateMonitor.CheckNow on a worker thread after setting the call type. It
        /// returns null because Call reads only the failure, from checkParameters.Ex.
        /// </summary>
        private static void CallConnectionCheckInThread(ActionThreadParameters<object> checkParameters, ServerCallType serverCallType)
        {
            ActionHelper.CallInThread(() =>
            {
            Trace.LogDebug("MonitoredTimeoutSoapCaller: check connection");
              SessionManager.Instance.ServerCaller.SetCallType(serverCallType);
              ConnectionStateMonitor.CheckNow();
              return null;
            }, checkParameters);
        }

        #endregion
    }
}
