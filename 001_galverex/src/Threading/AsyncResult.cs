using System;
using System.Threading;

using galverex.Units;

namespace galverex.Threading
{
	/// <summary>
	/// That class is used to allow threads to wait asynchronously
	/// for a specific answer from other threads.
	/// 
	/// Usage: Call AsyncResult.Join() to wait for the thread to answer.
	/// The answering thread sets the Exception (if any) and IsCompleted = true.
	/// </summary>
	public class AsyncResult : IAsyncResult
	{
		private bool _isCompleted = false;
		public event EventHandler AsyncOperationFinished;

		/// <summary>
		/// The handle is manual-reset, so once set it stays signalled and every later Join returns
		/// at once.
		/// </summary>
		private EventWaitHandle _wh = new EventWaitHandle(false, EventResetMode.ManualReset);

		public AsyncResult()
		{
		}

		public AsyncResult(object asyncState)
		{
			AsyncState = asyncState;
		}

		public Exception Exception { get; set; } = null;

		public object AsyncState { get; }

		public WaitHandle AsyncWaitHandle => _wh;

		public bool CompletedSynchronously => false;

		public bool IsCompleted
		{
			get => _isCompleted;

			set
			{
				// Setting false after true does not reset the wait handle. Each assignment of true
				// raises AsyncOperationFinished again.
				_isCompleted = value;

				if (_isCompleted)
				{
					_wh.Set();
					OnAsyncOperationFinished();
				}
			}
		}

		protected virtual void OnAsyncOperationFinished()
		{
			AsyncOperationFinished?.Invoke(this, EventArgs.Empty);
		}

		public void Join()
		{
			_wh.WaitOne();
			// Exception must be assigned before IsCompleted is set to true, or a woken waiter can
			// miss it.
			if (Exception != null)
				throw Exception;
		}

		public void Join(Duration timeout)
		{
			// The wait result is not checked, so after a timeout this returns normally even though
			// the operation has not completed.
			_wh.WaitOne((int)timeout[Duration.Unit.msec]);
			if (Exception != null)
				throw Exception;
		}
	}

	public class AsyncResult<T> : AsyncResult
	{
		private T _result;

		public AsyncResult()
		{
		}

		public AsyncResult(object asyncState) : base(asyncState)
		{
		}

		public T Result
		{
			get
			{
				// Reading Result blocks until completion and rethrows any stored Exception.
				Join();
				return _result;
			}

			set => _result = value;
		}
	}
}
