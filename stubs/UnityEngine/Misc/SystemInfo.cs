// Part of the engine stand-in (UnityEngine): facts about the device; here, the machine the game runs on.
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
    }
}
