using System;

namespace AldeLin.Barcode
{
	public class Disposable : IDisposable
	{
		protected bool m_bDisposed = false;

		protected virtual void Dispose(bool disposing)
		{
			m_bDisposed = true;
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
			// Dispose(true) has already run, so the finalizer need not call Dispose(false) again.
			GC.SuppressFinalize(this);
		}

		~Disposable()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(false);
		}
	}
}
