using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.WebService


{
    /// <summary>
    /// A server hívás módját lehet elvégezni
    /// </summary>
    public class ServerCallParam
    {
        /// <summary>
        /// This property is Obsolete, becouse it confuses with ForceCall
        /// </summary>
        public bool WaitForLogout { get; set; }
        public bool UseConnectionMonitoring { get; set; }

        /// <summary>
        /// True, ha a hívást akkor is le kell futtatni, ha a state nem megfelő vagy le van tiltva a kapcsolat követés.
        /// </summary>
        public bool ForceCall { get; set; }

        /// <summary>
        /// True, if in case of an authentuintucation exception due to O365 tokent expired we want to retry the action in login process and do not want to fall back to beginning.
        /// </summary>
        public bool RetryOnO365AuthError {get;set; }
        public Type NotDisplayableExceptionType { get; set; }
        public bool ForceToSetConnectionMonitoring { get; set;}

        /// <summary>
        /// Specifies whether a server call could be canceled by cancelconnection call
        /// </summary>
        public bool IsCancelable { get; set; }

        /// <summary>
        /// Defaults: monitoring, waiting for logout, O365 retry and cancelation are on; ForceCall
        /// and ForceToSetConnectionMonitoring stay false.
        /// </summary>
        public ServerCallParam()
        {
            UseConnectionMonitoring = true;
            WaitForLogout = true;
            RetryOnO365AuthError = true;
            IsCancelable = true;
        }
    }

	/// <summary>
	/// Keeps a stack of call types per thread id so nested server calls can override the type and
	/// restore the outer one when they finish.
	/// </summary>
	public class ServerCallTypeContainer
	{
        private static ServerCallTypeContainer __Instance = new ServerCallTypeContainer();
        
        /// <summary>
        /// Keyed by the platform thread id; a list exists only while that thread has at least one
        /// type pushed.
        /// </summary>
        Dictionary<int, List<WebService.Caller.ServerCallType>> _ServerCallTypesByThreadId = new Dictionary<int, List<WebService.Caller.ServerCallType>>();
        object _Lock = new object();

        private ServerCallTypeContainer()
        {   
        }
        public static ServerCallTypeContainer Inst
        {
            get
            {
                return __Instance;
            }
        }
        
        /// <summary>
        /// Pushes a type for the calling thread; each Set must be paired with one Remove on the
        /// same thread, or the entry never goes away.
        /// </summary>
        public void Set(WebService.Caller.ServerCallType type)
        {
            lock (_Lock)
            {
                // The id is read inside the lock, so the lookup and the insert use the same key.
                int thread = Utils.MNPlatform.Inst.ThreadFunctions.GetThreadId();

                List<WebService.Caller.ServerCallType> serverCallType;
                if (!_ServerCallTypesByThreadId.TryGetValue(thread, out serverCallType))
                {
                    serverCallType = new List<Caller.ServerCallType>();
                    _ServerCallTypesByThreadId[thread] = serverCallType;
                }
                serverCallType.Add(type);
            }
        }
        /// <summary>
        /// Returns the most recently pushed type for this thread, or Normal when nothing is pushed.
        /// </summary>
        public WebService.Caller.ServerCallType Get()
        {
            lock (_Lock)
            {
                List<WebService.Caller.ServerCallType> serverCallType;
                if (!_ServerCallTypesByThreadId.TryGetValue(Utils.MNPlatform.Inst.ThreadFunctions.GetThreadId(), out serverCallType))
                {
                    return WebService.Caller.ServerCallType.Normal;
                }
                // Never empty here, because Remove deletes the entry once its list reaches zero.
                return serverCallType.Last();
            }
        }
        /// <summary>
        /// Pops the latest type for the calling thread; a call with nothing pushed does nothing.
        /// </summary>
        public void Remove()
        {
            lock (_Lock)
            {
                int thread = Utils.MNPlatform.Inst.ThreadFunctions.GetThreadId();

                List<WebService.Caller.ServerCallType> serverCallType;
                if (_ServerCallTypesByThreadId.TryGetValue(thread, out serverCallType))
                {
                    serverCallType.RemoveAt(serverCallType.Count - 1);
                    // The empty list is dropped so Get falls back to Normal and Last is never
                    // called on an empty list.
                    if (serverCallType.Count == 0)
                        _ServerCallTypesByThreadId.Remove(thread);
                }
            }
        }

    }

}
