// Stands in for the outside rewards service used by the rewards module: the data it keeps, saved as one JSON file
// (snake_case keys).
using System.Collections.Generic;

namespace Stubs.Servers
{
	internal class RewardsState
	{
		public bool SdkEnabled = true;
		public string AppName = "Word Game";
		public int[] TextColor = { 255, 255, 255 };
		public int[] BackgroundColor = { 38, 120, 190 };
		// Points one user may earn per UTC day ("LP maxed"), points the whole app may award per day and redemptions the
		// whole app may make per day (both "Redemption Limit reached").
		public long DailyUserLp = 300;
		public long DailyAppLp = 1000000;
		public int DailyAppRedemptions = 1000;
		public long NextUserId = 1;
		public List<Achievement> Achievements = new List<Achievement>();
		public List<Reward> Rewards = new List<Reward>();
		public List<User> Users = new List<User>();
		public Dictionary<string, Dictionary<string, string>> ApiSessions = new Dictionary<string, Dictionary<string, string>>();
		public Dictionary<string, long> UserSessions = new Dictionary<string, long>();
		public List<Award> Awards = new List<Award>();
		public List<Redemption> Redemptions = new List<Redemption>();

		public class Achievement
		{
			public string Id;
			public string Name;
			public long Lp;
			public string Description;
		}

		public class Reward
		{
			public string Id;
			public string Name;
			public string BrandName;
			public string Description;
			public string TosText;
			public long Lp;
			public int RedemptionsRemaining;
			public int[] Color;
		}

		// Email is null for a guest; Profile holds the other account values as the client sent them.
		public class User
		{
			public long Id;
			public string Email;
			public string PasswordHash;
			public long TotalLp;
			public int? Zipcode;
			public string Latlng;
			public Dictionary<string, string> Profile = new Dictionary<string, string>();
		}

		public class Award
		{
			public long UserId;
			public string AchievementId;
			public long Lp;
			public long Time;
		}

		public class Redemption
		{
			public long UserId;
			public string RewardId;
			public string Email;
			public long Lp;
			public long Time;
		}

		// The game sends "pts_NNN" for the points of a round, capped at 100, so the app has one achievement per value.
		public static RewardsState CreateDefault()
		{
			RewardsState state = new RewardsState();
			for (int lp = 1; lp <= 100; ++lp)
			{
				string points = lp == 1 ? "1 point" : lp + " points";
				state.Achievements.Add(new Achievement { Id = string.Format("pts_{0:000}", lp), Name = "Round of " + points, Lp = lp, Description = "Earn " + points + " in a round" });
			}
			state.Rewards.Add(new Reward { Id = "wallpapers", Name = "Wallpaper Pack", BrandName = "PixelPaint", Description = "Ten phone wallpapers to download.", TosText = "For personal use only.", Lp = 10, RedemptionsRemaining = 500, Color = new[] { 230, 180, 40 } });
			state.Rewards.Add(new Reward { Id = "coffee-5", Name = "$5 Coffee Card", BrandName = "Bean Street", Description = "A $5 gift card for any drink.", TosText = "Valid for 12 months from issue. Not exchangeable for cash.", Lp = 100, RedemptionsRemaining = 100, Color = new[] { 120, 72, 40 } });
			state.Rewards.Add(new Reward { Id = "movie-ticket", Name = "Movie Ticket", BrandName = "Reel Cinemas", Description = "One standard 2D screening ticket.", TosText = "Subject to availability. Excludes premium screens.", Lp = 250, RedemptionsRemaining = 50, Color = new[] { 200, 30, 45 } });
			state.Rewards.Add(new Reward { Id = "ebook-10", Name = "$10 E-Book Voucher", BrandName = "PageTurn", Description = "Spend on any e-book in the store.", TosText = "One voucher per account. Expires after 6 months.", Lp = 400, RedemptionsRemaining = 25, Color = new[] { 40, 140, 90 } });
			state.Rewards.Add(new Reward { Id = "music-month", Name = "1 Month Music Pass", BrandName = "TuneBox", Description = "One month of ad-free music streaming.", TosText = "New subscribers only. Renews at the standard rate unless cancelled.", Lp = 600, RedemptionsRemaining = 10, Color = new[] { 110, 60, 170 } });
			return state;
		}
	}
}
