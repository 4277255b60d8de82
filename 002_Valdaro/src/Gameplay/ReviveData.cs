/*
 * Snapshot of a revive: the method, the session's elapsed time and the current objective's fail
 * reason, all captured at construction.
 */
using Valdaro.Core;

namespace Valdaro.Gameplay
{
    public class ReviveData : IReviveData
    {
        public float RevivedAt { get; private set; }
        public ReviveMethod Method { get; private set; }
        public LiftTransferData LiftTransferData { get; set; }
        public ILift NewLift { get; set; }
        /// <summary>
        /// True whenever transfer data is set, whether or not NewLift has been assigned.
        /// </summary>
        public bool HasNewLift => LiftTransferData != null;
        public IStageSession Session { get; private set; }

        public FailReason FailReason { get; }

        public ReviveData(ReviveMethod method, IStageSession session)
        {
            Session = session;
            Method = method;
            RevivedAt = session.ElapsedTime;
            FailReason=session.CurrentObjective.FailedData.Reason;
        }
    }
}
