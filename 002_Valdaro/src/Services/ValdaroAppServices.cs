/*
 * Extends the shared AppServices with the store link, rate-my-app dialog callbacks and share
 * sheets. Two queued-notification collections pace the prompts. Rate prompts are looked up by the
 * game's stage order, which this class also supplies as the base threshold value. Share prompts
 * are looked up by session count. Start registers this object as the VoxelBusters RateMyApp
 * delegate and event responder, so the plugin calls back into the methods below. Each rate or
 * share response consumes the current queued notification and marks it accepted or not.
 */
using System;
using Fox;
using Fox.Extensions;
using Fox.Helpers;
using Fox.Services;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Core.BindingModels;
using Valdaro.Core.ViewModels;
using Valdaro.User;
using UnityEngine;
using VoxelBusters.NativePlugins;
using VoxelBusters.NativePlugins.Internal;
using Debug = UnityEngine.Debug;
using Notification = Fox.Helpers.QueuedNotification;

namespace Valdaro.Services
{
    public class ValdaroAppServices : AppServices, IValdaroAppServices, IRateMyAppDelegate, IRateMyAppEventResponder
    {
        [UsedImplicitly, SerializeField]
        private QueuedNotificationCollection _shareAppNotifications;

        private bool _hasShared;
        private const string HasSharedAppKey = "HasSharedAppKey";
        private IGameManager _gameManager;


        public string AppUrl
        {
            get
            {
                const string android = "https://play.google.com/store/apps/details?id=com.calteren.valdaro";
                const string ios = "https://itunes.apple.com/app/valdaro/idYOUR_APP_STORE_ID?mt=8";
                // Android gets the Play Store link. Every other platform gets the App Store link.
                return Application.platform == RuntimePlatform.Android ? android : ios;
            }
        }

        private void Start()
        {
            NPBinding.Utility.RateMyApp.Delegate = this;
            NPBinding.Utility.RateMyApp.CustomEventResponder = this;
        }

        public bool CanAskForSharing {
            get
            {
                // Sharing is never offered while offline or once sharing has been recorded in
                // PlayerPrefs.
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    return false;
                }
                
                if (_hasShared)
                {
                    return false;
                }

                // A prompt is due only when the collection holds a notification for the current
                // session count.
                return _shareAppNotifications.GetNotification(_gameManager.SessionCount) != null;
            }
        }

        protected override void Init()
        {
            // The serialized collection is passed in as the starting point for LoadOrCreate, and
            // the result replaces it.
            _shareAppNotifications = QueuedNotificationCollection.LoadOrCreate(_shareAppNotifications);
            // The shared flag is read through NorreVio.GetPlayerPrefsBool under HasSharedAppKey.
            _hasShared = NorreVio.GetPlayerPrefsBool(HasSharedAppKey);
            _gameManager = this.GetGameManager();

            Logger.LogDebug($"Share my app status: {_shareAppNotifications}");
        }

        protected override int NotificationsThresholdValue
        {
            // The base class's rate-prompt threshold is the stage order, the same key the rate
            // callbacks below use for lookup.
            get { return _gameManager.StageOrder; }
        }

        public override void RatingDismissed()
        {
            Notification notification = RateAppNotifications.GetNotification(_gameManager.StageOrder);
            if (notification != null)
            {
                // A dismissed rating consumes the current rate prompt as declined. If none is due,
                // nothing happens.
                RateAppNotifications.ConsumeQueuedNotification(notification, false);
            }
        }

        void FinishedSharing(eShareResult result, Action cl)
        {
            Debug.Log("Sharing succeeded");
        }

        void OnShare()
        {
            Debug.Log("share done");
            // The share prompt for the current session is consumed as accepted.
            Notification notification = _shareAppNotifications.GetNotification(_gameManager.SessionCount);
            if (notification != null)
            {
                _shareAppNotifications.ConsumeQueuedNotification(notification, true);
            }
            else
            {
                Debug.LogError("Notification was null when running OnShare. This should not happen.");
            }
        }

        public void ShowRateDialog()
        {
            NPBinding.Utility.RateMyApp.AskForReviewNow();
        }

        public void ShowEndlessScoreShareSheet(float score, Action callback)
        {
            // The score is formatted with "F", which uses the culture's default fixed-point
            // precision; for example, 1234.5 gives "1234.50" in en-US. The app link is then
            // appended on a new line.
            string shareText = string.Format(ScriptLocalization.GameOverPanel.EndlessShareText, score.ToString("F"));
            shareText += "\n" + AppUrl;

            Debug.Log(shareText);

            var shareSheet = new ShareSheet();
            shareSheet.Text = shareText;
            NPBinding.UI.SetPopoverPointAtLastTouchPosition();
            // The callback runs whatever the share result is.
            NPBinding.Sharing.ShowView(shareSheet, delegate(eShareResult result) { callback.SafeInvoke(); });
        }

        public void ShowShareAppSheet(Action callback, bool userTriggered = false)
        {
            // Only automatic prompts consume a queued share notification. A user-triggered share
            // leaves the queue as it is.
            if (!userTriggered)
            {
                OnShare();
            }

            ShareSheet shareSheet = new ShareSheet();
            // The app sheet shares only the store URL, with empty text.
            shareSheet.Text = "";
            shareSheet.URL = AppUrl;
            NPBinding.UI.SetPopoverPointAtLastTouchPosition();
            NPBinding.Sharing.ShowView(shareSheet, delegate(eShareResult result) { callback.SafeInvoke(); });
        }

        public void SharingDismissed()
        {
            Notification notification = _shareAppNotifications.GetNotification(_gameManager.SessionCount);
            if (notification != null)
            {
                _shareAppNotifications.ConsumeQueuedNotification(notification, false);
            }
        }


        public bool CanShowRateMyAppDialog()
        {
            // The plugin is always allowed to show the dialog. Pacing comes from the queued
            // notifications instead.
            return true;
        }

        public void OnBeforeShowingRateMyAppDialog()
        {
            // The dialog's message and button labels are set from localized strings just before
            // each display, so they follow the current language.
            NPSettings.Utility.RateMyApp.Message = ScriptLocalization.Popups.NativeHelpSupport;
            NPSettings.Utility.RateMyApp.DontAskButtonText = ScriptLocalization.Popups.QuitGameCancelButton;
            NPSettings.Utility.RateMyApp.RateItButtonText = ScriptLocalization.Popups.NativeRateOK;
            NPSettings.Utility.RateMyApp.RemindMeLaterButtonText = ScriptLocalization.Popups.NativeRateRemindMeLater;
        }

        public void OnRemindMeLater()
        {            
            // Remind-later and don't-show both report the rating as not given and consume the
            // current rate prompt as declined. Only OnRate reports and consumes it as accepted.
            this.GetAnalyticsManager().ReportAppRate(false);

            Notification notification = RateAppNotifications.GetNotification(_gameManager.StageOrder);
            RateAppNotifications.ConsumeQueuedNotification(notification, false);
        }

        public void OnRate()
        {
            Debug.Log("rate done");
            this.GetAnalyticsManager().ReportAppRate(true);
            Notification notification = RateAppNotifications.GetNotification(_gameManager.StageOrder);
            RateAppNotifications.ConsumeQueuedNotification(notification, true);
        }

        public void OnDontShow()
        {
            this.GetAnalyticsManager().ReportAppRate(false);
            
            Notification notification = RateAppNotifications.GetNotification(_gameManager.StageOrder);
            RateAppNotifications.ConsumeQueuedNotification(notification, false);
        }
    }
}
