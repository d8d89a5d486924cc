// Part of the engine stand-in (UnityEngine): what the host program (the start, the tests) uses to drive the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        static string resourcesFolder;

        // The folder of the views and data files; default Resources/ beside the running assembly.
        public static string ResourcesFolder
        {
            get => resourcesFolder ?? Path.Combine(AppContext.BaseDirectory, "Resources");
            set => resourcesFolder = value;
        }

        // Time each frame advances by; null (or 0) for the real elapsed time.
        public static float? FixedDeltaTime { get; set; }

        // Frames per second kept by RunFrames when RealTime is set (the first frame's deltaTime otherwise).
        public static int FrameRate { get; set; } = 60;

        // Whether RunFrames sleeps to keep FrameRate.
        public static bool RealTime { get; set; }

        // Application.Quit was called.
        public static bool QuitRequested => Engine.quitRequested;

        // Builds the scene from Resources/Scenes/<name>.json now, dropping what DontDestroyOnLoad did not keep.
        public static void LoadScene(string name) => Engine.LoadSceneNow(name);

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                double start = Engine.ClockSeconds;
                Engine.RunFrame();
                if (RealTime)
                {
                    double wait = 1.0 / Math.Max(1, FrameRate) - (Engine.ClockSeconds - start);
                    if (wait > 0)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(wait));
                    }
                }
            }
        }

        // OnApplicationPause(paused) to every active script.
        public static void Pause(bool paused) => Engine.Pause(paused);

        // OnApplicationQuit to every active script, then every object is destroyed.
        public static void Quit() => Engine.Quit();

        // Input.GetKeyUp(key) is true during the next frame.
        public static void PressKey(KeyCode key) => Input.keysNextFrame.Add(key);

        // Every object of the loaded scene, those kept by DontDestroyOnLoad included.
        public static IEnumerable<GameObject> SceneObjects() => Engine.SceneObjects();

        // Destroys everything, forgets loaded assets, and starts the clock again.
        public static void Reset()
        {
            Engine.Reset();
            Resources.Clear();
        }
    }
}
