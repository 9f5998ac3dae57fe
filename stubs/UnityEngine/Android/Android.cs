// Stand-in for Unity's Android bridge (UnityEngine.AndroidJavaClass/AndroidJavaObject): only the calls that
// SystemVolumeVisualizer makes (UnityPlayer.currentActivity, getApplicationContext, getSystemService("audio"),
// getStreamVolume/getStreamMaxVolume), answered by a device stand-in.
// Stand-in only: `AndroidDevice.MusicVolume` (default 10) and `AndroidDevice.MaxMusicVolume` (default 15), the device's
// music stream volume steps, which the host's input sets.
using System;

namespace UnityEngine
{
    public static class AndroidDevice
    {
        public static int MusicVolume = 10, MaxMusicVolume = 15;
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }

        public T GetStatic<T>(string fieldName) => (T)(object)new AndroidJavaObject(fieldName);

        public T Call<T>(string methodName, params object[] args) => (T)(methodName == "getStreamVolume" ? AndroidDevice.MusicVolume
            : methodName == "getStreamMaxVolume" ? AndroidDevice.MaxMusicVolume : (object)new AndroidJavaObject(methodName));

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
