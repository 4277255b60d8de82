/*
 * Describes the objective that has just become current. Each value is derived from the session's
 * current stage when read rather than stored.
 */
using System.Collections.Generic;
using System.Linq;
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public class ObjectiveLoadedData
    {
        public Objective Objective => StageSession.CurrentObjective.Objective;
        public IStageSession StageSession { get; private set; }
        public IValdaroSession Session { get; set; }
        public string Id => Objective.Id;
        public int MaxDead => Objective.MaximumDeathCount;
        public int RemainingLives => StageSession.CurrentObjective.RemainingLives;
        /// <summary>
        /// Maps each requirement to the first colour profile with a matching id. First throws if a
        /// requirement's colour id has no profile.
        /// </summary>
        public IEnumerable<IColorProfile> PassengerColors => StageSession.CurrentObjective.Requirements.Select(p => ContentManager.Passengers.PassengerColors.First(c => c.Id == p.PassengerColorId));
        public IEnumerable<IRequirementItem> Requirements => StageSession.CurrentObjective.Requirements.Select(p => new RequirementItem(p));
        public int LevelNumber => Objective.LevelNumber;
        public float StageProgression => StageSession.Stage.GetPercentageOfObjective(Objective);
        public string StageProgressionLabel => StageSession.Stage.GetProgressLabelText(Objective);
        /// <summary>
        /// Adds the floor counts of completed stage sessions to the current stage's count. For
        /// example, completed stages of 10 and 12 floors and an unfinished current stage of 8
        /// floors give 30.
        /// </summary>
        public int HighestFloorInStage => Session.CompletedSessions.Sum(s => s.Stage.FloorCount) + StageSession.Stage.FloorCount;
        
        public ObjectiveLoadedData(IValdaroSession session)
        {
            StageSession = session.CurrentStage;
            Session = session;
        }
    }
}
