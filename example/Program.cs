// The start: does the engine's part for this game and no more. It starts the game's server
// stand-in on this machine, points the settings at it, loads the first scene and runs the engine
// loop, reading typed lines from standard input as the input the engine would deliver:
//   frames N                  run N frames
//   press Type.Method [arg]   what a button's on-click target does: call that public method of the
//                             scene's component
//   tap /path/to/object       a finger's tap on that object (pointer down, up and click)
//   key Escape                a key press
//   pause / resume            the application is paused / resumed
//   show                      print every active Text of the scene (the screen)
//   quit                      pause (which saves), then exit
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    static int Main(string[] args)
    {
        var server = new GameServer.CloudServer(0);
        server.Start();
        // The settings as a previous run's remote config left them in the game's cache, and as this
        // run's remote config gives them.
        string settings = "{\"CloudSyncUrl\":\"" + server.Url + "\",\"TimeServiceUrl\":\"" + server.Url + "time\"}";
        new StringCache().Cache("Settings", settings);
        if (Environment.GetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE") == null)
        {
            string config = Path.Combine(Path.GetTempPath(), "game-remote-config.json");
            File.WriteAllText(config, "{\"settings\":{\"Settings\":" + settings + "}}");
            Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE", config);
        }

        // The engine finds the game's components by name in the loaded assemblies.
        typeof(GameManager).Assembly.GetTypes();
        EngineHost.RealTime = true;
        EngineHost.LoadScene(args.Contains("AdTest") ? "AdTest" : "Loading");
        EngineHost.RunFrames(1);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            switch (words[0])
            {
                case "frames":
                    EngineHost.RunFrames(int.Parse(words[1]));
                    break;
                case "press":
                    Press(words[1], words.Length > 2 ? words[2] : null);
                    EngineHost.RunFrames(1);
                    break;
                case "tap":
                    var target = GameObject.Find(words[1]);
                    if (target == null)
                    {
                        Console.WriteLine("no active object " + words[1]);
                        break;
                    }
                    UnityEngine.EventSystems.PointerInput.Down(target);
                    UnityEngine.EventSystems.PointerInput.Up(target);
                    UnityEngine.EventSystems.PointerInput.Click(target);
                    EngineHost.RunFrames(1);
                    break;
                case "key":
                    EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                    EngineHost.RunFrames(1);
                    break;
                case "pause":
                    EngineHost.Pause(true);
                    break;
                case "resume":
                    EngineHost.Pause(false);
                    EngineHost.RunFrames(1);
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    EngineHost.Pause(true);
                    EngineHost.Quit();
                    server.Stop();
                    return 0;
                default:
                    Console.WriteLine("unknown input: " + line);
                    break;
            }
            if (EngineHost.QuitRequested)
            {
                break;
            }
        }
        EngineHost.Pause(true);
        EngineHost.Quit();
        server.Stop();
        return 0;
    }

    static void Press(string target, string arg)
    {
        string[] parts = target.Split('.');
        var component = EngineHost.SceneObjects()
            .OrderByDescending(go => go.activeInHierarchy)
            .SelectMany(go => go.GetComponents<MonoBehaviour>())
            .FirstOrDefault(c => c != null && c.GetType().Name == parts[0]);
        if (component == null)
        {
            Console.WriteLine("no " + parts[0] + " in the scene");
            return;
        }
        MethodInfo method = component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == parts[1] && m.GetParameters().Length == (arg == null ? 0 : 1));
        if (method == null)
        {
            Console.WriteLine("no public " + target + (arg == null ? "()" : "(arg)"));
            return;
        }
        object[] values = arg == null ? new object[0] : new[] { Convert(arg, method.GetParameters()[0].ParameterType) };
        try
        {
            method.Invoke(component, values);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException);
        }
    }

    static object Convert(string arg, Type type)
    {
        if (type.IsEnum)
        {
            return Enum.Parse(type, arg);
        }
        if (typeof(GameObject).IsAssignableFrom(type))
        {
            return GameObject.Find(arg);
        }
        return System.Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    static void Show()
    {
        foreach (var go in EngineHost.SceneObjects().Where(go => go.activeInHierarchy))
        {
            foreach (var text in go.GetComponents<Text>().Where(t => t.enabled && !string.IsNullOrEmpty(t.text)))
            {
                Console.WriteLine(PathOf(go.transform) + ": " + text.text);
            }
        }
    }

    static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }
}
