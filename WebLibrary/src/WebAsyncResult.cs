using System;
using System.Threading;

namespace WebLibrary
{
	/// <summary>
	/// The state of an asynchronous web request; its WaitHandle is set when the operation is done.
	/// </summary>
	public class WebAsyncResult : IAsyncResult
	{
		private AsyncCallback callback;
		private object state;
		private bool completedsynchronously;
		private ManualResetEvent waithandle = new ManualResetEvent(false);

		public WebAsyncResult(AsyncCallback Callback, object State, bool CompletedSynchronously)
		{
			callback = Callback;
			state = State;
			completedsynchronously = CompletedSynchronously;
		}

		/// <summary>
		/// The delegate to call when the operation is done.
		/// </summary>
		public AsyncCallback Callback
		{
			get
			{
				return callback;
			}
		}

		/// <summary>
		/// Set when the operation is done.
		/// </summary>
		public ManualResetEvent WaitHandle
		{
			get
			{
				return waithandle;
			}
		}

		public object AsyncState
		{
			get
			{
				return state;
			}
		}

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				return waithandle;
			}
		}

		public bool CompletedSynchronously
		{
			get
			{
				return completedsynchronously;
			}
		}

		public bool IsCompleted
		{
			get
			{
				return waithandle.WaitOne(0);
			}
		}
	}
}
