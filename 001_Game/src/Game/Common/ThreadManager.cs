using System;
using System.Collections.Generic;
using System.Threading;

namespace Game.Common
{
	/// <summary>
	/// Runs callbacks off the main thread.
	/// </summary>
	public class ThreadManager
	{
		public static ThreadManager Create ()
		{
			return new ThreadManager ();
		}

		/// <summary>
		/// Runs the callbacks in list order on a worker thread.
		/// </summary>
		public void AddCallbacks (List<Action> callbacks)
		{
			Thread thread = new Thread (() => {
				foreach (Action callback in callbacks) {
					callback ();
				}
			});
			thread.IsBackground = true;
			thread.Start ();
		}
	}
}
