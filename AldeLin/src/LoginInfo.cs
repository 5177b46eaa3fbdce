/*
 * Describes one login or refresh attempt: the goal, the requested connection mode and the current
 * mode (optionally with the previous one), plus force flags. Read-only properties derive the login
 * type and the online, offline, background and login checks from these values.
 */
using AldeLin.Calendar;
using AldeLin.Card;
using AldeLin.List;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Synchronization;
using AldeLin.Utils;
using System;

namespace AldeLin
{
  public class LoginInfo
  {
    public LoginInfo(LoginGoal goal,
      CurrentConnectionMode currentConnMode,
      ConnectionMode connectionMode)
    {
      this.ConnectionMode = connectionMode;
      Goal = goal;
      CurrentConnMode = currentConnMode;
    }

    public LoginInfo(LoginGoal goal,
      CurrentConnectionMode currentConnMode,
      ConnectionMode connectionMode,
      bool forceCurrentConnectionMode,
      bool forceOffline) : this(goal, currentConnMode, connectionMode)
    {
      ForceCurrentConnectionMode = forceCurrentConnectionMode;
      ForceOffline = forceOffline;
    }

    public LoginInfo(LoginGoal goal,
      CurrentConnectionMode currentConnMode,
      ConnectionMode connectionMode,
      CurrentConnectionMode prevCurrentConnMode) : this(goal, currentConnMode, connectionMode)
    {
      this.PrevCurrentConnMode = prevCurrentConnMode;
    }

    #region public fields

    public LoginGoal Goal { get; private set; }

    public CurrentConnectionMode CurrentConnMode { get; set; }

    public ConnectionMode ConnectionMode { get; private set; }

    public CurrentConnectionMode? PrevCurrentConnMode { get; private set; }

    public bool ForceCurrentConnectionMode { get; private set; }

    public bool ForceOffline { get; private set; }

    #region Derived properties

    /// <summary>
    /// Maps each goal to a login type, and any goal not listed falls back to Online. All four
    /// refresh goals map to Refresh, whether online or background.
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
          default: return LoginType.Online;
        }
      }
    }

    public bool IsBgSync
    {
      get { return (Goal == LoginGoal.RefreshOfflineBackground || Goal == LoginGoal.RefreshOnlineBackground); }
    }

    public bool IsAutoOnlineOffline
    {
      get { return CurrentConnMode == CurrentConnectionMode.AutoOnlineOffline || CurrentConnMode == CurrentConnectionMode.StrictAutoOnlineOffline; }
    }

    /// <summary>
    /// Refresh counts as offline, so a RefreshOnline goal makes both IsOffline and IsOnline true.
    /// </summary>
    public bool IsOffline
    {
      get { return Type == LoginType.Offline || Type == LoginType.Refresh; }
    }

    public bool IsOnline
    {
      get { return Goal == LoginGoal.LoginOnline || Goal == LoginGoal.GoOnline || Goal == LoginGoal.RefreshOnline || Goal == LoginGoal.RefreshOnlineBackground; }
    }

    public bool IsLogin
    {
      get { return (Goal == LoginGoal.LoginOffline || Goal == LoginGoal.LoginOnline); }
    }

    #endregion
    #endregion

    #region public read only fields

    /// <summary>
    /// True only when both the current and the previous mode are Offline. PrevCurrentConnMode is
    /// set only by the constructor that takes it, so with the other constructors this stays false.
    /// </summary>
    public bool IsLoginModeChangedFromOfflineToOffline
    {
      get
      {
        if (CurrentConnMode == CurrentConnectionMode.Offline)
        {
          if (PrevCurrentConnMode.HasValue)
          {
            return PrevCurrentConnMode.Value == CurrentConnectionMode.Offline;
          }
        }

        return false;
      }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// ForceOffline becomes true and Goal becomes LoginOffline whatever the argument; setToOffline
    /// only decides whether CurrentConnMode is switched to Offline.
    /// </summary>
    public void SetForceOffline(bool setToOffline)
    {
      this.ForceOffline = true;
      if (setToOffline)
      {
        this.CurrentConnMode = CurrentConnectionMode.Offline;
      }
      Goal = LoginGoal.LoginOffline;
    }

    #endregion
  }
}
