/*
 * Sends score submissions and leaderboard queries for the signed-in user and turns the replies
 * into result objects. LeaderboardService must be started first, which fetches the UserService it
 * relies on. Each public call then builds a Request, wraps it in an AsyncFenbeLioOperation,
 * registers a completion delegate and sends it through the request manager. When the reply
 * arrives, the delegate parses it into a LeaderboardSubmitResult or a LeaderboardReadResult,
 * completes the operation and then invokes the optional caller callback. LeaderboardReadResult
 * does all of its reply parsing in its constructor, so a read result is complete as soon as it
 * exists.
 */
namespace MelriLor.FenbeLio.Services
{
    using System.Collections.Generic;
    using System;
    using System.Globalization;

    /// <summary>
    /// Parsed reply of a leaderboard read: the ranked score entries plus the reset timing and
    /// partition count taken from the reply's meta block.
    /// </summary>
    public class LeaderboardReadResult
    {
        private List<LeaderboardScore> m_scores = new List<LeaderboardScore>();

        /// <summary>
        /// Defaults kept whenever the reply lacks a field or the request failed: a ResetTime of
        /// DateTime.MaxValue and ResetSeconds of 0 mean no reset was reported, and NumPartitions
        /// stays null.
        /// </summary>
        private LeaderboardReadResult()
        {
            ResetTime = DateTime.MaxValue;
            ResetSeconds = 0;
            NumPartitions = null;
            IsExpired = false;
        }

        public LeaderboardReadResult(Request request, IDictionary<string, object> dataNode)
            : this()
        {
            // The status is copied even on failure, so callers check Error before trusting Scores,
            // which stays empty when the request did not succeed.
            Error = request.Status;

            if (request.IsSuccessful)
            {
                IList<object> leaderboard;
                if (Helpers.TryGetTypedValue(dataNode, "leaderboard", out leaderboard))
                {
                    // Entries are added in reply order, and any entry that AddScore rejects is
                    // dropped without affecting the rest.
                    for (int i = 0; i < leaderboard.Count; ++i)
                    {
                        AddScore(leaderboard[i]);
                    }
                }
            }

            if (request.IsSuccessful)
            {
                IDictionary<string, object> meta;
                if (Helpers.TryGetTypedValue(dataNode, "meta", out meta))
                {
                    string resetTimeString;
                    double resetSeconds;
                    DateTime resetTime;

                    // All three checks must pass before any reset field is set, so a reply with a
                    // timestamp but no seconds leaves the defaults intact; AssumeUniversal treats
                    // a timestamp with no zone as UTC.
                    if (Helpers.TryGetTypedValue(meta, "reset_time", out resetTimeString) &&
                        Helpers.TryGetTypedValue(meta, "reset_seconds", out resetSeconds) &&
                        DateTime.TryParse(resetTimeString, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out resetTime))
                    {
                        // The fractional part is cut off, so 12.7 seconds becomes 12, and a value
                        // of 0 or below marks the leaderboard as expired.
                        this.ResetSeconds = (long)resetSeconds;
                        this.ResetTime = resetTime;
                        this.IsExpired = this.ResetSeconds <= 0;
                    }

                    long numPartitions;
                    if (Helpers.TryGetTypedValue(meta, "num_partition", out numPartitions))
                    {
                        // Read as a long and narrowed to short, the type that NumPartitions
                        // exposes.
                        this.NumPartitions = (short)(numPartitions);
                    }
                }
            }
        }

        public RequestStatus Error { get; set; }
        public IList<LeaderboardScore> Scores { get { return m_scores; } }
        public DateTime ResetTime { get; set; }
        public long ResetSeconds { get; set; }
        public short? NumPartitions { get; set; }
        public bool IsExpired { get; set; }

