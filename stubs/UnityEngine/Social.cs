// Stands in for the engine's Social API and UnityEngine.SocialPlatforms; the default platform signs in a local test player.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform s_active;

		public static ISocialPlatform Active
		{
			get { return s_active ?? (s_active = new Local()); }
			set { s_active = value; }
		}

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
		public static void LoadAchievements(Action<IAchievement[]> callback) { Active.LoadAchievements(callback); }
		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}

	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ReportScore(long score, string board, Action<bool> callback);
		void LoadAchievements(Action<IAchievement[]> callback);
		void ShowAchievementsUI();
	}

	// A platform on this machine: a local test player, achievements and best scores kept in memory.
	public class Local : ISocialPlatform, ILocalUser
	{
		class Achievement : IAchievement
		{
			public string id { get; set; }
			public double percentCompleted { get; set; }
			public bool completed { get { return percentCompleted >= 100.0; } }
		}

		Dictionary<string, Achievement> m_achievements = new Dictionary<string, Achievement>();
		public Dictionary<string, long> Scores = new Dictionary<string, long>();

		public ILocalUser localUser { get { return this; } }
		public string userName { get { return "Local Test Player"; } }
		public string id { get { return "0"; } }
		public bool authenticated { get; private set; }

		public void Authenticate(Action<bool> callback)
		{
			authenticated = true;
			if (callback != null) callback(true);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (authenticated)
			{
				Achievement a;
				if (!m_achievements.TryGetValue(achievementID, out a))
				{
					m_achievements[achievementID] = a = new Achievement { id = achievementID };
				}
				a.percentCompleted = Math.Max(a.percentCompleted, progress);
			}
			if (callback != null) callback(authenticated);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (authenticated)
			{
				long best;
				Scores[board] = Scores.TryGetValue(board, out best) ? Math.Max(best, score) : score;
			}
			if (callback != null) callback(authenticated);
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (callback != null) callback(new List<IAchievement>(m_achievements.Values).ToArray());
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("Social: achievements " + string.Join(", ", new List<Achievement>(m_achievements.Values).ConvertAll(a => a.id + " " + a.percentCompleted + "%")));
		}
	}
}
