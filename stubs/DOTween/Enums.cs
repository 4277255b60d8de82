// Stand-in for DOTween's enums (DG.Tweening): Ease, LoopType and RotateMode, with the numbers Unity
// serializes for them.
namespace DG.Tweening
{
    /// <summary>
    /// DOTween's Ease also has Unset at 0 and Flash values after InOutBounce.
    /// </summary>
    public enum Ease
    {
        Linear = 1,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InQuint,
        OutQuint,
        InOutQuint,
        InExpo,
        OutExpo,
        InOutExpo,
        InCirc,
        OutCirc,
        InOutCirc,
        InElastic,
        OutElastic,
        InOutElastic,
        InBack,
        OutBack,
        InOutBack,
        InBounce,
        OutBounce,
        InOutBounce
    }

    public enum LoopType
    {
        Restart = 0,
        Yoyo = 1,
        Incremental = 2
    }

    public enum RotateMode
    {
        Fast = 0,
        LocalAxisAdd = 3
    }
}
