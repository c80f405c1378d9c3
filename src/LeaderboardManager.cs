/*
 * Uploads and friend-leaderboard downloads go into one queue and run one at a time. Public callers
 * only enqueue. Update starts the head command once the player is logged in and no call is in
 * flight. The command records its board in m_CommandLeaderboard, and the service callback reads
 * that board back, marks the call finished and raises an event. Each Normal download is compared
 * with the one before it to find the user's position, reconcile the local best score and list the
 * friends who changed places with the user.
 */
using System;
using System.Collections.Generic;

using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using Core = MelriLor.Core;

public class LeaderboardManager : Singleton< LeaderboardManager >
{
	/// <summary>
	/// Downloads ignore the score argument and are queued with 0.
	/// </summary>
	private delegate void QueuedCommand( GameDefines.ELeaderboard leaderboard, int score );
	public delegate void LeaderboardScorePostedEvent( GameDefines.ELeaderboard leaderboard_type );
	public delegate void LeaderboardResultsReturnedEvent( GameDefines.ELeaderboard leaderboard_type );
	public event LeaderboardScorePostedEvent EventLeaderboardScorePosted;
	public event LeaderboardResultsReturnedEvent EventLeaderboardResultsReturned;

	private const string m_LeaderboardNameNormal = "FL_Normal";
	private const string m_LeaderboardNameWatch  = "FL_Watch";

	/// <summary>
	/// Measured in seconds, because it is compared against Time.realtimeSinceStartup.
	/// </summary>
	private const float m_minimumTimeBetweenLeaderboardRequests = 120.0f;
	private const int m_LeaderboardEntryRequestCount = 100;

	/// <summary>
	/// These are indexes into a Normal read's Scores, where 0 is the top entry. A value of -1 means
	/// the user was not found in that read.
	/// </summary>
	private int m_previousPlayerPosition = -1;
	private int m_currentPlayerPosition = -1;

	/// <summary>
	/// Each Normal result moves latest into previous, so the two reads can be compared. The Watch
	/// pair is stored the same way but never compared.
	/// </summary>
	private LeaderboardReadResult m_previousReadNormal = null;
	private LeaderboardReadResult m_previousReadWatch  = null;
	private LeaderboardReadResult m_latestReadNormal   = null;
	private LeaderboardReadResult m_latestReadWatch    = null;

	private List< LeaderboardScore > m_normalPlayersOvertakenByUser = null;
	private List< LeaderboardScore > m_normalPlayersWhoOvertookUser = null;

	/// <summary>
	/// Null when the user is at index 0. If the user is missing from the read, this ends up as the
	/// last entry.
	/// </summary>
	private LeaderboardScore m_normalPlayerInFrontOfUser = null;

	/// <summary>
	/// float.MinValue plus 120 is still far below any realtime value, so the first request for each
	/// board always passes the throttle.
	/// </summary>
	private float m_lastLeaderboardRequestTimeNormal = float.MinValue;
	private float m_lastLeaderboardRequestTimeWatch = float.MinValue;

	private List< FenbeLioCall > m_Commands = null;
	/// <summary>
	/// Update starts a command only while this is true and sets it false as the command runs.
	/// The two service callbacks set it true again, so the queue waits until a callback arrives;
	/// a download that makes no call, the social sign-in having lapsed, sets it true at once.
	/// </summary>
	private bool m_CommandComplete = true;
	/// <summary>
	/// The callbacks do not receive the board, so they read it here. This works only because one
	/// call runs at a time.
	/// </summary>
	private GameDefines.ELeaderboard m_CommandLeaderboard;


	private struct FenbeLioCall
	{
		public QueuedCommand function;
		public GameDefines.ELeaderboard leaderboard;
		public int score;
	};


	void Start()
	{
		m_Commands = new List< FenbeLioCall >();
	}

	/// <summary>
	/// Dispatches at most one command per frame and removes it from the queue after invoking it.
	/// </summary>
	void Update()
	{
		if ( Singleton< ProfileManager >.Instance.IsLoggedIn() == true && m_CommandComplete == true && m_Commands.Count > 0 )
		{
			Core.Log.Debug( "Running FenbeLio call " + m_Commands[ 0 ].function );
			m_CommandComplete = false;
			m_Commands[ 0 ].function( m_Commands[ 0 ].leaderboard, m_Commands[ 0 ].score );
			m_Commands.RemoveAt( 0 );
		}
	}

	private void AddToQueue( QueuedCommand command, GameDefines.ELeaderboard new_leaderboard, int new_score )
	{
		FenbeLioCall call = new FenbeLioCall();
		call.function = command;
		call.leaderboard = new_leaderboard;
		call.score = new_score;
		m_Commands.Add( call );
	}

