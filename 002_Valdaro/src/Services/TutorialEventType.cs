/*
 * Lists tutorial event kinds starting at 1, so the enum's default value 0 names none of them.
 */
namespace Valdaro.Services
{
    public enum TutorialEventType
    {
        None = 1,
        TutorialStarted = 2,
        ReadyForInput = 3,
        HighlightPlatform = 4,
        ShowButtonFx = 5,
        PlayHelloSound = 6,
        DisableIntroCam = 7,
        ShowTutorialPopup = 8,
        ResetPlatformColor = 9
    }
}
