using System;

namespace AldeLin.Utils
{
    /// <summary>
    /// Starts with a callback and an integer dueTime; Stop and Destroy end it.
    /// </summary>
    public interface ITimer
    {
        void Start(Action expiredFunc, int dueTime);
        void Stop();
        void Destroy();
    }
}
