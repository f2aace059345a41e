// Stand-in for Unity Gaming Services (Core, Core.Environments, Analytics): initialisation is logged and completes at once; nothing is sent.
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Core
{
    public class InitializationOptions
    {
        internal string environmentName;
    }

    public static class UnityServices
    {
        public static Task InitializeAsync(InitializationOptions options)
        {
            Debug.Log("Unity Services: initialized for environment '" + options?.environmentName + "' (offline stand-in, nothing sent)");
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsOptionsExtensions
    {
        public static Unity.Services.Core.InitializationOptions SetEnvironmentName(this Unity.Services.Core.InitializationOptions options, string environmentName)
        {
            options.environmentName = environmentName;
            return options;
        }
    }
}

namespace Unity.Services.Analytics
{
    public class AnalyticsService
    {
        public static AnalyticsService Instance { get; } = new AnalyticsService();

        public void CustomData(string eventName, System.Collections.Generic.IDictionary<string, object> data)
        {
            // The data dictionary is ignored and only the event name is logged; the real service
            // sends the parameters with the event.
            Debug.Log("Analytics: " + eventName + " (offline stand-in, nothing sent)");
        }
    }
}
