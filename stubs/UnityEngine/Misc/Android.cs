// Part of the engine stand-in (UnityEngine): the bridge to Java on an Android device. The device here answers the
// few calls the game makes: the player activity, its content resolver, the device's android_id (stable for this
// machine and user) and the Play Services check, which reports them present. Any other call throws, as an unknown
// Java method does.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class AndroidJNIHelper
    {
        public static bool debug;
    }

    public class AndroidJavaObject : IDisposable
    {
        internal readonly string className;

        internal AndroidJavaObject(string className)
        {
            this.className = className;
        }

        // The device here holds no Java reference to release.
        public void Dispose()
        {
        }

        public T Call<T>(string methodName, params object[] args)
        {
            if (className == "android.app.Activity" && methodName == "getContentResolver")
            {
                return (T)(object)new AndroidJavaObject("android.content.ContentResolver");
            }
            throw new Exception("No method " + methodName + " in " + className);
        }

        public T GetStatic<T>(string fieldName)
        {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
            {
                return (T)(object)new AndroidJavaObject("android.app.Activity");
            }
            throw new Exception("No field " + fieldName + " in " + className);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (className == "android.provider.Settings$Secure" && methodName == "getString" && args.Length == 2 && (args[1] as string) == "android_id")
            {
                return (T)(object)DeviceId();
            }
            if (className == "gpsplugin.selnevan.com.gpscheck.GPSChecker" && methodName == "checkPlayServices")
            {
                return (T)(object)true;
            }
            throw new Exception("No method " + methodName + " in " + className);
        }

        // 16 hex digits, as an android_id is, from this machine's and user's names.
        static string DeviceId()
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
            return Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(className)
        {
        }
    }
}
