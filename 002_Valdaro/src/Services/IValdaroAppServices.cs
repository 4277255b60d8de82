/*
 * Extends the app services with a rate dialog and share sheets; both share calls take a callback,
 * and SharingDismissed follows a dismissed sheet.
 */
using System;
using Fox;

namespace Valdaro.Services
{
    public interface IValdaroAppServices : IAppServices
    {
        bool CanAskForSharing { get;  }
        void ShowRateDialog();
        void ShowShareAppSheet(Action callback, bool userTriggered = false);
        void ShowEndlessScoreShareSheet(float score, Action callback);
        void SharingDismissed();
    }
}
