// Stand-in for the Microsoft.AppCenter, .Analytics and .Crashes packages (not served here):
// telemetry that writes each call, one line, to standard error instead of sending it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            var names = string.Join(", ", (services ?? new Type[0]).Select(t => t?.Name));
            Console.Error.WriteLine($"[appcenter] start {appSecret} services: {names}");
        }

        internal static string Describe(IDictionary<string, string> properties)
        {
            if (properties == null || properties.Count == 0)
                return "";
            return " {" + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")) + "}";
        }

        internal static string OneLine(string text)
        {
            return (text ?? "").Replace("\r", " ").Replace("\n", " ");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// Here tracking works without a prior AppCenter.Start. App Center ignores Analytics calls
        /// made before Start.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine(AppCenter.OneLine($"[analytics] {name}{AppCenter.Describe(properties)}"));
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var what = exception == null ? "(null)" : $"{exception.GetType().FullName}: {exception.Message}";
            Console.Error.WriteLine(AppCenter.OneLine($"[crashes] {what}{AppCenter.Describe(properties)}"));
        }
    }
}
