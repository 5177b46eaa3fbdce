/*--------------------------------------------------------------------*/
using System;
using System.Threading;
/*--------------------------------------------------------------------*/
namespace AldeLin.Utils
{
/*--------------------------------------------------------------------*/
public class MNPlatformThreadFunctions
{
/// <summary>
/// These properties hold the platform's threading primitives as delegates. MNPlatform gets them
/// from here on every access.
/// </summary>
public Action<Action> BeginInvoke { get; private set; }

public Action<Action<object>, object> BeginInvokeWithParam { get; private set; }

public Action<Action> StartThread { get; private set; }

public Action<int> Sleep { get; private set; }

/// <summary>
/// WaitOne takes an event and an int and returns a bool from the platform delegate. MNPlatform
/// exposes it through its own WaitOne property.
/// </summary>
public Func<ManualResetEvent, int, bool> WaitOne { get; private set; }

/// <summary>
/// GetThreadId has no matching property on MNPlatform, so it is reached through
/// MNPlatform.ThreadFunctions.
/// </summary>
public Func<int> GetThreadId { get; private set; }

/// <summary>
/// Each argument is stored without a null check. Because the setters are private, the set of
/// delegates stays fixed once the object is built.
/// </summary>
public MNPlatformThreadFunctions(
Action<Action> beginInvoke,
Action<Action<object>, object> beginInvokeWithParam,
Action<Action> startThread,
Action<int> sleep,
Func<ManualResetEvent, int, bool> waitOne,
Func<int> getThreadId)
{
    this.BeginInvoke = beginInvoke;
    this.BeginInvokeWithParam = beginInvokeWithParam;
    this.StartThread = startThread;
    this.Sleep = sleep;
    this.WaitOne = waitOne;
    this.GetThreadId = getThreadId;
}
/*--------------------------------------------------------------------*/
}
/*--------------------------------------------------------------------*/
}
/*--------------------------------------------------------------------*/
