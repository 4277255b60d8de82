/*
 * Connects the game to the native game services from NPBinding for sign-in and for showing,
 * reading and posting two leaderboards, a tower board and an endless board. Start must run first:
 * it caches the service and screen manager and reads a stored flag saying whether the player
 * declined or failed sign-in. Init signs the player in unless that flag says to stay quiet, and on
 * success HandleConfirmedLogin creates both leaderboard objects, which FetchScores and IsAvailable
 * depend on. FetchScores loads top scores from the tower board, then a coroutine waits briefly for
 * the local user's score before CreateEntries turns everything into proxy entries for the
 * callback.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fox;
using Fox.Extensions;
using Valdaro.Core;
using Valdaro.UI;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using VoxelBusters.NativePlugins;

namespace Valdaro.Services
{
    public class ExternalLeaderboardHandler : Singleton<ExternalLeaderboardHandler>, ILeaderboardService, ILogable
    {
        [SerializeField] private LogHelper _logger = LogHelper.CreateDefaults("ExternalLeaderboard");

        private bool _isAvailable;
        private GameServices _service;
        private Leaderboard _towerLeaderboard;
        private Leaderboard _endlessLeaderboard;
        private bool _autFailedOnIOS;
        private ValdaroScreenManager _screenManager;
        private bool _hasRejectedLogin;
        /// <summary>
        /// Global IDs passed to the native service; the first is the tower board that FetchScores
        /// reads, the second the endless board.
        /// </summary>
        private const string LeaderboardId = "TOP_PLAYERS";
        private const string EndlessLeaderboardId = "EndlessMode";
        /// <summary>
        /// Key under which the outcome of the last sign-in attempt is stored, so Start can restore
        /// _hasRejectedLogin on the next launch.
        /// </summary>
        private const string HasFailedOrDeclinedGameServicesKey = "HasFailedOrDeclinedGameServicesKey";

        /// <summary>
        /// True only after a successful login has run HandleConfirmedLogin, because the tower board
        /// is created there.
        /// </summary>
        public bool IsAvailable =>
            _service.IsAvailable() && _service.LocalUser != null && _service.LocalUser.IsAuthenticated &&
            _towerLeaderboard != null;

        #region MonoBehaviour

        /// <summary>
        /// Sets _service, which the other methods use without a null check, so Init,
        /// ShowLeaderboard and the rest must not be called before this runs.
        /// </summary>
        private void Start()
        {
            _service = NPBinding.GameServices;
            _screenManager = this.GetScreenManager();
            _isAvailable = _service.IsAvailable();
            var isAuthenticated = _service.LocalUser.IsAuthenticated;
            _autFailedOnIOS = false;
            _hasRejectedLogin = GetPlayerPrefsBool(HasFailedOrDeclinedGameServicesKey);
            _logger.LogInfo($"Starting up. Game services available: {_isAvailable} " +
                            $"Is authenticated: {isAuthenticated} Has rejected login: {_hasRejectedLogin}");
        }

        #endregion

        /// <summary>
        /// Checks run in order: an authenticated user or the editor succeeds at once, a missing
        /// local user fails, and a remembered refusal fails unless allowAuthIfNotLoggedIn forces a
        /// new prompt. Only the Authenticate outcome updates the stored refusal flag; the
        /// already-signed-in path leaves it unchanged.
        /// </summary>
        public void Init(bool allowAuthIfNotLoggedIn, System.Action<bool> callback)
        {
            if (_service.LocalUser != null && _service.LocalUser.IsAuthenticated || Application.isEditor)
            {
                _logger.LogDebug($"User {_service.LocalUser?.Name} is already authenticated, proceeding");
                HandleConfirmedLogin();
                callback.SafeInvoke(true);
                return;
            }

            if (_service.LocalUser == null)
            {
                _logger.LogError($"Local user was null when trying to init, this should not happen.");
                callback.SafeInvoke(false);
                return;
            }

            if (!allowAuthIfNotLoggedIn && _hasRejectedLogin)
            {
                _logger.LogInfo($"Player has already rejected or failed login, skipping forced authenticate.");
                callback.SafeInvoke(false);
                return;
            }

            _service.LocalUser.Authenticate((success, error) =>
            {
                _logger.LogDebug($"Success in user authenticate: {success}");
                if (success)
                {
                    HandleConfirmedLogin();
                    UpdateLoginState(true);
                }
                else
                {
                    _logger.LogInfo("User authenticate had an error: " + error);
                    UpdateLoginState(false);
                }

                callback.SafeInvoke(success);
            });
        }

        /// <summary>
        /// Stores the inverse of success, so a later success clears a remembered refusal and lets
        /// Init prompt automatically again.
        /// </summary>
        private void UpdateLoginState(bool success)
        {
            SetPlayerPrefsBool(HasFailedOrDeclinedGameServicesKey, !success);
            _hasRejectedLogin = !success;
        }

        private void LeaderboardViewDismissed(string _error)
        {
            _logger.LogInfo(" leaderboard dismissed");
        }

        private void LeaderboardAutFailedOnIos()
        {
            _screenManager.ShowPopup<GenericPopup>()
                .Init(I2.Loc.ScriptLocalization.Popups.AdsFailedHead,
                    I2.Loc.ScriptLocalization.Leaderboards.AutFailedIOS,
                    I2.Loc.ScriptLocalization.Popups.IAPSuccessButton);
        }

        private void ShowLeaderboardFailPopup()
        {
            _screenManager.HideValdaroLoader();
            _screenManager.ShowPopup<GenericPopup>().Init(I2.Loc.ScriptLocalization.Popups.AdsFailedHead,
                I2.Loc.ScriptLocalization.Leaderboards.NoConnection, I2.Loc.ScriptLocalization.Popups.IAPSuccessButton);
        }

        /// <summary>
        /// Runs on each confirmed login but builds the board objects only once; if either is still
        /// null, both are created again.
        /// </summary>
        private void HandleConfirmedLogin()
        {
            if (_towerLeaderboard != null && _endlessLeaderboard != null)
            {
                return;
            }

            _towerLeaderboard = _service.CreateLeaderboardWithGlobalID(LeaderboardId);
            _endlessLeaderboard = _service.CreateLeaderboardWithGlobalID(EndlessLeaderboardId);
            _logger.LogInfo($"User {_service.LocalUser.Name} authenticated successfully");
        }

        /// <summary>
        /// Builds proxy entries from native scores, with a null list giving an empty array; the
        /// callback always reports success with a null error string.
        /// </summary>
        private void CreateEntries(Score[] scoresRaw, Score localScore, System.Action<bool, ILeaderboardEntry[], ILeaderboardEntry, string> callback)
        {
            var leaderboardEntries = new ILeaderboardEntry[]{};
            if (scoresRaw != null)
            {
                leaderboardEntries = scoresRaw.Select(s => new LeadeboardProxyEntry
                {
                    Placement = s.Rank,
                    Name = s.User.Name,
                    Id = s.User.Identifier,
                }.SetScoreFromRaw((int) s.Value)).ToArray();
            }

            var leaderBoardScore = new LeadeboardProxyEntry();
            if (localScore != null)
            {
                _logger.LogInfo($"Local score was {localScore.Value}");
                leaderBoardScore = new LeadeboardProxyEntry
                    {
                        Placement = localScore.Rank,
                        Name = localScore.User.Name,
                        Id = localScore.User.Identifier
                    }
                    .SetScoreFromRaw((int) localScore.Value);
            }
            else
            {
                _logger.LogError("Local score was null");
                // Without a local score from the service, falls back to the signed-in user with
                // placement 0 and the highest score kept in the game's own user stats.
                leaderBoardScore = new LeadeboardProxyEntry()
                    {
                        Placement = 0,
                        Name = NPBinding.GameServices.LocalUser.Name,
                        Id = NPBinding.GameServices.LocalUser.Identifier
                    }
                    .SetScoreFromRaw(Singleton<GameManager>.Instance.UserStats.HighestScore);
            }
            callback.SafeInvoke(true, leaderboardEntries, leaderBoardScore, null);
        }

        /// <summary>
        /// Polls the tower board's LocalUserScore once per frame until it appears or more than 2
        /// seconds of frame time have passed, about 121 frames at 60 fps, then hands that board
        /// value, possibly still null, to CreateEntries in place of the localUserScore argument.
        /// </summary>
        private IEnumerator LoadTopScoresAsync(Score[] scores, Score localUserScore, System.Action<bool, ILeaderboardEntry[], ILeaderboardEntry, string> callback)
        {
            var timer = 0f;
            while (_towerLeaderboard.LocalUserScore == null)
            {
                if (timer > 2f)
                {
                    //bail if we wait 2 seconds
                    break;
                }
                timer += Time.deltaTime;
                yield return null;
            }
            CreateEntries(scores, _towerLeaderboard.LocalUserScore, callback);
        }

        /// <summary>
        /// Shows the loader first and hides it on every branch before any native UI or popup
        /// appears; endless picks the endless board ID, otherwise the tower board is used.
        /// </summary>
        public void ShowLeaderboard(bool endless = false)
        {
            var leaderBoard = endless ? EndlessLeaderboardId : LeaderboardId;
            _screenManager.ShowValdaroLoader();
            if (_autFailedOnIOS)
            {
                _screenManager.HideValdaroLoader();
                LeaderboardAutFailedOnIos();
                return;
            }

            if (_service.LocalUser.IsAuthenticated)
            {
                _screenManager.HideValdaroLoader();
                _service.ShowLeaderboardUIWithGlobalID(leaderBoard, eLeaderboardTimeScope.ALL_TIME,
                    LeaderboardViewDismissed);
            }
            else
            {
                // Forces sign-in even after an earlier refusal; on success the board is opened
                // directly.
                Init(true, success =>
                {
                    _screenManager.HideValdaroLoader();
                    if (success)
                    {
                        _service.ShowLeaderboardUIWithGlobalID(leaderBoard, eLeaderboardTimeScope.ALL_TIME,
                            LeaderboardViewDismissed);
                    }
                    else
                    {
                        ShowLeaderboardFailPopup();
                    }
                });
            }
        }

        /// <summary>
        /// Needs a prior successful login, since _towerLeaderboard is only created in
        /// HandleConfirmedLogin, and always reads the tower board. The query is configured before
        /// loading: scope goes through ToLeaderboardTimeScope, which throws for an unmapped
        /// TimeScope, and the user scope is global.
        /// </summary>
        public void FetchScores(int numberOfEntries, TimeScope scope,
            System.Action<bool, ILeaderboardEntry[], ILeaderboardEntry, string> callback)
        {
            _logger.LogInfo($"Trying fetch scores, leaderboard is now: {_towerLeaderboard}");
            _towerLeaderboard.TimeScope = scope.ToLeaderboardTimeScope();
            _towerLeaderboard.MaxResults = numberOfEntries;
            _towerLeaderboard.UserScope = eLeaderboardUserScope.GLOBAL;
            _towerLeaderboard.LoadTopScores((scores, score, loadError) =>
            {
                // On a load error the callback gets false, null entries and the error text, and no
                // coroutine starts.
                if (loadError.HasValue())
                {
                    _logger.LogError("Failed to load scores: " + loadError);
                    callback.SafeInvoke(false, null, null, loadError);
                    return;
                }

                if (scores != null)
                    _logger.LogInfo("Loaded leaderboard scores: " + scores.Length);
                else
                    _logger.LogInfo("Scores was null when loading leaderboard");

                if (score != null)
                    _logger.LogInfo($"Local users score {score.Value} Rank: {score.Rank}");
                else
                    _logger.LogInfo("Local score was null when loading leaderboard");

                // If the board already has a local score, StartCoroutine builds the entries right
                // away; otherwise the callback comes on a later frame.
                StartCoroutine(LoadTopScoresAsync(scores, score, callback));
            });
        }

        /// <summary>
        /// Reports by global ID straight to the service, so it does not need the leaderboard
        /// objects from HandleConfirmedLogin; the callback receives the service's success flag.
        /// </summary>
        public void PostScore(int score, System.Action<bool> callback, bool endless = false)
        {
            var board = endless ? EndlessLeaderboardId : LeaderboardId;
            _service.ReportScoreWithGlobalID(board, score, (success, error) =>
            {
                if (success)
                {
                    _logger.LogInfo($"Successfully posted the score {score} to the leaderboard {board}");
                }
                else
                {
                    _logger.LogError($"Failed to post score {score} to the external leaderboard with ID {board}: " + error);
                }

                callback.SafeInvoke(success);
            });
        }

        /// <summary>
        /// Yields the logger's one container; autoConfiguredOnly does not change the result.
        /// </summary>
        public IEnumerable<ILogContainer> FetchLogContainers(bool autoConfiguredOnly)
        {
            yield return _logger.GetContainerAndClear();
        }
    }

    public static class LeaderboardExtensions
    {
        /// <summary>
        /// Maps the game's TimeScope to the native enum; any value other than AllTime, Today or
        /// Week throws ArgumentOutOfRangeException.
        /// </summary>
        public static eLeaderboardTimeScope ToLeaderboardTimeScope(this TimeScope scope)
        {
            switch (scope)
            {
                case TimeScope.AllTime:
                    return eLeaderboardTimeScope.ALL_TIME;
                case TimeScope.Today:
                    return eLeaderboardTimeScope.TODAY;
                case TimeScope.Week:
                    return eLeaderboardTimeScope.THIS_WEEK;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(scope), scope, null);
            }
        }
    }
}
