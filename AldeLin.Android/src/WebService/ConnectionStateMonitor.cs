/*
 * Tracks whether the web service is reachable by rechecking it on a repeating timer while running.
 * It publishes each change of online state and error to `ConnectionStateManager`.
 * StopBeforeSoapCall and StartAfterSoapCall bracket regular SOAP calls so the periodic check
 * pauses while one is in flight. They are counted, so nested brackets restart the timer only after
 * the last call ends. All state sits behind one lock. Timer start and stop are queued onto the
 * main thread, while each check runs on a separate thread. ConnectionStateMonitorHelper starts the
 * monitor with the interval taken from client or general settings.
 */
using System;
using AldeLin.Utils;
using AldeLin.WebService.Caller;

namespace AldeLin.WebService
{
	public class ConnectionStateMonitor
	{
		public static readonly int[] INTERVALS = { 5, 10, 30, 60 }; //sec

		public const int TIME_OUT_SEC = 5;
		/// <summary>
		/// 5 × 1000 = 5000 ms, matching TIME_OUT_SEC.
		/// </summary>
		public const int TIME_OUT_MSEC = TIME_OUT_SEC * 1000;

		private static ConnectionStateMonitor __Instance;
		/// <summary>
		/// Created lazily on first access. The constructor is protected, so this property is the
		/// only way to get an instance.
		/// </summary>
		public static ConnectionStateMonitor Instance
		{
			get
			{
				if (__Instance == null)
				{
					__Instance = new ConnectionStateMonitor();
				}
				return __Instance;
			}
		}

		/// <summary>
		/// Guards every field below. C# `lock` is re-entrant, so methods that already hold it can
		/// call StartTimer or StopTimer, which lock it again.
		/// </summary>
		private object _Lock = new object();
		
		private ITimer _Timer;
		private bool _IsOnline;
		private Exception _Exception;
		private int _IntervalSecs;

		/// <summary>
		/// Incremented by StartAfterSoapCall, decremented by StopBeforeSoapCall and set to 0 by
		/// Start. A negative value means a call is still in flight, so StartTimer does nothing.
		/// </summary>
		private int _NumberOfSoapCallStopes;
		private bool _IsRunning;
		
		public bool IsOnline 
		{ 
			get 
			{
				lock (_Lock)
				{
					// With monitoring disabled (interval 0 or less), the connection is always
					// reported as online.
					if (_IntervalSecs <= 0)
					{
						return true;
					}

					return _IsOnline;
				}
			}
			private set
			{
				lock (_Lock)
				{
					_IsOnline = value;
				}
			}
		}

		public Exception Exception
		{
			get 
			{
				lock (_Lock)
				{
					return _Exception;
				}
			}
			private set
			{
				lock (_Lock)
				{
					_Exception = value;
				}
			}
		}

		public int IntervalSecs
		{
			get 
			{
				lock (_Lock)
				{
					return _IntervalSecs;
				}
			}
			private set
			{
				lock (_Lock)
				{
					_IntervalSecs = value;
				}
			}
		}

		/// <summary>
		/// Stopped means either Stop has been called or the interval is not positive. Either one
		/// suppresses checks and notifications.
		/// </summary>
		private bool IsStopped { get { lock (_Lock) { return !_IsRunning || _IntervalSecs <= 0; } } }

		protected ConnectionStateMonitor()
		{
			_IsOnline = true; // optimistic
		}

		public void Reset()
		{
			SetConnectionState(true, null);
		}

		/// <summary>
		/// Resets the SOAP-call counter and marks the monitor as running. A non-null exception is
		/// reported as offline before the first timer is armed.
		/// </summary>
		public void Start(int intervalSecs, Exception ex)
		{
			Trace.LogInfo("ConnectionStateMonitor::Start: (" + intervalSecs + ")");

			lock (_Lock)
			{
				_IntervalSecs = intervalSecs;
				_NumberOfSoapCallStopes = 0;
				_IsRunning = true;
			}

			if (ex != null)
			{
				SetConnectionState(false, ex);
			}

			StartTimer();
		}

