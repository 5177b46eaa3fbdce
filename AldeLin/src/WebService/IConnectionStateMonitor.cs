/*
 * Tracks whether the server is reachable, exposing timeouts, check interval, online state and last
 * exception; checks stop before a SOAP call and restart after one with its outcome.
 */
using System;

namespace AldeLin.WebService
{
    public interface IConnectionStateMonitor
    {
        int TimeoutSec { get; }

        int TimeoutMilisec { get; }

        int IntervalSec { get; }

        bool IsOnline { get; }

        Exception Exception { get; }

        void StopBeforeSoapCall();

        void StartAfterSoapCall(bool afterSuccessfullSoapCall, Exception ex, bool changeState);

        void CheckNow();
    }
}
