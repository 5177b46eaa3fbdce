/*
 * Describes one login or mode switch: the goal, the current, previous and configured connection
 * modes, and two force flags. The read-only properties derive the login type and other flags from
 * Goal and CurrentConnMode. CurrentConnMode is the only property with a public setter, so changing
 * it after construction shifts IsAutoOnlineOffline and the offline-to-offline check.
 */
using System;
using AldeLin.Data.OnlineNAV;

namespace AldeLin
{
    public class LoginInfo
    {
        public LoginGoal Goal { get; private set; }
        public CurrentConnectionMode CurrentConnMode { get; set; }
        public ConnectionMode ConnectionMode { get; private set; }
        public CurrentConnectionMode? PrevCurrentConnMode { get; private set; }
        public bool ForceCurrentConnectionMode { get; private set; }
        public bool ForceOffline { get; private set; }

        /// <summary>
        /// Both Go and Login goals map to their connection kind, the four Refresh goals map to
        /// Refresh, and any other goal falls back to Online.
        /// </summary>
        public LoginType Type
        {
            get
            {
                switch (Goal)
                {
                    case LoginGoal.LoginOnline:
                    case LoginGoal.GoOnline:
                        return LoginType.Online;
                    case LoginGoal.LoginOffline:
                    case LoginGoal.GoOffline:
                        return LoginType.Offline;
                    case LoginGoal.RefreshOnline:
                    case LoginGoal.RefreshOffline:
                    case LoginGoal.RefreshOnlineBackground:
                    case LoginGoal.RefreshOfflineBackground:
                        return LoginType.Refresh;
                    default:
                        return LoginType.Online;
                }
            }
        }
        /// <summary>
        /// Only the two background refresh goals count as background sync.
        /// </summary>
        public bool IsBgSync
        {
            get
            {
                return Goal == LoginGoal.RefreshOfflineBackground ||
                       Goal == LoginGoal.RefreshOnlineBackground;
            }
        }
        public bool IsAutoOnlineOffline
        {
            get
            {
                return CurrentConnMode == CurrentConnectionMode.AutoOnlineOffline ||
                       CurrentConnMode == CurrentConnectionMode.StrictAutoOnlineOffline;
            }
        }
        /// <summary>
        /// Refresh counts as offline, so RefreshOnline yields Type Refresh and IsOffline true even
        /// though its goal names online.
        /// </summary>
        public bool IsOffline
        {
            get
            {
                return Type == LoginType.Offline ||
                       Type == LoginType.Refresh;
            }
        }
        /// <summary>
        /// Go and Refresh goals are not logins; only the two Login goals are.
        /// </summary>
        public bool IsLogin
        {
            get
            {
                return Goal == LoginGoal.LoginOffline ||
                       Goal == LoginGoal.LoginOnline;
            }
        }

        /// <summary>
        /// If we login offline, previous connection mode is offline and login mode is offline we don't need to create a new LmcUsage,
        /// just set the login time fields since it will be a new session
        /// </summary>
        public bool IsLoginModeChangedFromOfflineToOffline
        {
            // PrevCurrentConnMode is set only by the constructor that takes a previous mode, so
            // objects built by the other constructors always return false here.
            get
            {
                return CurrentConnMode == CurrentConnectionMode.Offline
                    && PrevCurrentConnMode != null
                    && PrevCurrentConnMode.Value == CurrentConnectionMode.Offline;
            }
        }

        /// <summary>
        /// Leaves PrevCurrentConnMode null and both force flags false.
        /// </summary>
        public LoginInfo(LoginGoal goal, CurrentConnectionMode currentConnMode, ConnectionMode connectionMode)
        {
            ConnectionMode = connectionMode;
            Goal = goal;
            CurrentConnMode = currentConnMode;
        }
        /// <summary>
        /// The force flags stay false unless this constructor is used.
        /// </summary>
        public LoginInfo(LoginGoal goal, CurrentConnectionMode currentConnMode, ConnectionMode connectionMode,
            bool forceCurrentConnectionMode, bool forceOffline)
            : this(goal, currentConnMode, connectionMode)
        {
            ForceCurrentConnectionMode = forceCurrentConnectionMode;
            ForceOffline = forceOffline;
        }
        public LoginInfo(LoginGoal goal, CurrentConnectionMode currentConnMode, ConnectionMode connectionMode, CurrentConnectionMode prevCurrentConnMode)
            : this(goal, currentConnMode, connectionMode)
        {
            PrevCurrentConnMode = prevCurrentConnMode;
        }
    }
}
