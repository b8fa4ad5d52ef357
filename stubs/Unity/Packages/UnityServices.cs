// Stand-in for Unity Gaming Services (Core, Environments, Analytics): initialisation succeeds and analytics records and sends nothing.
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
        public static IAnalyticsService Instance { get; } = new NullAnalyticsService();

        sealed class NullAnalyticsService : IAnalyticsService
        {
            public Task CheckForRequiredConsents() => Task.CompletedTask;

            public void CustomData(string eventName, IDictionary<string, object> eventParams)
            {
            }
        }
    }
}
