// Stand-in for Microsoft.AppCenter (core, Analytics, Crashes): records what it is given on the trace output; no network.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Trace.WriteLine($"AppCenter.Start: {string.Join(", ", services.Select(s => s.Name))}");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var details = properties == null ? "" : string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
            Trace.WriteLine($"Analytics.TrackEvent: {name} {details}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// Has no members here, unlike the App Center Crashes class, which offers members such as
    /// TrackError.
    /// </summary>
    public static class Crashes
    {
    }
}