		/// <summary>
		/// When `changeState` is set, the outcome of the SOAP call is reported as the new state.
		/// Example: two nested StopBeforeSoapCall calls leave the counter at -2. The first matching
		/// call here raises it to -1 and no timer starts. The second raises it to 0 and the timer
		/// starts.
		/// </summary>
		public void StartAfterSoapCall(bool afterSuccessfullSoapCall, Exception ex, bool changeState)
		{
			Trace.LogDebug("ConnectionStateMonitor::StartAfterSoapCall: (" + afterSuccessfullSoapCall + ", ex = " + ex + " )");

			if (changeState)
			{
				SetConnectionState(afterSuccessfullSoapCall, ex);
			}

			lock (_Lock)
			{
				_NumberOfSoapCallStopes++;
				StartTimer();
			}
		}

		/// <summary>
		/// Does nothing while a SOAP call is pending, while not running or while the interval is
		/// not positive. The timer is created on first use. The interval is copied under the lock
		/// so the queued start uses the value seen here.
		/// </summary>
		private void StartTimer()
		{
			Trace.LogDebug("ConnectionStateMonitor::StartTimer");

			int intervalSecs;
			lock (_Lock)
			{
				// no timer if all SoapCallStopBefore is not annulated or Monitor is not running
				if (_NumberOfSoapCallStopes < 0 || !_IsRunning)
				{
					return;
				}

				intervalSecs = _IntervalSecs;
				if (intervalSecs <= 0)
				{
					return;
				}

				if (_Timer == null)
				{
					_Timer = MNPlatform.Inst.CreateTimer();
				}
			}

			// timer must be startet on main thread
			MNPlatform.Inst.BeginInvoke(() =>
			{
				_Timer.Start(OnTimerExpired, intervalSecs * 1000);
			});

			Trace.LogDebug("ConnectionStateMonitor::StartTimer: timer started");
		}

		/// <summary>
		/// Changing from a non-positive to a positive interval starts the timer, and changing to a
		/// non-positive one stops it. Changing between two positive values does not restart a
		/// running timer. The new value takes effect at the next StartTimer.
		/// </summary>
		public void SetInterval(int intervalSecs) 
		{
			lock (_Lock)
			{
				if(_IntervalSecs == intervalSecs)
				{
					return;
				}

				Trace.LogInfo("ConnectionStateMonitor::SetInterval: interval changed to " + intervalSecs);

				int oldValue = _IntervalSecs;
				_IntervalSecs = intervalSecs;

				if (oldValue <= 0)
				{
					StartTimer();
					return;
				}

				if (_IntervalSecs <= 0)
				{
					StopTimer();
					return;
				}
			}
		}

		/// <summary>
		/// Setting the interval to 0 makes IsOnline report true from now on.
		/// </summary>
		public void Stop()
		{
			Trace.LogInfo("ConnectionStateMonitor::Stop");
			lock (_Lock)
			{
				_IntervalSecs = 0;
				_IsRunning = false;
				StopTimer();
			}
		}

		/// <summary>
		/// The timer is stopped only for the outermost call (counter still non-negative) while
		/// running. Every call decrements the counter, so each one needs a matching
		/// StartAfterSoapCall.
		/// </summary>
		public void StopBeforeSoapCall()
		{
			Trace.LogDebug("ConnectionStateMonitor::StopTimer");
	
			lock (_Lock)
			{
				if (_NumberOfSoapCallStopes >= 0 && _IsRunning)
				{
					StopTimer();
				}
				
				_NumberOfSoapCallStopes--;
			}
		}

		/// <summary>
		/// Runs the check synchronously without updating the stored state. Exceptions go to the
		/// caller.
		/// </summary>
		public static void CheckNow()
		{
			CheckConnectionReal();
		}

