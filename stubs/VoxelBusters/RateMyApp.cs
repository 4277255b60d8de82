// Stand-in for VoxelBusters Native Plugins' rate-my-app and store utilities (VoxelBusters.NativePlugins,
// .Internal): the rate dialog asks its delegate, fills its texts, and is answered on a later frame with the
// VALDARO_RATE_ANSWER setting (rate: the store link opens; never; later, the default); store links go
// through Application.OpenURL.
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
            var answer = Environment.GetEnvironmentVariable("VALDARO_RATE_ANSWER") ?? "later";
            Debug.Log($"[Rate stand-in] Rate dialog: \"{settings.Message}\" [{settings.RateItButtonText}] " +
                      $"[{settings.RemindMeLaterButtonText}] [{settings.DontAskButtonText}]; answered: {answer}");
            StandIns.LaterFrame.Run(() =>
            {
                if (answer == "rate")
                {
                    NPBinding.Utility.OpenStoreLink(Application.identifier);
                    CustomEventResponder?.OnRate();
                }
                else if (answer == "never")
                {
                    CustomEventResponder?.OnDontShow();
                }
                else
                {
                    CustomEventResponder?.OnRemindMeLater();
                }
            });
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
