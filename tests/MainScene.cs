using System;
using System.IO;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Object = UnityEngine.Object;

// The engine, the persistent folder and the time offset are process-wide: no test runs beside another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The Main scene as the start loads it: its scene context runs the game's own DependencyInstaller,
/// on a fresh data folder. Each frame advances the engine's time by FrameSeconds.
/// </summary>
public sealed class MainScene : IDisposable
{
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid());
    public DiContainer Container { get; private set; }

    static MainScene()
    {
        // HTTP requests (WWW, the server stand-in) run on the thread pool, which starts with a
        // thread per core; the waiting test thread would hold one of so few.
        System.Threading.ThreadPool.SetMinThreads(16, 16);
    }

    public MainScene(float frameSeconds = 0.1f, Action<string> beforeLoad = null)
    {
        EngineHost.Reset();
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", Dir);
        // The server time offset is static too: each scene starts with the device's clock.
        new UnbiasedTimeService().SyncFromServerTime(DateTime.UtcNow.Ticks);
        if (!MainThreadDispatcher.IsInitialized)
        {
            new GameObject("MainThreadDispatcher").AddComponent<MainThreadDispatcher>();
        }
        EngineHost.FixedDeltaTime = frameSeconds;
        if (beforeLoad != null)
        {
            beforeLoad(Dir);
        }
        // The loading scene's installer comes first, as in the game: it makes a new player's save.
        var initializer = new GameObject("Initializer").AddComponent<InitializerInstaller>();
        var loading = new DiContainer();
        loading.Inject(initializer);
        initializer.InstallBindings();
        Load();
    }

    /// <summary>
    /// Loads Main again, as the game does after a harvest or a cloud load: the save is read anew.
    /// </summary>
    public void Load()
    {
        EngineHost.LoadScene("Main");
        EngineHost.RunFrames(2);
        Container = Object.FindObjectOfType<SceneContext>().Container;
    }

    public T Resolve<T>()
    {
        return Container.Resolve<T>();
    }

    public T Find<T>() where T : Component
    {
        return Object.FindObjectOfType<T>();
    }

    public void Frames(int n)
    {
        EngineHost.RunFrames(n);
    }

    /// <summary>
    /// The game's clock (the time service, as a server sync sets it) moves on by that much, then a
    /// frame runs.
    /// </summary>
    public void Later(TimeSpan span)
    {
        var time = new UnbiasedTimeService();
        time.SyncFromServerTime(time.NowUTC().Add(span).Ticks);
        EngineHost.RunFrames(3);
    }

    /// <summary>
    /// A finger's tap on the object at that path: pointer down, up and click, then a frame.
    /// </summary>
    public void Tap(string path)
    {
        GameObject target = GameObject.Find(path);
        if (target == null)
        {
            throw new ArgumentException("no active object " + path);
        }
        Tap(target);
    }

    public void Tap(GameObject target)
    {
        PointerInput.Down(target);
        PointerInput.Up(target);
        PointerInput.Click(target);
        EngineHost.RunFrames(1);
    }

    public void Dispose()
    {
        EngineHost.Reset();
        // The Facebook stand-in keeps its session and graph in statics: the next scene starts logged out.
        Facebook.Unity.FB.LogOut();
        Facebook.Unity.FB.Graph = null;
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", null);
        try
        {
            Directory.Delete(Dir, true);
        }
        catch (IOException)
        {
        }
    }
}
