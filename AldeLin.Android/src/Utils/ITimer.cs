/*
 * Timer contract: Start takes a callback and an integer due time.
 */
#region Imports

using System;

#endregion Imports

namespace AldeLin.Utils
{
    public interface ITimer
    {
        void Start(Action expiredFunc, int dueTime);
        void Stop();
        void Destroy();
    }
}
