// Stand-in for Microsoft.AppCenter.Analytics: records tracked events.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static List<string> Events { get; } = new List<string>();

        /// <summary>
        /// Only the name is kept; App Center would also send the properties.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) => Events.Add(name);
    }
}