	public List< LeaderboardScore > NormalPlayersOvertakenByUser
	{
		get
		{
			return m_normalPlayersOvertakenByUser;
		}
	}
	
	public List< LeaderboardScore > NormalPlayersWhoOvertookUser
	{
		get
		{
			return m_normalPlayersWhoOvertookUser;
		}
	}

	public int PreviousPlayerPosition
	{
		get
		{
			return m_previousPlayerPosition;
		}
	}

	public int CurrentPlayerPosition
	{
		get
		{
			return m_currentPlayerPosition;
		}
	}

	public LeaderboardScore NormalPlayerInFrontOfUser
	{
		get
		{
			return m_normalPlayerInFrontOfUser;
		}
	}


	/// <summary>
	/// Local storage is flushed now, but the upload itself runs later, on a frame where the player
	/// is logged in and the queue is idle.
	/// </summary>
	public void PostHighScoreToLeaderboard( GameDefines.ELeaderboard leaderboard, int newHighScore )
	{
		Core.Storage.KeyValueStorage.Flush();
		AddToQueue( PostHighScoreCommand, leaderboard, newHighScore );
	}

	private void PostHighScoreCommand( GameDefines.ELeaderboard leaderboard, int newHighScore )
	{
		if ( Singleton< ProfileManager >.Instance.IsLoggedIn() == true )
		{
			m_CommandLeaderboard = leaderboard;
			if ( leaderboard == GameDefines.ELeaderboard.Normal )
			{
				CoreObjectManager.ServiceManager.GetService< LeaderboardService >().PostScore( newHighScore, m_LeaderboardNameNormal, OnPostScore );
				// Resetting the throttle lets the next RequestLeaderboard for this board be queued
				// at once, so it can fetch the newly posted score.
				m_lastLeaderboardRequestTimeNormal = float.MinValue;
			}
			else if ( leaderboard == GameDefines.ELeaderboard.Watch )
			{
				CoreObjectManager.ServiceManager.GetService< LeaderboardService >().PostScore( newHighScore, m_LeaderboardNameWatch, OnPostScore );
				m_lastLeaderboardRequestTimeWatch = float.MinValue;
			}
		}
	}
	
	private void OnPostScore( LeaderboardSubmitResult result )
	{
		Core.Log.Debug( "High score posted!" );
		m_CommandComplete = true;
		if ( EventLeaderboardScorePosted != null )
		{
			EventLeaderboardScorePosted( m_CommandLeaderboard );
		}
	}

	public void RequestLeaderboard( GameDefines.ELeaderboard leaderboard )
	{
		if ( Singleton< ProfileManager >.Instance.IsFacebookAuthenticated() == true )
		{
			if ( leaderboard == GameDefines.ELeaderboard.Normal )
			{
				// If the last request was at 30s, the next is allowed from 150s. A call at 100s is
				// dropped, not deferred.
				if ( ( m_lastLeaderboardRequestTimeNormal + m_minimumTimeBetweenLeaderboardRequests ) <= UnityEngine.Time.realtimeSinceStartup )
				{
					Core.Log.Debug( "Queuing GetLeaderboard Normal" );
					// The timestamp is taken when the request is queued, not when it runs.
					m_lastLeaderboardRequestTimeNormal = UnityEngine.Time.realtimeSinceStartup;
					AddToQueue( GetLeaderboardCommand, leaderboard, 0 );
				}
			}
			else if ( leaderboard == GameDefines.ELeaderboard.Watch )
			{
				if ( ( m_lastLeaderboardRequestTimeWatch + m_minimumTimeBetweenLeaderboardRequests ) <= UnityEngine.Time.realtimeSinceStartup )
				{
					Core.Log.Debug( "Queuing GetLeaderboard Watch" );
					m_lastLeaderboardRequestTimeWatch = UnityEngine.Time.realtimeSinceStartup;
					AddToQueue( GetLeaderboardCommand, leaderboard, 0 );
				}
			}
		}
	}

