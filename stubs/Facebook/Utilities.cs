// Stand-in for the Facebook SDK (Facebook.Unity): the dictionary helpers of its Utilities class,
// which the SDK keeps internal and the game calls, so here they are public.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class Utilities
    {
        public static bool TryGetValue<T>(IDictionary<string, object> dictionary, string key, out T value)
        {
            object found;
            if (dictionary != null && dictionary.TryGetValue(key, out found) && found is T)
            {
                value = (T)found;
                return true;
            }
            value = default(T);
            return false;
        }

        public static T GetValueOrDefault<T>(this IDictionary<string, object> dictionary, string key, bool logWarning = true)
        {
            T value;
            if (!TryGetValue(dictionary, key, out value) && logWarning)
            {
                UnityEngine.Debug.LogWarning("Did not find expected value '" + key + "' in dictionary");
            }
            return value;
        }
    }
}
