// Stand-in for Unity Gaming Services (Core, Environments, Analytics): initialisation succeeds; analytics sends nothing and keeps
// the events it is given, with a copy of their parameters, in RecordedEvents.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public class InitializationOptions
    {
    }

    public static class UnityServices
    {
        public static Task InitializeAsync(InitializationOptions options) => Task.CompletedTask;
    }
}

namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsOptionsExtensions
    {
        public static InitializationOptions SetEnvironmentName(this InitializationOptions self, string environmentName) => self;
    }
}

namespace Unity.Services.Analytics
{
    public interface IAnalyticsService
    {
        Task CheckForRequiredConsents();

        void CustomData(string eventName, IDictionary<string, object> eventParams);
    }

    public class ConsentCheckException : Exception
    {
        public string Reason { get; set; }
    }

    public static class AnalyticsService
    {
        public static IAnalyticsService Instance { get; } = new RecordingAnalyticsService();

        /// <summary>The events sent in this run, oldest first.</summary>
        public static List<(string EventName, Dictionary<string, object> Parameters)> RecordedEvents { get; } =
            new List<(string, Dictionary<string, object>)>();

        sealed class RecordingAnalyticsService : IAnalyticsService
        {
            public Task CheckForRequiredConsents() => Task.CompletedTask;

            public void CustomData(string eventName, IDictionary<string, object> eventParams) =>
                RecordedEvents.Add((eventName, new Dictionary<string, object>(eventParams)));
        }
    }
}
