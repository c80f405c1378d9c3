/*
 * Holds one leaderboard entry as read-only values set once by the constructor: the user's id,
 * score, alias and rank, with public state, an optional partition and score metadata.
 */
namespace MelriLor.FenbeLio.Services
{
    public class LeaderboardScore
    {
        public LeaderboardScore(long userID, long score, string alias, long rank, string publicState, short? partition, string scoreMetadata)
        {
            UserID = userID;
            Score = score;
            Alias = alias;
            Rank = rank;
            PublicState = publicState;
            Partition = partition;
            ScoreMetadata = scoreMetadata;
        }

        public long UserID { get; private set; }
        public long Score { get; private set; }
        public string Alias { get; private set; }
        public long Rank { get; private set; }
        public string PublicState { get; private set; }
        /// <summary>
        /// Null when the entry has no partition.
        /// </summary>
        public short? Partition { get; private set; }
        public string ScoreMetadata { get; private set; }
    }
}