        /// <summary>
        /// Appends a LeaderboardScore and returns true only when the node is a dictionary holding
        /// user_id, score, alias and rank; the caller ignores the return value.
        /// </summary>
        private bool AddScore(object scoreObject)
        {
            IDictionary<string, object> scoreNode = scoreObject as IDictionary<string, object>;

            if (scoreNode == null)
                return false;

            string userNickname;
            long userId;
            long score;
            long rank;

            if (Helpers.TryGetTypedValue<long>(scoreNode, "user_id", out userId) &&
                Helpers.TryGetTypedValue<long>(scoreNode, "score", out score) &&
                Helpers.TryGetTypedValue<string>(scoreNode, "alias", out userNickname) &&
                Helpers.TryGetTypedValue<long>(scoreNode, "rank", out rank))
            {
                // The partition, public_state and score_metadata fields are optional: their
                // lookups are not checked, so the entry is kept whether or not they are present.
                long? partition;
                Helpers.TryGetTypedValue<long?>(scoreNode, "partition", null, out partition);

                string publicState;
                Helpers.TryGetTypedValue<string>(scoreNode, "public_state", null, out publicState);

                string scoreMeta;
                Helpers.TryGetTypedValue<string>(scoreNode, "score_metadata", null, out scoreMeta);

                // The partition is narrowed from long? to short?, and a null partition is passed
                // through unchanged.
                m_scores.Add(new LeaderboardScore(userId, score, userNickname, rank, publicState, partition != null ? (short?)partition.Value : null, scoreMeta));

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Client-side entry point for posting scores and reading leaderboards on behalf of the current
    /// authenticated user.
    /// </summary>
    public class LeaderboardService : OnlineService
    {
        /// <summary>
        /// Assigned in Start; until then every public request method returns null.
        /// </summary>
        private UserService m_userService;

        public LeaderboardService()
            : base()
        {
        }

        static LeaderboardService()
        {
            // Translates each ScoreRequestType into the type string sent with a read request. A
            // new enum member needs an entry here, or RequestLeaderboard throws
            // KeyNotFoundException when it looks the type up.
            s_scoreRequestMapping = new Dictionary<ScoreRequestType, string>();
            s_scoreRequestMapping.Add(ScoreRequestType.All, "all");
            s_scoreRequestMapping.Add(ScoreRequestType.UserAndFriends, "user_and_friends");
            s_scoreRequestMapping.Add(ScoreRequestType.TopScores, "all_top");
        }

        /// Describes the leaderboard request type
        public enum ScoreRequestType
        {
            All,
            UserAndFriends,
            TopScores
        }

        /// Starts the Leaderboard Service
        public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            base.Start(requestManager, serviceManager);
            m_userService = serviceManager.GetService<UserService>();
        }

        /// Posts a users score.
        public AsyncFenbeLioOperation<LeaderboardSubmitResult> PostScore(long score, string leaderboardName,
            Action<LeaderboardSubmitResult> callback = null)
        {
            return PostScore(score, leaderboardName, null, callback);
        }

        /// Posts a users score.
        public AsyncFenbeLioOperation<LeaderboardSubmitResult> PostScore(long score, string leaderboardName, string scoreMetaData,
            Action<LeaderboardSubmitResult> callback = null)
        {
            // No request is made without an authenticated user, and the caller gets null instead
            // of an operation, so callers must check for null.
            if (m_userService == null || !m_userService.IsCurrentUserAuthenticated)
            {
                return null;
            }

            Request request = new Request("/leaderboards/post", m_userService.CurrentUser);
            AsyncFenbeLioOperation<LeaderboardSubmitResult> op = new AsyncFenbeLioOperation<LeaderboardSubmitResult>(request);

            // The completion delegate is attached before sending, so the reply always reaches
            // OnPostScoreComplete together with this op and callback.
            request.SetCompleteCallback(
                delegate(Request r)
                {
                    this.OnPostScoreComplete(r, op, callback);
                });

            var submissions = new Dictionary<string, object>
                {
                    {"name", leaderboardName},
                    {"score", score}
                };

            // Metadata is sent only when non-empty; a null or empty string leaves the key out of
            // the request.
            if (!string.IsNullOrEmpty(scoreMetaData))
            {
                submissions["score_metadata"] = scoreMetaData;
            }

            request.SetArgument("leaderboards", submissions);
                
            m_requestManager.SendRequest(request);
            return op;
        }
        
        public AsyncFenbeLioOperation<LeaderboardReadResult> RequestLeaderboard(ScoreRequestType type, string leaderboardName,
            int maxResults, Action<LeaderboardReadResult> callback = null)
        {
            // Same as the full overload, with public user states and score metadata both left out
            // of the reply.
            return RequestLeaderboard(type, leaderboardName, maxResults, false, false, callback);
        }

        public AsyncFenbeLioOperation<LeaderboardReadResult> RequestLeaderboard(ScoreRequestType type, string leaderboardName,
            int maxResults, bool withPublicUserState = false, bool withScoreMetadata = false, Action<LeaderboardReadResult> callback = null)
        {
            if (m_userService == null || !m_userService.IsCurrentUserAuthenticated)
            {
                return null;
            }

            Request request = new Request("/leaderboards/get", m_userService.CurrentUser);
            AsyncFenbeLioOperation<LeaderboardReadResult> op = new AsyncFenbeLioOperation<LeaderboardReadResult>(request);

            request.SetCompleteCallback(
                delegate(Request r)
                {
                    this.OnLeaderboardReadComplete(r, op, callback);
                }
            );

            // Both flags are always sent, false by default; they match the public_state and
            // score_metadata fields that AddScore reads when they are present.
            request.SetArgument("leaderboards", new Dictionary<string, object>
                {
                    {"name", leaderboardName},
                    {"type", s_scoreRequestMapping[type]},
                    {"max_results", maxResults},
                    {"with_states", withPublicUserState},
                    {"score_metadata", withScoreMetadata}
                });

            m_requestManager.SendRequest(request);
            return op;
        }

        private void OnPostScoreComplete(Request request, AsyncFenbeLioOperation<LeaderboardSubmitResult> op, Action<LeaderboardSubmitResult> callback)
        {
            LeaderboardSubmitResult result = new LeaderboardSubmitResult();
            IList<object> submissionsList;

            // A reply counts as good only if the request succeeded and carries a submissions list.
            // Each entry goes through AddSubmission, and the first one it rejects sets a generic
            // error and stops the loop, leaving earlier submissions in the result.
            if (request.IsSuccessful &&
                Helpers.TryGetTypedValue<IList<object>>(request.ResponseData, "submissions", out submissionsList))
            {
                for (int i=0; i<submissionsList.Count; ++i)
                {
                    if (!result.AddSubmission(submissionsList[i]))
                    {
                        result.Error = new RequestStatus(Error.Unknown, "Bad Data on Leaderboard Response!");
                        break;
                    }
                }
            }
            else 
            {
                result.Error = request.Status;
                // A successful request that lacks the submissions list also lands here. If the
                // status is null or reports Error.None it is replaced with a generic Unknown
                // error, so this branch never returns a result without an error.
                if (request.Status == null || request.Status.FenbeLioError == Error.None)
                {
                    result.Error = new RequestStatus(Error.Unknown, "Bad Data on Leaderboard Response!");
                }
            }

            // The operation is completed before the callback runs.
            op.Complete(result);

            if (callback != null)
            {
                callback(result);
            }
        }

        private void OnLeaderboardReadComplete(Request request, AsyncFenbeLioOperation<LeaderboardReadResult> op, Action<LeaderboardReadResult> callback)
        {
            // Parsing happens in the constructor; for a failed request it records only the status.
            LeaderboardReadResult readResult = new LeaderboardReadResult(request, request.ResponseData);

            op.Complete(readResult);

            if (callback != null)
            {
                callback(readResult);
            }
        }

        private static readonly Dictionary<ScoreRequestType, string> s_scoreRequestMapping;
    }
}
