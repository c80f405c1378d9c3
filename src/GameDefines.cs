/*
 * Holds the fixed values the game's screens share: the game-mode and leaderboard enums, the
 * outbound link URLs, localisation keys for the Facebook invite, the in-app product id for
 * removing ads, the leaderboard row colours and the letter set. Everything is a constant or a
 * static readonly value, so nothing here changes at runtime.
 */
using System;
using UnityEngine;

public class GameDefines
{
	/// <summary>
	/// NotSet comes first, so it is the default value of an uninitialised EGameMode field.
	/// </summary>
	public enum EGameMode : int{
		NotSet,
		Normal
	};

	public enum ELeaderboard : int{
		Normal,
		Watch
	};

	public const string RateGameLink = "http://links.example/play/fl";
	public const string MoreGamesLink = "http://moregames.example/moregames/play?games=FL";
	public const string ForceUpgradeLink = "http://links.example/play/FL";
	public const string SupportURL = "http://support.example";
	public const string ShareURL = "http://share.example/four";

	/// <summary>
	/// These are localisation keys, not display text; the invite flow resolves them to the shown
	/// strings.
	/// </summary>
	public const string FacebookInviteMessageText = "ID_FACEBOOK_INVITE_MESSAGE_TEXT";
	public const string FacebookInviteMessageTitle = "ID_FACEBOOK_INVITE_DIALOG_TITLE";

	public const int MinimumNumberOfLeaderboardUsers = 1;

	public const string DisableAdsProductId = "com.melrilor.fl.disableads";

	public readonly static Color LeaderboardTextColourNormal = new Color(1.0f, 1.0f, 1.0f);
	public readonly static Color LeaderboardTextColourFirst = new Color(0.9882353f, 0.6980392f, 0.1686275f);

	/// <summary>
	/// Alpha 0 makes ordinary leaderboard rows fully transparent; the player's own row uses alpha
	/// 0.3 so it shows as a faint highlight.
	/// </summary>
	public readonly static Color LeaderboardBGColourNormal = new Color(1.0f, 1.0f, 1.0f, 0.0f);
	public readonly static Color LeaderboardBGColourPlayer = new Color(1.0f, 1.0f, 1.0f, 0.3f);

	public const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

	public const String GPGLeaderboardID = "YOUR_GPG_LEADERBOARD_ID";
}
