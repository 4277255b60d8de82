/*
 * Carries one revive's method, time, session and fail reason, plus a lift and transfer data that
 * can be set after creation.
 */
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public interface IReviveData
    {
        ReviveMethod Method { get; }
        float RevivedAt { get; }
        LiftTransferData LiftTransferData { get; set; }
        ILift NewLift { get; set; }
        bool HasNewLift { get; }
        IStageSession Session { get; }
        FailReason FailReason { get; }
    }
}
