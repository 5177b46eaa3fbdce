/*
 * Holds a settable instance of T together with a private monitor; every Lock must be matched by a
 * Release on the same thread.
 */
using System;
using System.Threading;

namespace AldeLin.Utils
{
    public class SimpleSingletonInstance<T> : ISingletonInstance<T>
    {
        #region ISingletonInstance<T> Members 

        private Object _Lock = new Object();

        public T Instance { get; set; }

        public void Lock()
        {
            Monitor.Enter(_Lock);
        }

        public void Release()
        {
            Monitor.Exit(_Lock);
        }
        #endregion
    }
}
