/*
 * Shared definitions for the online service layer: login type strings, a platform string, numeric
 * error codes, and the contracts for finding services, routing failed requests to handlers and
 * sending requests. Handlers are keyed by either an error code or a raw HTTP status, and both
 * receive the failed request.
 */
using MiniJSON;
using System;
using ThirdParty.Json.LitJson;

namespace MelriLor.FenbeLio {
	public static class AuthType {
		public const string Guid = "guid";
		public const string Facebook = "facebook";
		public const string Google = "google";
		/// <summary>
		/// Anonymous is the same string as Guid, so the two constants can't be told apart by value.
		/// </summary>
		public const string Anonymous = Guid;
	}

	public static class Constants {
		public const string FenbeLioPlatform = "android";
	}

	/// <summary>
	/// ServiceUnavailable reuses the HTTP 503 number, while the other groups sit in their own
	/// numeric ranges; a new code should not reuse a number already taken.
	/// </summary>
	public enum Error {
		None = 0,

		// Connection errors
		ServiceUnavailable = 503,

		// Internal errors
		Unknown = 1000,
		InternalError = 1001,
		InvalidSession = 1100,
		ExpiredSession = 1101,
		OldAppVersion = 1150,

		// Social errors
		InvalidFacebookToken = 1201,
		InvalidGoogleToken = 1210,

		// Challenge errors
		ChallengeNotFound = 1301,
		ChallengeUpdateError = 1302,

		// Store errors
		StorePurchaseInvalid = 1500,
		StorePurchasePending = 1501,
		StorePurchaseNoCurrency = 1502,

		// Login errors
		EmailAlreadyExists = 20001,
		LoginIncorrect = 20002,
		EmailNotRegistered = 20003,
		AuthTokenExpired = 20004,

		// Data errors
		UserStateConflicted = 30001,

		// Reward errors
		RewardNotValid = 30010,
		RewardAlreadyClaimed = 30011,

		// Game Center errors
		GameCenterAlreadyExists = 40001,

		// Account login/bind/sync errors
		LoginFailed = 50001,
		BindFailed = 50002,
		CreateAccountFailed = 50003,
		UpgradeAccountFailed = 50004,

		// Coupon errors
		CodeNotFound = 60001,
		CodeUsed = 60002,
		CodeExpired = 60003,
		CodeBadJSON = 70001,

		// Player match errors
		MatchInvalidMatch = 80001,
		MatchInvalidLeaderboard = 80002,
		MatchInvalidOpponent = 80003,
		MatchInvalidResult = 80004,
		MatchIncorrectHost = 80005,

		// Leaderboard errors
		LeaderboardScoreNotANumber = 100001,

		// HTTP Unhandled
		HTTPUnhandled = 1000001,

		/// <summary>
		/// Sits next to HTTPUnhandled in the highest range, apart from the server-defined groups.
		/// </summary>
		FenbeLioTimeOut = 1000002,

	}

	/// <summary>
	/// Called with the request whose error matched the registered code or status.
	/// </summary>
	public delegate void HandleRequestError(Request r);

	public interface IOnlineServiceManager {
		T GetService<T>() where T : OnlineService;
		void AddService<T>(T service) where T : OnlineService;
	}

	public interface IRequestErrorHandler {
		void HandleErrors(Request request);
		void AddErrorHandler(Error errorCode, HandleRequestError handler);
		/// <summary>
		/// Keyed by a plain HTTP status int rather than an Error value, so statuses with no enum
		/// member can still get a handler.
		/// </summary>
		void AddErrorHandler(int httpStatusCode, HandleRequestError handler);
		void RemoveErrorHandler(Error errorCode, HandleRequestError handler);
		void RemoveErrorHandler(int httpStatusCode, HandleRequestError handler);
	}

	public interface IRequestManager {
		bool IsReady { get; }
		/// <summary>
		/// A float with no unit given here.
		/// </summary>
		float RequestTimeout { get; set; }
		void SendRequest(Request r);
		void UpdateRequests();
		void SetLanguageAcceptHeader(string content);
	}

}
