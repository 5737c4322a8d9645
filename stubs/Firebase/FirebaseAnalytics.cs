// Stand-in for Firebase Analytics (Firebase.Analytics): keeps every logged event in FirebaseAnalytics.Logged.
using System.Collections.Generic;

namespace Firebase.Analytics
{
    public class Parameter
    {
        public string Name { get; private set; }
        public object Value { get; private set; }

        public Parameter(string name, string value) { Name = name; Value = value; }
        public Parameter(string name, long value) { Name = name; Value = value; }
        public Parameter(string name, double value) { Name = name; Value = value; }
    }

    public static class FirebaseAnalytics
    {
        public static List<KeyValuePair<string, Parameter[]>> Logged = new List<KeyValuePair<string, Parameter[]>>();

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            // Kept in memory and never sent, unlike the real SDK.
            Logged.Add(new KeyValuePair<string, Parameter[]>(name, parameters ?? new Parameter[0]));
        }
    }
}
