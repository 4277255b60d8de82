/*
 * Declares the navigation surface for screens and popups. Callers can show, hide or reset-and-add
 * screens, open popups and go back. Screen changes and theme changes are announced through events.
 * It also offers fades, transient messages and a loader overlay.
 */
using System;
using Fox.UI;

namespace Fox
{
    public interface IScreenManager
    {
        IGUITheme CurrentTheme { get; }

        ScreenBase CurrentScreen { get; }

        event Action<IGUITheme> ThemeChanged;

        /// <summary>
        /// The optional IPanelSubmitResult supplies data for the screen being shown; null means no
        /// data.
        /// </summary>
        TScreen ResetAndAddScreen<TScreen>(IPanelSubmitResult content = null) where TScreen : ScreenBase;

        TScreen ShowScreen<TScreen>(IPanelSubmitResult content = null) where TScreen : ScreenBase;

        void HideScreen(ScreenBase screenToHide, bool wasBack = false);

        TPopup ShowPopup<TPopup>(IPanelSubmitResult content = null) where TPopup : PopupBase;

        void NavigateBack();

        /// <summary>
        /// Both fades default to a duration of 1. FadeToBlack also takes a target alpha, 1 by
        /// default, and an optional callback.
        /// </summary>
        void FadeFromBlack(float duration = 1, Action onComplete = null);

        void FadeToBlack(float duration = 1, float alpha = 1, Action onComplete = null);

        void ShowMessage(string message, float duration = -1, bool blocksRaycasts = true);

        void ClearMessage();

        void ClearMessage(float duration);

        /// <summary>
        /// checkForDisable is a predicate the loader is given; dur defaults to 0.45.
        /// </summary>
        void ShowLoader(Func<bool> checkForDisable, bool blocksRaycasts = true, float dur = 0.45f);

        bool IsShowingScreen<TScreen>() where TScreen : ScreenBase;

        bool IsShowingPopup<TPopup>() where TPopup : PopupBase;

        bool IsShowingAnyPopup();

        /// <summary>
        /// Reports the affected panel together with a boolean flag.
        /// </summary>
        event Action<IPanelBase, bool> ScreenChanged;
    }
}
