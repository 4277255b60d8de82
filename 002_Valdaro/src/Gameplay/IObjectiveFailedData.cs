using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public interface IObjectiveFailedData
    {
        FailReason Reason { get; }
    }
}
