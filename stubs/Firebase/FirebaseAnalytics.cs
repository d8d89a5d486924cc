// Stand-in for the Firebase Analytics SDK (Firebase.Analytics): events, the user id and user
// properties are recorded in FirebaseAnalytics.Log and each is printed as one line to stdout.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Firebase.Analytics
{
    public class Parameter
    {
        public string Name { get; private set; }

        public string Value { get; private set; }

        public Parameter(string parameterName, string parameterValue)
        {
            Name = parameterName;
            Value = parameterValue;
        }
    }

    /// <summary>One recorded call: Kind is "event", "user_id" or "user_property".</summary>
    public class AnalyticsRecord
    {
        public string Kind;
        public string Name;
        public string Value;
        public Parameter[] Parameters;

        public override string ToString()
        {
            string line = "[Firebase] " + Kind + " " + Name;
            if (Value != null)
            {
                line += "=" + Value;
            }
            if (Parameters != null)
            {
                line += " " + string.Join(" ", Parameters.Select(p => p.Name + "=" + p.Value));
            }
            return line;
        }
    }

    public static class FirebaseAnalytics
    {
        /// <summary>Every call recorded, in order.</summary>
        public static readonly List<AnalyticsRecord> Log = new List<AnalyticsRecord>();

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Record(new AnalyticsRecord { Kind = "event", Name = name, Parameters = parameters });
        }

        public static void SetUserId(string userId)
        {
            Record(new AnalyticsRecord { Kind = "user_id", Name = "user_id", Value = userId });
        }

        public static void SetUserProperty(string name, string property)
        {
            Record(new AnalyticsRecord { Kind = "user_property", Name = name, Value = property });
        }

        static void Record(AnalyticsRecord record)
        {
            Log.Add(record);
            Console.WriteLine(record);
        }
    }
}
