// Stands in for UnityEngine.Analytics (Unity Analytics) and Firebase.Analytics (Firebase). Each
// event is recorded as "NAME KEY=VALUE, ..." and logged; the records are cleared by EngineHost.Reset.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static readonly List<string> Recorded = new List<string>();

        static Analytics() { EngineHost.OnReset += Recorded.Clear; }

        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string line = customEventName + " " + string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value));
            Recorded.Add(line);
            Debug.Log("[Analytics] " + line);
        }
    }
}

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static readonly List<string> Recorded = new List<string>();

        static FirebaseAnalytics() { EngineHost.OnReset += Recorded.Clear; }

        public static void LogEvent(string name, string parameterName, int parameterValue)
        {
            string line = name + " " + parameterName + "=" + parameterValue;
            Recorded.Add(line);
            Debug.Log("[Firebase] " + line);
        }
    }
}
