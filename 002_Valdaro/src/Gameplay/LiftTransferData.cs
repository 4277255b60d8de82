/*
 * Groups a lift session, its existing seats and the previous lift position; ReviveData treats a
 * non-null instance as a new lift.
 */
using System.Collections.Generic;
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public class LiftTransferData
    {
        public LiftSession LiftSession { get; set; }
        public List<LiftSeat> ExistingSeats { get; set; }
        public Vector3 PreviousLiftPosition { get; set; }
    }
}
