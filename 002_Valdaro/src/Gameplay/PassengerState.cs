namespace Valdaro.Gameplay
{
    /// <summary>
    /// Lists a passenger's states; Inactive is -1, so Walking is 0 and the rest count up from
    /// there.
    /// </summary>
    public enum PassengerState
    {
        Inactive = -1,

        Walking,
        Running,
        Queued,
        Waiting,
        Dying,
        ReachedLift,
        EnteringLift,
        RidingLift,
        ExitingLift,
        WalkingAway, 
        PrepareForBoarding,
        Celebrating,
        TurnAndEnqueue,
        Frozen,
        Unfrozen
    }
}
