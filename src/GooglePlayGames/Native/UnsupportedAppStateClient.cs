/*
 * Serves as a saved-state client where every load or update throws NotImplementedException with
 * the message given at construction.
 */
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.OurUtils;

namespace GooglePlayGames.Native
{
	/// <summary>
	/// An App state client which will always fail.
	/// </summary>
	internal class UnsupportedAppStateClient : AppStateClient
	{
		private readonly string mMessage;

		/// <summary>
		/// Initializes a new instance of the <see cref="GooglePlayGames.Native.UnsupportedAppStateClient"/> class.
		/// </summary>
		/// <param name="message">Message.</param>
		internal UnsupportedAppStateClient(string message)
		{
			mMessage = Misc.CheckNotNull(message);
		}

		#region IAppStateClient implementation

		public void LoadState(int slot, OnStateLoadedListener listener)
		{
			// The listener is never called, so callers get the exception immediately instead of a
			// callback.
			throw new NotImplementedException(mMessage);
		}

		public void UpdateState(int slot, byte[] data, OnStateLoadedListener listener)
        {
            // Nothing is stored, whatever the slot or data.
            throw new NotImplementedException(mMessage);
        }

		#endregion
	}
}
