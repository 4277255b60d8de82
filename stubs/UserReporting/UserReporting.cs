// Stand-in for Unity Cloud User Reporting (Unity.Cloud.UserReporting, .Client, .Plugin): no reporting
// service here; Configure makes a client, and the client logs the events and exceptions it is given.
using System;

namespace Unity.Cloud.UserReporting
{
    public enum UserReportEventLevel
    {
        Error
    }
}

namespace Unity.Cloud.UserReporting.Client
{
    public class UserReportingClientConfiguration
    {
    }

    public class UserReportingClient
    {
        public void LogEvent(UserReportEventLevel level, string message)
        {
            UnityEngine.Debug.Log($"[User reporting stand-in] {level}: {message}");
        }

        public void LogException(Exception exception)
        {
            UnityEngine.Debug.Log($"[User reporting stand-in] Exception: {exception.GetType().Name}: {exception.Message}");
        }
    }
}

namespace Unity.Cloud.UserReporting.Plugin
{
    using Unity.Cloud.UserReporting.Client;

    public static class UnityUserReporting
    {
        public static UserReportingClient CurrentClient { get; private set; }

        public static void Configure(UserReportingClientConfiguration configuration)
        {
            CurrentClient = new UserReportingClient();
        }
    }
}
