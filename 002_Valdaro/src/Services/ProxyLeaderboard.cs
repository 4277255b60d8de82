/*
 * Answers ILeaderboardService calls from a serialized entry list, replying through Delay callbacks
 * so that calls stay asynchronous like a network service. SetupDefaults fills the list with
 * generated players. IsAvailable turns true only after Init completes. FetchScores returns the top
 * slice of the list together with the local player entry from LeaderboardManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.UI;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Valdaro.Services
{
    /// <summary>
    /// ILeaderboardService implementation that proxies data in from a local static places. Designed for testing different configurations or when time/no leaderboard backend available.
    /// </summary>
    public class ProxyLeaderboard: NorreVio, ILeaderboardService
    {
        /// <summary>
        /// FetchScores returns these in stored order, so rank order comes from how the list is
        /// arranged.
        /// </summary>
        [SerializeField, UsedImplicitly]
        private List<LeadeboardProxyEntry> _players;
        [SerializeField, UsedImplicitly]
        private Sprite[] _defaultSprites;
        
        /// <summary>
        /// Editor context-menu action. It appends 100 generated players with random scores from
        /// 1500 up to 99999, since the int overload of Random.Range excludes its maximum. It then
        /// sorts every entry by score and renumbers placements from 1. Running it twice appends
        /// another 100 and renumbers all 200.
        /// </summary>
        [ContextMenu("Setup defaults")]
        private void SetupDefaults()
        {
            var names = new[]
            {
                "Sample Player 001",
                "Sample Player 002",
                "Sample Player 003",
                "Sample Player 004",
                "Sample Player 005",
                "Sample Player 006",
                "Sample Player 007",
                "Sample Player 008",
                "Sample Player 009",
                "Sample Player 010",
                "Sample Player 011",
                "Sample Player 012",
                "Sample Player 013",
                "Sample Player 014",
                "Sample Player 015",
                "Sample Player 016",
                "Sample Player 017",
                "Sample Player 018",
                "Sample Player 019",
                "Sample Player 020",
                "Sample Player 021",
                "Sample Player 022",
                "Sample Player 023",
                "Sample Player 024",
                "Sample Player 025",
                "Sample Player 026",
                "Sample Player 027",
                "Sample Player 028",
                "Sample Player 029",
                "Sample Player 030",
                "Sample Player 031",
                "Sample Player 032",
                "Sample Player 033",
                "Sample Player 034",
                "Sample Player 035",
                "Sample Player 036",
                "Sample Player 037",
                "Sample Player 038",
                "Sample Player 039",
                "Sample Player 040",
                "Sample Player 041",
                "Sample Player 042",
                "Sample Player 043",
                "Sample Player 044",
                "Sample Player 045",
                "Sample Player 046",
                "Sample Player 047",
                "Sample Player 048",
                "Sample Player 049",
                "Sample Player 050",
                "Sample Player 051",
                "Sample Player 052",
                "Sample Player 053",
                "Sample Player 054",
                "Sample Player 055",
                "Sample Player 056",
                "Sample Player 057",
                "Sample Player 058",
                "Sample Player 059",
                "Sample Player 060",
                "Sample Player 061",
                "Sample Player 062",
                "Sample Player 063",
                "Sample Player 064",
                "Sample Player 065",
                "Sample Player 066",
                "Sample Player 067",
                "Sample Player 068",
                "Sample Player 069",
                "Sample Player 070",
                "Sample Player 071",
                "Sample Player 072",
                "Sample Player 073",
                "Sample Player 074",
                "Sample Player 075",
                "Sample Player 076",
                "Sample Player 077",
                "Sample Player 078",
                "Sample Player 079",
                "Sample Player 080",
                "Sample Player 081",
                "Sample Player 082",
                "Sample Player 083",
                "Sample Player 084",
                "Sample Player 085",
                "Sample Player 086",
                "Sample Player 087",
                "Sample Player 088",
                "Sample Player 089",
                "Sample Player 090",
                "Sample Player 091",
                "Sample Player 092",
                "Sample Player 093",
                "Sample Player 094",
                "Sample Player 095",
                "Sample Player 096",
                "Sample Player 097",
                "Sample Player 098",
                "Sample Player 099",
                "Sample Player 100"
            };

            foreach (var name in names)
            {
                _players.Add(new LeadeboardProxyEntry { Name = name, Score = UnityEngine.Random.Range(1500, 100000)});
            }

            // Sorting before numbering gives placement 1 to the highest score; ties keep their
            // insertion order because OrderByDescending is stable.
            _players = _players.OrderByDescending(i => i.Score).ToList();
            var counter = 1;
            
            
            
             foreach (var player in _players)
             {
                 player.Placement = counter++;
             }

        }

        /// <summary>
        /// Set only by the Init callback, one second after Init is called.
        /// </summary>
        private bool _isInited;

        public bool IsAvailable
        {
            get { return _isInited; }
        }

        public bool AutFailedOnIOS
        {
            get { return false; }
        }

        /// <summary>
        /// After a random 0.2–1.4 second wait it reports success with the first numberOfEntries
        /// entries (fewer if the list is shorter), the local player's entry and a null error
        /// string. The scope is not read.
        /// </summary>
        public void FetchScores(int numberOfEntries, TimeScope scope, Action<bool, ILeaderboardEntry[], ILeaderboardEntry, string> callback)
        {
            Delay(UnityEngine.Random.Range(.2f,1.4f),()=>callback.SafeInvoke(true, _players.Take(numberOfEntries).Cast<ILeaderboardEntry>().ToArray(),LeaderboardManager.Instance.LocalPlayerEntry,null));
        }

        /// <summary>
        /// Reports success after the same imitated latency as FetchScores; the proxy entries are
        /// fixed, so the score and the board choice are not stored.
        /// </summary>
        public void PostScore(int score, Action<bool> callback, bool endless = false)
        {
            // Random.Range with float arguments includes both ends, so the wait is between 0.2 and
            // 1.4 seconds.
            Delay(UnityEngine.Random.Range(.2f,1.4f),()=>callback.SafeInvoke(true));
        }

        /// <summary>
        /// Opens LeaderboardPanel through the screen manager whatever the endless flag.
        /// </summary>
        public void ShowLeaderboard(bool endless)
        {
            this.GetScreenManager().ShowScreen<LeaderboardPanel>();
        }

        /// <summary>
        /// IsAvailable stays false until the one-second Delay fires; only then is the proxy marked
        /// ready and success reported. allowAuthIfNotLoggedIn is not read.
        /// </summary>
        public void Init(bool allowAuthIfNotLoggedIn, Action<bool> callback)
        {
            Delay(1f, () =>
            {
                _isInited = true;
                callback.SafeInvoke(true);
            });
        }
    }
}
