/*
 * Collects leaderboard submission records read from loosely typed dictionaries. Each record that
 * passes parsing is appended to an internal list, which Submissions exposes. Error holds a request
 * status and is set separately from the records.
 */
using System.Collections;
using System.Collections.Generic;

namespace MelriLor.FenbeLio.Services
{
    public class LeaderboardSubmitResult
    {
        public LeaderboardSubmitResult()
        {
        }

        public struct Submission
        {
            public string Name;
            public bool IsHighScore;
            public long Rank;
            public long HighestScore;
            public short? Partition;
        }

        public RequestStatus Error { get; set; }

        private List<Submission> m_submissions = new List<Submission>();
        /// <summary>
        /// Returns the same list instance that AddSubmission fills, so changes made by callers show
        /// up here too.
        /// </summary>
        public IList<Submission> Submissions
        {
            get { return m_submissions; }
        }

        /// <summary>
        /// Returns false for anything that is not an IDictionary&lt;string, object&gt;, null
        /// included, because the `as` cast yields null. Because the four required reads are joined
        /// with &amp;&amp;, they stop at the first one that fails, and then nothing is added.
        /// Partition is optional and stays null when it is absent.
        /// </summary>
        public bool AddSubmission(object submissionSource)
        {
            var source = submissionSource as IDictionary<string, object>;
            if (source != null)
            {
                Submission submission = new Submission();

                if (Helpers.TryGetTypedValue(source, "name", out submission.Name)
                    && Helpers.TryGetTypedValue(source, "rank", out submission.Rank)
                    && Helpers.TryGetTypedValue(source, "highscore", out submission.IsHighScore)
                    && Helpers.TryGetTypedValue(source, "score", out submission.HighestScore))
                {
                    long partition;
                    if (Helpers.TryGetTypedValue(source, "partition", out partition))
                    {
                        // The long value is narrowed to short before it is stored.
                        submission.Partition = (short?)partition;
                    }

                    m_submissions.Add(submission);
                    return true;
                }
            }
            return false;
        }
    }
}
