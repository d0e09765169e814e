/*
 * Base for the dispose pattern: subclasses override Dispose(bool), which the public Dispose calls
 * once with true and the finalizer calls with false.
 */
using System;

namespace galverex
{
    public abstract class Disposable : IDisposable
    {
        #region プロパティ

        protected bool IsDisposed{
            get;

            private set;
        }

		#endregion

		#region プロパティ

		protected static bool HasShutdownStarted{
			get{
                return Environment.HasShutdownStarted;
            }
        }

        #endregion

        #region メソッド

        protected virtual void Dispose(bool disposing)
		{
        }

        public void Dispose()
		{
            // IsDisposed is set only after Dispose(true) returns, so later calls do nothing.
            if(!IsDisposed)
			{
                Dispose(true);
                IsDisposed = true;
                GC.SuppressFinalize(this);
            }
        }

        ~Disposable()
		{
            Dispose(false);
        }		

        #endregion
    }
}
