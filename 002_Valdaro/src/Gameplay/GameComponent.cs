/*
 * Base game component whose lifecycle hooks are all empty, so subclasses override only the hooks
 * they need. StartObjective stores the objective session in ObjectiveSession for subclasses to
 * read. FinishObjective is not virtual, so subclasses cannot override it.
 */
using Fox;
using Valdaro.Core;
using Valdaro.Services;

namespace Valdaro.Gameplay
{
    public class GameComponent : NorreVio, IGameComponent
    {
        protected IObjectiveSession ObjectiveSession { get; set; }

        public virtual void StartObjective(IObjectiveSession session)
        {
            ObjectiveSession = session;
        }

        public virtual void Pause()
        {
        }

        public virtual void Resume()
        {
        }

        public virtual void Revive(IReviveData data)
        {
        }

        public virtual void Restart()
        {
        }

        public void FinishObjective(IObjectiveCompletedData data)
        {
        }

        public virtual void FinishStage(IStageCompletedData data)
        {
        }

        public virtual void ObjectiveFailed(IObjectiveFailedData failedData)
        {
        }

        public virtual void Destroy()
        {
        }
    }
}
