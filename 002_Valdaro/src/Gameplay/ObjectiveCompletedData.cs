/*
 * Captures a snapshot of the current stage session when an objective ends: the stage id, the
 * tutorial flag, a numeric objective id, the skip cost and whether the objective was skipped.
 */
namespace Valdaro.Gameplay
{
	public class ObjectiveCompletedData : IObjectiveCompletedData
	{
		public bool IsTutorial { get; private set; }
		public string StageId { get; private set; }
		public int ObjectiveId { get; private set; }
		public bool WasSkipped { get; private set; }
		public int SkipCost { get; private set; }

		public ObjectiveCompletedData(IStageSession currentSession, bool wasSkipped = false)
		{
			IsTutorial = currentSession.Stage.IsTutorial;
			// If the objective Id is not numeric, ObjectiveId stays at 0.
			int.TryParse(currentSession.CurrentObjective.Id, out var objectiveId);
			StageId = currentSession.Stage.Id;
			ObjectiveId = objectiveId;
			SkipCost = currentSession.CurrentObjective.Objective.SkipCost;
			WasSkipped = wasSkipped;
        }
	}
}