	public void GetLeaderboardCommand( GameDefines.ELeaderboard leaderboard, int param )
	{
		if ( Singleton< ProfileManager >.Instance.IsLoggedIn() == true && Singleton< ProfileManager >.Instance.IsFacebookAuthenticated() == true )
		{
			m_CommandLeaderboard = leaderboard;
			if ( leaderboard == GameDefines.ELeaderboard.Normal )
			{
				CoreObjectManager.ServiceManager.GetService< LeaderboardService >().RequestLeaderboard( LeaderboardService.ScoreRequestType.UserAndFriends, m_LeaderboardNameNormal, m_LeaderboardEntryRequestCount, OnLeaderboardResultsReturned );
			}
			else if ( leaderboard == GameDefines.ELeaderboard.Watch )
			{
				CoreObjectManager.ServiceManager.GetService< LeaderboardService >().RequestLeaderboard( LeaderboardService.ScoreRequestType.UserAndFriends, m_LeaderboardNameWatch, m_LeaderboardEntryRequestCount, OnLeaderboardResultsReturned );
			}
		}
		else
		{
			m_CommandComplete = true;
		}
	}

	/// <summary>
	/// The result is filed under the board recorded by GetLeaderboardCommand, because the result
	/// does not say which board it came from.
	/// </summary>
	private void OnLeaderboardResultsReturned( LeaderboardReadResult result )
	{
		Core.Log.Debug( "Results returned!" );

		if ( m_CommandLeaderboard == GameDefines.ELeaderboard.Normal )
		{
			m_previousReadNormal = m_latestReadNormal;
			m_latestReadNormal = result;
		}
		else if ( m_CommandLeaderboard == GameDefines.ELeaderboard.Watch )
		{
			m_previousReadWatch = m_latestReadWatch;
			m_latestReadWatch = result;
		}

		// The queue is unblocked before the analysis runs. The PostHighScoreToLeaderboard call
		// below only enqueues, so it runs on a later frame.
		m_CommandComplete = true;

		if ( m_CommandLeaderboard == GameDefines.ELeaderboard.Normal )
		{
			int prevScore = -1;
			int currScore = -1;
			m_previousPlayerPosition = -1;
			m_currentPlayerPosition = -1;
			m_normalPlayersOvertakenByUser = new List< LeaderboardScore >();
			m_normalPlayersWhoOvertookUser = new List< LeaderboardScore >();

			// IndexOf gives the position of this entry, which becomes the user's rank in the older
			// read.
			if ( m_previousReadNormal != null )
			{
				foreach ( LeaderboardScore score in m_previousReadNormal.Scores )
				{
					if ( score.UserID == Singleton< ProfileManager >.Instance.GetUserID() )
					{
						m_previousPlayerPosition = m_previousReadNormal.Scores.IndexOf( score );
						prevScore = (int)score.Score;
						break;
					}
				}
			}

			m_normalPlayerInFrontOfUser = null;
			// Walks the list only until the user's entry is found. Each entry before it replaces
			// the candidate for the player just in front.
			foreach ( LeaderboardScore score in m_latestReadNormal.Scores )
			{
				if ( score.UserID == Singleton< ProfileManager >.Instance.GetUserID() )
				{
					m_currentPlayerPosition = m_latestReadNormal.Scores.IndexOf( score );

					int currScoreInt = (int)score.Score;
					// Reconciles the two bests. If the server has 1200 and the local best is 900,
					// the local stat becomes 1200. If the server has 900 and the local best is
					// 1200, an upload of 1200 is queued.
					if ( currScoreInt != Singleton< OverallStatsTracker >.Instance.StatHighScore )
					{
						if ( Singleton< OverallStatsTracker >.Instance.StatHighScore < currScoreInt )
						{
							Singleton< OverallStatsTracker >.Instance.StatHighScore = currScoreInt;
						}
						else
						{
							Singleton< LeaderboardManager >.Instance.PostHighScoreToLeaderboard( GameDefines.ELeaderboard.Normal, Singleton< OverallStatsTracker >.Instance.StatHighScore );
						}
					}

					currScore = currScoreInt;
					break;
				}
				else
				{
					m_normalPlayerInFrontOfUser = score;
				}
			}

			// Changes are computed only when the user appears in both reads. Otherwise both lists
			// stay empty but are no longer null.
			if ( prevScore != -1 && currScore != -1 )
			{
				foreach ( LeaderboardScore previousFriendScore in m_previousReadNormal.Scores )
				{
					// The user's own entry is skipped. Friends missing from the latest read are
					// never matched, so they are skipped too.
					if ( previousFriendScore.UserID == Singleton< ProfileManager >.Instance.GetUserID() )
					{
						continue;
					}

					foreach ( LeaderboardScore latestFriendScore in m_latestReadNormal.Scores )
					{
						if ( previousFriendScore.UserID == latestFriendScore.UserID )
						{
							// Example: a friend at 500 and the user at 400 before, then the friend
							// at 500 and the user at 600 now, counts as overtaken. A friend at 300
							// before and 700 now against the user at 400 and then 600 counts as
							// overtaking the user. A tie in the earlier read counts for either
							// case.
							if ( ( previousFriendScore.Score >= prevScore ) && ( latestFriendScore.Score < currScore ) )
							{
								m_normalPlayersOvertakenByUser.Add( latestFriendScore );
							}
							else if ( ( previousFriendScore.Score <= prevScore ) && ( latestFriendScore.Score > currScore ) )
							{
								m_normalPlayersWhoOvertookUser.Add( latestFriendScore );
							}
							break;
						}
					}
				}

				// Only friends the user passed get a message. Friends who passed the user are just
				// listed.
				foreach ( LeaderboardScore overtakenPlayer in m_normalPlayersOvertakenByUser )
				{
					SendUserPushNotification( overtakenPlayer.UserID );
				}
			}
		}

		// Raised for both boards, and for Normal only after the position lists have been rebuilt.
		if ( EventLeaderboardResultsReturned != null )
		{
			EventLeaderboardResultsReturned( m_CommandLeaderboard );
		}
	}