		/// <summary>
		/// The stop is queued onto the main thread, the same thread that starts the timer.
		/// </summary>
		private void StopTimer()
		{
			Trace.LogDebug("ConnectionStateMonitor::StopTimer:");

			if (_Timer == null)
			{
				return;
			}
			
			MNPlatform.Inst.BeginInvoke(() =>
			{
				_Timer.Stop();
			});
		}

		/// <summary>
		/// Runs the check on a new thread so it does not block the caller. IsStopped is tested
		/// again inside that thread because Stop may run before the thread starts.
		/// </summary>
		private void OnTimerExpired()
		{
			Trace.LogDebug("ConnectionStateMonitor::OnTimerExpired");
	
			lock (_Lock)
			{
				if (IsStopped)
				{
					Trace.LogDebug("ConnectionStateMonitor::OnTimerExpired: stopped");
					return;
				}

				MNPlatform.Inst.StartThread(()=>
				{
					lock (_Lock)
					{
						if (IsStopped)
						{
							Trace.LogDebug("ConnectionStateMonitor::OnTimerExpired: stopped");
							return;
						}
					}

					CheckConnection();
				});
			}
		}

		/// <summary>
		/// Success marks the connection online and any exception marks it offline. `finally` arms
		/// the timer again in both cases, so checks continue at the current interval until stopped.
		/// </summary>
		private void CheckConnection()
		{
			try
			{
				CheckConnectionReal();

				SetConnectionState(true, null);
			}
			catch (Exception ex)
			{
				Trace.LogError(ex);
				SetConnectionState(false, ex);
			}
			finally
			{
				StartTimer();
			}
		}

		/// <summary>
		/// Returns silently when there is no session or no server caller. License handling runs
		/// before the call-type switch and the connection check. Its exceptions, and those of
		/// CheckConnection, reach the caller.
		/// </summary>
		private static void CheckConnectionReal()
		{
			var sm = SessionManager.Instance;
			if (sm == null)
			{
				return;
			}

			// keep license Online alive
			new ConfigurationDownloader(null, sm.LoginConfiguration, sm.O365AuthResult).LicenseHandling(checkOnly: true, differentServiceCode: false);

			var caller = sm.ServerCaller;
			if (caller == null)
			{
				return;
			}

			caller.SetCallType(ServerCallType.ConnectionCheck);

			caller.CheckConnection(TIME_OUT_SEC);
		}

		/// <summary>
		/// The new state is stored even while stopped, but listeners are notified only while
		/// running. The notification is sent after the lock is released.
		/// </summary>
		private void SetConnectionState(bool isOnline, Exception ex)
		{
			lock (_Lock)
			{
				IsOnline = isOnline;
				Exception = ex;
			
				if (IsStopped)
					return;
			}

			ConnectionStateManager.Inst.OnConnectionStateChanged(isOnline, ex);
		}
	}

	public static class ConnectionStateMonitorHelper
	{
		public static void Start()
		{
			Start(null);
		}

		/// <summary>
		/// Does nothing when `ConnectionStateManager` reports that no online call is possible.
		/// </summary>
		public static void Start(Exception ex)
		{
			if (!ConnectionStateManager.Inst.IsOnlineCallPossible)
			{
				return;
			}

			ConnectionStateMonitor.Instance.Start(GetInterval(), ex);
		}

		/// <summary>
		/// The per-login "ConnMonitoringInterval" value applies only when the general settings
		/// allow the client to set it. Otherwise the general setting's interval is used.
		/// </summary>
		public static int GetInterval()
		{
			if (SessionManager.Instance.GeneralSetting.IsConnectionStateMonitoringSetByClient)
			{
				return SessionManager.Instance.SettingsByLogin.LoadSettingInt("ConnMonitoringInterval");
			}

			return SessionManager.Instance.GeneralSetting.ConnectionStateMonitoringInterval;
		}
	}
}
