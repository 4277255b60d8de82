/*
 * Declares the enums that analytics events use for error severity, gender, progression status and
 * resource flow. Undefined is 0 in all four, because GAResourceFlowType gets 0 implicitly as its
 * first member, so a default-initialized field reads as Undefined.
 */
using I2.Loc;

namespace GameAnalyticsSDK
{
    public enum GAErrorSeverity
    {
        Undefined = 0,
        Debug,
        Info,
        Warning,
        Error,
        Critical
    }

    public enum GAGender
    {
        Undefined = 0,
        male,
        female
    }

    public enum GAProgressionStatus
    {
        Undefined = 0,
        Start,
        Complete,
        Fail
    }

    public enum GAResourceFlowType
    {
        Undefined,
        Source,
        Sink
    }
}
