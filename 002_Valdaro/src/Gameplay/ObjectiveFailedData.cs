/*
 * Describes a failed objective for the failure screen and its revive offers. Only the reason and
 * the endless-record flag are fixed at construction.
 */
using Valdaro.Core;

namespace Valdaro.Gameplay
{
	public class ObjectiveFailedData : IObjectiveFailedData
	{
		private IValdaroSession _session;

		/// <summary>
		/// These values are read from the session each time they are accessed. They therefore show
		/// the session's state when read, not its state when this object was built.
		/// </summary>
		public int DeadPassengers => ObjectiveSession.DeadPassengers;
		public string LevelName => ObjectiveSession.Objective.Id;
		public float Progression => _session.ProgressionInTower;
		public int HighestLevel => StageSession.HighestFloorWithArrivers;
		public Stage Stage => StageSession.Stage;
        public bool CanReviveUsingCoins => _session.CanReviveUsingCoins;
        public bool CanReviveUsingAds => _session.CanReviveUsingAds(Reason);
        public int CurrentReviveCost => _session.CurrentReviveCost;
        public IStageSession StageSession => _session.CurrentStage;
        public FailReason Reason { get; private set; }
        public bool HasGift => _session.CanShareGiftCode;
        public bool HasNewEndlessRecord { get; private set; }

		/// <summary>
		/// Resolved through the session's current stage on every access.
		/// </summary>
		private IObjectiveSession ObjectiveSession => StageSession.CurrentObjective;

		public ObjectiveFailedData(FailReason reason, IValdaroSession session, bool endlessRecord = false)
		{
            _session = session;
			Reason = reason;
			HasNewEndlessRecord = endlessRecord;
		}
	}
}
