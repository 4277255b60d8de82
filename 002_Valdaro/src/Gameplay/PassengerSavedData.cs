/*
 * Snapshots a set of arrived passengers. The count of those not confused, and the score the
 * session gives for that count, are fixed at construction. The two arriver sequences are
 * re-filtered from the live IsConfused each time they are enumerated.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valdaro.Gameplay
{
    public class PassengerSavedData
    {
        public int CorrectArriverCount { get; private set; }
        public IPassenger[] Passengers { get; }
        public IEnumerable<IPassenger> CorrectArrivers => Passengers.Where(p => !p.IsConfused);
        public IEnumerable<IPassenger> ConfusedArrivers => Passengers.Where(p => p.IsConfused);
        public int Score { get;  }
        public bool IsEndless { get; }

        public PassengerSavedData(IStageSession session, IPassenger[] passengers)
        {
            Passengers = passengers;
            CorrectArriverCount = CorrectArrivers.Count();
            Score = session.CalcScoreForArrivers(CorrectArriverCount);
            IsEndless = session.Stage.IsEndlessModeStage;
        }
    }
}
