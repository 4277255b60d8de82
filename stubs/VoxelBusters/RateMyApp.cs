// Stand-in for VoxelBusters Native Plugins' rate-my-app and store utilities (VoxelBusters.NativePlugins,
// .Internal): the rate dialog asks its delegate, fills its texts, and, with no player to tap it, is
// answered "remind me later" on a later frame; store links go through Application.OpenURL.
using System;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public interface IRateMyAppDelegate
    {
        bool CanShowRateMyAppDialog();

        void OnBeforeShowingRateMyAppDialog();
    }

    public interface IRateMyAppEventResponder
    {
        void OnRemindMeLater();

        void OnRate();

        void OnDontShow();
    }

    public class RateMyApp
    {
        public IRateMyAppDelegate Delegate { get; set; }

        public IRateMyAppEventResponder CustomEventResponder { get; set; }

        public void AskForReviewNow()
        {
            if (Delegate != null && !Delegate.CanShowRateMyAppDialog())
            {
                return;
            }

            Delegate?.OnBeforeShowingRateMyAppDialog();
            var settings = NPSettings.Utility.RateMyApp;
            Debug.Log($"[Rate stand-in] Rate dialog: \"{settings.Message}\" [{settings.RateItButtonText}] " +
                      $"[{settings.RemindMeLaterButtonText}] [{settings.DontAskButtonText}]; answered: remind me later");
            StandIns.LaterFrame.Run(() => CustomEventResponder?.OnRemindMeLater());
        }
    }

    public class UtilityService
    {
        public RateMyApp RateMyApp { get; } = new RateMyApp();

        public void OpenStoreLink(string applicationId)
        {
            Application.OpenURL(Application.platform == RuntimePlatform.IPhonePlayer
                ? "itms-apps://itunes.apple.com/app/id" + applicationId
                : "market://details?id=" + applicationId);
        }
    }

    public static class NPSettings
    {
        public static UtilitySettings Utility { get; } = new UtilitySettings();

        public class UtilitySettings
        {
            public RateMyAppSettings RateMyApp { get; } = new RateMyAppSettings();
        }

        public class RateMyAppSettings
        {
            public string Message { get; set; }

            public string RateItButtonText { get; set; }

            public string RemindMeLaterButtonText { get; set; }

            public string DontAskButtonText { get; set; }
        }
    }
}

namespace VoxelBusters.NativePlugins.Internal
{
    /// <summary>
    /// The plug-in's own alert for rating: with no player to tap it, it closes on a later frame with
    /// its first button (the cancel one in the project's call).
    /// </summary>
    public class RateMyAppGenericController
    {
        public void ShowDialog(string title, string message, string[] buttons, Action<string> onButtonPressed)
        {
            var pressed = buttons != null && buttons.Length > 0 ? buttons[0] : null;
            Debug.Log($"[Rate stand-in] Dialog \"{title}\": \"{message}\"; closed with [{pressed}]");
            StandIns.LaterFrame.Run(() => onButtonPressed?.Invoke(pressed));
        }

        public void OnRate()
        {
            NPBinding.Utility.OpenStoreLink(Application.identifier);
        }
    }
}
