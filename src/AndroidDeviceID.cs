/*
 * Reads the Android secure-settings "android_id" string through JNI, by getting the current Unity
 * activity's content resolver and passing it to Settings.Secure.getString.
 */
using UnityEngine;

public class AndroidDeviceID
{

    public static string GetID()
    {
        AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
        AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");

        return secure.CallStatic<string>("getString", contentResolver, "android_id");
    }
}
