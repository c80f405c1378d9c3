// Stands in for the Google Play Games plug-in: PlayGamesPlatform becomes Social.Active as a platform that signs in
// a local test player; AppStateClient, OnStateLoadedListener and OurUtils.Misc are the types its saved-state code names.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : Local
	{
		static PlayGamesPlatform s_instance;

		public static bool DebugLogEnabled { get; set; }

		public static void Activate()
		{
			if (s_instance == null)
			{
				s_instance = new PlayGamesPlatform();
			}
			if (DebugLogEnabled)
			{
				Debug.Log("PlayGamesPlatform: activated as Social.Active");
			}
			Social.Active = s_instance;
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public interface OnStateLoadedListener
	{
	}

	public interface AppStateClient
	{
		void LoadState(int slot, OnStateLoadedListener listener);
		void UpdateState(int slot, byte[] data, OnStateLoadedListener listener);
	}
}

namespace GooglePlayGames.OurUtils
{
	public static class Misc
	{
		public static T CheckNotNull<T>(T value)
		{
			if (value == null)
			{
				throw new ArgumentNullException();
			}
			return value;
		}
	}
}
