// Stand-in for VoxelBusters Native Plugins' game services (VoxelBusters.NativePlugins): one local
// player, signed in once Authenticate is called; leaderboards kept in memory and ranked from the
// scores reported to them; the board view prints the board ranked, then is dismissed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VoxelBusters.NativePlugins
{
    public enum eLeaderboardTimeScope
    {
        TODAY,
        THIS_WEEK,
        ALL_TIME
    }

    public enum eLeaderboardUserScope
    {
        GLOBAL
    }

    public class User
    {
        internal User(string identifier, string name)
        {
            Identifier = identifier;
            Name = name;
        }

        public string Identifier { get; }

        public string Name { get; }
    }

    public class LocalUser : User
    {
        internal LocalUser() : base("local-player", "Local Player")
        {
        }

        public bool IsAuthenticated { get; private set; }

        /// <summary>
        /// Signs the local player in and answers (true, null) on a later frame.
        /// </summary>
        public void Authenticate(Action<bool, string> onCompletion)
        {
            StandIns.LaterFrame.Run(() =>
            {
                IsAuthenticated = true;
                onCompletion?.Invoke(true, null);
            });
        }
    }

    public class Score
    {
        internal Score(User user, long value, int rank)
        {
            User = user;
            Value = value;
            Rank = rank;
        }

        public User User { get; }

        public long Value { get; }

        public int Rank { get; }
    }

    public class Leaderboard
    {
        private readonly GameServices _service;
        private readonly string _globalId;

        internal Leaderboard(GameServices service, string globalId)
        {
            _service = service;
            _globalId = globalId;
        }

        public eLeaderboardTimeScope TimeScope { get; set; } = eLeaderboardTimeScope.ALL_TIME;

        public eLeaderboardUserScope UserScope { get; set; } = eLeaderboardUserScope.GLOBAL;

        /// <summary>
        /// Zero or less means no limit.
        /// </summary>
        public int MaxResults { get; set; }

        /// <summary>
        /// The local player's entry from the last load; null until loaded or when the player has none.
        /// </summary>
        public Score LocalUserScore { get; private set; }

        /// <summary>
        /// On a later frame: each player's best score within TimeScope, highest first, ranked from 1,
        /// cut to MaxResults; the local player's entry; and an error text when not signed in.
        /// </summary>
        public void LoadTopScores(Action<Score[], Score, string> onCompletion)
        {
            StandIns.LaterFrame.Run(() =>
            {
                if (!_service.LocalUser.IsAuthenticated)
                {
                    onCompletion?.Invoke(null, null, "The local user is not authenticated.");
                    return;
                }

                var ranked = _service.Rank(_globalId, TimeScope);
                LocalUserScore = ranked.FirstOrDefault(s => s.User.Identifier == _service.LocalUser.Identifier);
                var top = MaxResults > 0 ? ranked.Take(MaxResults).ToArray() : ranked;
                onCompletion?.Invoke(top, LocalUserScore, null);
            });
        }
    }

    public class GameServices
    {
        private readonly Dictionary<string, List<Report>> _reports = new Dictionary<string, List<Report>>();

        public LocalUser LocalUser { get; } = new LocalUser();

        public bool IsAvailable()
        {
            return true;
        }

        public Leaderboard CreateLeaderboardWithGlobalID(string globalId)
        {
            return new Leaderboard(this, globalId);
        }

        /// <summary>
        /// Keeps the score for the local player; fails when the player is not signed in.
        /// </summary>
        public void ReportScoreWithGlobalID(string globalId, long score, Action<bool, string> onCompletion)
        {
            StandIns.LaterFrame.Run(() =>
            {
                if (!LocalUser.IsAuthenticated)
                {
                    onCompletion?.Invoke(false, "The local user is not authenticated.");
                    return;
                }

                if (!_reports.TryGetValue(globalId, out var reports))
                {
                    reports = new List<Report>();
                    _reports.Add(globalId, reports);
                }

                reports.Add(new Report(LocalUser, DateTime.Now, score));
                onCompletion?.Invoke(true, null);
            });
        }

        /// <summary>
        /// In place of the native leaderboard view, prints the board ranked (rank, player, score, one line
        /// each); it is reported dismissed (no error) on a later frame.
        /// </summary>
        public void ShowLeaderboardUIWithGlobalID(string globalId, eLeaderboardTimeScope timeScope, Action<string> onDismiss)
        {
            UnityEngine.Debug.Log($"[Game services stand-in] Leaderboard {globalId} ({timeScope}) shown");
            foreach (var score in Rank(globalId, timeScope))
            {
                UnityEngine.Debug.Log($"[Game services stand-in]   {score.Rank}  {score.User.Name}  {score.Value}");
            }

            UnityEngine.Debug.Log($"[Game services stand-in] Leaderboard {globalId} closed");
            StandIns.LaterFrame.Run(() => onDismiss?.Invoke(null));
        }

        private class Report
        {
            public Report(User user, DateTime time, long value)
            {
                User = user;
                Time = time;
                Value = value;
            }

            public User User { get; }

            public DateTime Time { get; }

            public long Value { get; }
        }

        internal Score[] Rank(string globalId, eLeaderboardTimeScope timeScope)
        {
            if (!_reports.TryGetValue(globalId, out var reports))
            {
                return new Score[0];
            }

            var from = timeScope == eLeaderboardTimeScope.TODAY ? DateTime.Today
                : timeScope == eLeaderboardTimeScope.THIS_WEEK ? DateTime.Now.AddDays(-7)
                : DateTime.MinValue;

            return reports.Where(r => r.Time >= from)
                .GroupBy(r => r.User.Identifier)
                .Select(g => g.OrderByDescending(r => r.Value).First())
                .OrderByDescending(r => r.Value)
                .Select((r, i) => new Score(r.User, r.Value, i + 1))
                .ToArray();
        }
    }
}
