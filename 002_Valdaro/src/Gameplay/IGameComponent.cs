/*
 * Declares the lifecycle calls every game component must accept: objective start, finish and
 * failure, pause, resume, revive, restart, stage finish and destroy.
 */
namespace Valdaro.Gameplay
{
    public interface IGameComponent
    {
        void StartObjective(IObjectiveSession session);
        void Pause();
        void Resume();
        void Revive(IReviveData data);
        void Restart();
        void FinishObjective(IObjectiveCompletedData data);
        void FinishStage(IStageCompletedData data);
        void ObjectiveFailed(IObjectiveFailedData failedData);
        void Destroy();
    }
}
