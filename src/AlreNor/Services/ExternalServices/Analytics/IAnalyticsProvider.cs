/*
 * What AnalyticsCenter needs from each analytics service: readiness, a start, and an event with
 * its own parameter dictionary.
 */
using System.Collections.Generic;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public interface IAnalyticsProvider
    {
        bool IsReady { get; }

        void Init();

        void SendEvent(string key, Dictionary<string, object> parameters = null);
    }
}
