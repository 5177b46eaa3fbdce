/*
 * Holds a result of type T, an exception and a finished flag, each read and written under one
 * shared lock, plus a ready event.
 */
using System;
using System.Threading;

namespace AldeLin.Utils
{
	public class ActionThreadParameters<T>
	{
		public ManualResetEvent ReadyEvent { get; private set; }

		private Exception _Ex;
		public Exception Ex
		{
			get { lock (_Lock) { return _Ex; } }
			set { lock (_Lock) { _Ex = value; } }
		}

		private bool _IsFinished;
		public bool IsFinished
		{
			get { lock (_Lock) { return _IsFinished; } }
			set { lock (_Lock) { _IsFinished = value; } }
		}

		private T _Result;
		public T Result
		{
		    get { lock (_Lock) { return _Result; } }
		    set { lock (_Lock) { _Result = value; } }
		}

		private Object _Lock = new Object();

		public ActionThreadParameters()
		{
			// Starts unsignaled, so a WaitOne on it blocks until some caller calls Set.
			ReadyEvent = new ManualResetEvent(false);
		}
	}
}
