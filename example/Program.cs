// The start: does the engine's part for this game and no more. It starts the game's server
// stand-in on this machine, points the settings at it, loads the first scene and runs the engine
// loop, reading typed lines from standard input as the input the engine would deliver:
//   frames N                  run N frames
//   press Type.Method [arg]   what a button's on-click target does: call that public method of the
//                             scene's component (a GameObject argument is an object's path)
//   press /path Type.Method [arg]   the same on that object's component
//   tap /path/to/object       a finger's tap on that object (pointer down, up and click)
//   key Escape                a key press
//   pause / resume            the application is paused / resumed
//   show                      print every active Text of the scene (the screen)
//   quit                      pause (which saves), then exit
// A path is "/Root/Child" from a root, or "Name/Child" from an object of that name anywhere;
// "Name[N]" is the Nth (from 1) of the siblings of that name, as `show` prints them.
using System;
using System.Collections.Generic;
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
            // In this run's data folder: each device (a start with its own folder) has its own.
            string config = Path.Combine(Application.persistentDataPath, "remote-config.json");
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
                    if (words[1].Contains("/") && words.Length > 2)
                    {
                        string[] call = words[2].Split(new[] { ' ' }, 2);
                        Press(words[1], call[0], call.Length > 1 ? call[1] : null);
                    }
                    else
                    {
                        Press(null, words[1], words.Length > 2 ? words[2] : null);
                    }
                    EngineHost.RunFrames(1);
                    break;
                case "tap":
                    var target = Find(words[1], false);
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

    // On the object at path (inactive too), else on the scene's first such component.
    static void Press(string path, string target, string arg)
    {
        string[] parts = target.Split('.');
        var objects = path == null
            ? EngineHost.SceneObjects().OrderByDescending(go => go.activeInHierarchy)
            : new[] { Find(path, true) }.Where(go => go != null);
        var component = objects
            .SelectMany(go => go.GetComponents<MonoBehaviour>())
            .FirstOrDefault(c => c != null && c.GetType().Name == parts[0]);
        if (component == null)
        {
            Console.WriteLine("no " + parts[0] + (path != null ? " on " + path : " in the scene"));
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
            return Find(arg, true);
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
        List<Transform> same = SameNamed(t);
        string name = same.Count > 1 ? t.name + "[" + (same.IndexOf(t) + 1) + "]" : t.name;
        return t.parent == null ? name : PathOf(t.parent) + "/" + name;
    }

    /// <summary>
    /// The object at the path; an inactive one only when asked for, as a persistent call's
    /// reference finds it.
    /// </summary>
    static GameObject Find(string path, bool inactiveToo)
    {
        IEnumerable<Transform> found = EngineHost.SceneObjects().Select(go => go.transform)
            .Where(t => !path.StartsWith("/") || t.parent == null);
        string[] parts = path.TrimStart('/').Split('/');
        for (int i = 0; i < parts.Length; i++)
        {
            if (i > 0)
            {
                found = found.SelectMany(t => Enumerable.Range(0, t.childCount).Select(t.GetChild));
            }
            string part = parts[i];
            int bracket = part.EndsWith("]") ? part.LastIndexOf('[') : -1;
            string name = bracket < 0 ? part : part.Substring(0, bracket);
            int place = bracket < 0 ? 0 : int.Parse(part.Substring(bracket + 1, part.Length - bracket - 2));
            found = found.Where(t => t.name == name && (place == 0 || SameNamed(t).IndexOf(t) == place - 1)).ToList();
        }
        return found.Select(t => t.gameObject).FirstOrDefault(go => inactiveToo || go.activeInHierarchy);
    }

    // The object and its siblings of the same name, in their order.
    static List<Transform> SameNamed(Transform t)
    {
        IEnumerable<Transform> siblings = t.parent == null
            ? EngineHost.SceneObjects().Select(go => go.transform).Where(s => s.parent == null)
            : Enumerable.Range(0, t.parent.childCount).Select(t.parent.GetChild);
        return siblings.Where(s => s.name == t.name).ToList();
    }
}
