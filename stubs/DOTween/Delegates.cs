// Stand-in for DOTween's delegate types: TweenCallback and EaseFunction (DG.Tweening), DOGetter and
// DOSetter (DG.Tweening.Core).
namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}
