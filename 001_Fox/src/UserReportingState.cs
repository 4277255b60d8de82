/// <summary>
/// Steps of a user report, from idle through creating, showing the form and submitting it.
/// </summary>
public enum UserReportingState
{
    Idle = 0,
    CreatingUserReport = 1,
    ShowingForm = 2,
    SubmittingForm = 3
}