	public bool IsLeaderboardAvailable( GameDefines.ELeaderboard leaderboard )
	{
		// Any value other than Normal is treated as Watch here and in the methods below.
		if ( leaderboard == GameDefines.ELeaderboard.Normal )
		{
			return ( m_latestReadNormal != null );
		}
		else
		{
			return ( m_latestReadWatch != null );
		}
	}

	public int GetLeaderboardEntryCount( GameDefines.ELeaderboard leaderboard )
	{
		if ( IsLeaderboardAvailable( leaderboard ) == true )
		{
			return GetLeaderboardResult( leaderboard ).Scores.Count;
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Only the latest read is cleared. The previous read and the throttle time are kept, so a new
	/// request within 120 seconds is still dropped.
	/// </summary>
	public void InvalidateLeaderboard( GameDefines.ELeaderboard leaderboard )
	{
		if ( leaderboard == GameDefines.ELeaderboard.Normal )
		{
			m_latestReadNormal = null;
		}
		else
		{
			m_latestReadWatch = null;
		}
	}

	public LeaderboardReadResult GetLeaderboardResult( GameDefines.ELeaderboard leaderboard )
	{
		if ( leaderboard == GameDefines.ELeaderboard.Normal )
		{
			return m_latestReadNormal;
		}
		else
		{
			return m_latestReadWatch;
		}
	}

	public bool IsRequestActive()
	{
		return ( false == m_CommandComplete );
	}

	/// <summary>
	/// Returns false until two Normal reads exist. Before the first Normal result the lists are
	/// null.
	/// </summary>
	public bool LeaderboardPositionChanged()
	{
		if ( m_previousReadNormal == null )
		{
			Core.Log.Debug( "LeaderboardPositionChanged only one read" );
			return false;
		}

		if ( m_normalPlayersOvertakenByUser == null || m_normalPlayersWhoOvertookUser == null )
		{
			Core.Log.Debug( "LeaderboardPositionChanged no data" );
			return false;
		}

		Core.Log.Debug( "LeaderboardPositionChanged {0} {1} {2} {3}", m_normalPlayersOvertakenByUser.Count, m_normalPlayersWhoOvertookUser.Count, m_previousPlayerPosition, m_currentPlayerPosition );
		if ( m_normalPlayersOvertakenByUser.Count != 0 || m_normalPlayersWhoOvertookUser.Count != 0 )
		{
			Core.Log.Debug( "LeaderboardPositionChanged change" );
			return true;
		}

		Core.Log.Debug( "LeaderboardPositionChanged no change" );
		return false;
	}

	public bool IsInFirstPlace()
	{
		// True only when the user was found at index 0 of the latest Normal read.
		return ( m_currentPlayerPosition == 0 );
	}

	private void SendUserPushNotification( long user_id )
	{
		Data.StringTableData stringTable = Data.Database.Instance.GetData< Data.StringTableData >();
		string format = stringTable.Translate( "ID_LEADERBOARD_NOTIFICATION_TEXT" );
		// Placeholder {0} receives the user name and {1} receives the local best score, which the
		// reconciliation above may just have raised.
		string textToSend = string.Format( format, Singleton< ProfileManager >.Instance.GetUserName(), Singleton< OverallStatsTracker >.Instance.StatHighScore );

		MessagingService messageService = CoreObjectManager.ServiceManager.GetService< MessagingService >();
		// The message title is a fixed literal, while only the body text is localized.
		messageService.SendUserMessageWithPush( user_id, null, MessageTypes.MessageTypeInbox, 7, "Four Letters", textToSend, null, null );
	}
}
