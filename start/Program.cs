/*
 * Starts the scene named by the first argument and then plays it live. A background thread queues
 * each line of standard input, and the main loop runs every queued line through Command before
 * calling Host.Frame with the real time since the previous frame. Command turns a line into key
 * presses, clicks, dropdown picks, waits on the loop's own clock, or a dump of the scene made by
 * Show and Format. A "quit", whether typed or produced at the end of input, sends
 * OnApplicationQuit and ends Main.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// Does the part of Unity that the scripts need: builds a scene (menu, main or video), runs the frame
/// loop at real pace and carries out the commands typed on standard input.
/// </summary>
public static class Program
{
    private const string Usage = "Commands: key KEY (Space, G, H, J), click BUTTON-OR-METHOD, pick DROPDOWN INDEX, wait SECONDS, show, quit";

    public static void Main(string[] args)
    {
        string scene = args.Length > 0 ? args[0] : "menu";
        if (args.Length > 1)
        {
            // This is stored before the scene is built, so the value is already in PlayerPrefs
            // when the first frame runs the scripts' Start.
            PlayerPrefs.SetInt("ModelSelected", int.Parse(args[1]));
        }
        switch (scene)
        {
            case "menu":
                Scenes.Menu();
                break;
            case "main":
            case "video":
                Scenes.MainScene(scene == "video");
                break;
            default:
                System.Console.WriteLine("Usage: Start menu|main|video [ModelSelected]");
                return;
        }
        System.Console.WriteLine("Scene " + scene + ". " + Usage);

        ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
        // ReadLine blocks, so it runs on its own thread and frames keep coming while no input
        // arrives. As a background thread, it does not keep the process alive once Main returns.
        new Thread(() =>
        {
            for (string line; (line = System.Console.ReadLine()) != null;)
            {
                commands.Enqueue(line);
            }
            // Making the end of input a quit means the scripts still get OnApplicationQuit when
            // piped input runs out.
            commands.Enqueue("quit");
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (true)
        {
            // Every queued command runs before the next frame. A quit returns at once and drops
            // any later lines.
            while (commands.TryDequeue(out string line))
            {
                if (!Command(line))
                {
                    return;
                }
            }
            double now = clock.Elapsed.TotalSeconds;
            // The frame's time is real elapsed time: frames at 1.000 s and 1.025 s give 0.025. The
            // first frame gets the time since the stopwatch started.
            Host.Frame((float)(now - last));
            last = now;
            Thread.Sleep(20);
        }
    }

    /// <summary>
    /// Carries out one command; false once the player quits.
    /// </summary>
    private static bool Command(string line)
    {
        // Extra spaces give no empty words. A blank line gives no words at all, so its first word
        // is null and the line is ignored.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words.FirstOrDefault())
            {
                case "key":
                    // Case is ignored, so "space" works. An unknown name throws ArgumentException,
                    // which is reported below. The key counts only during the next frame.
                    Host.PressKey(Enum.Parse<KeyCode>(words[1], true));
                    break;
                case "click":
                    Click(words[1]);
                    break;
                case "pick":
                    Host.Find(words[1]).GetComponent<Dropdown>().value = int.Parse(words[2]);
                    break;
                case "wait":
                    // The invariant culture makes "0.5" parse the same everywhere. Host.Run moves
                    // the loop's own clock in frames of at most 0.1 s without waiting in real
                    // time, so "wait 1" runs ten timed frames at once.
                    Host.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "show":
                    Show();
                    break;
                case "quit":
                    Host.Quit();
                    return false;
                case null:
                    break;
                default:
                    System.Console.WriteLine("Unknown command: " + line + ". " + Usage);
                    break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is ArgumentException || e is FormatException || e is NullReferenceException)
        {
            // The filter covers missing words, unknown key names, bad numbers, and names that find
            // no object or component. The command is skipped and the loop goes on.
            System.Console.WriteLine("Cannot do '" + line + "': " + e.Message);
        }
        return true;
    }

    /// <summary>
    /// Clicks the button of that name, or calls the public method of that name as a button would.
    /// </summary>
    private static void Click(string name)
    {
        Button button = Host.Find(name)?.GetComponent<Button>();
        if (button != null)
        {
            button.onClick.Invoke();
            return;
        }
        // Searches every object in Host.Objects, inactive ones included, in scene order. It takes
        // the first component whose type has a public parameterless method of that name returning
        // void.
        MonoBehaviour owner = Host.Objects.SelectMany(o => o.GetComponents<MonoBehaviour>())
            .FirstOrDefault(b => b.GetType().GetMethod(name, Type.EmptyTypes)?.ReturnType == typeof(void));
        if (owner == null)
        {
            System.Console.WriteLine("No button or method " + name);
            return;
        }
        owner.GetType().GetMethod(name, Type.EmptyTypes).Invoke(owner, null);
    }

    private static void Show()
    {
        foreach (GameObject gameObject in Host.Objects)
        {
            // Objects are marked inactive by activeSelf only, so a child of an inactive parent
            // shows no mark.
            System.Console.WriteLine(gameObject.name + (gameObject.activeSelf ? "" : " (inactive)") + " position " + gameObject.transform.position + " rotation " + gameObject.transform.rotation);
            foreach (Component component in gameObject.GetComponents<Component>().Where(c => !(c is Transform)))
            {
                System.Console.WriteLine("  " + component.GetType().Name + (component is Behaviour behaviour && !behaviour.enabled ? " (disabled)" : ""));
                // Only public instance fields are listed; properties such as enabled appear only
                // through the disabled mark.
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    System.Console.WriteLine("    " + field.Name + " = " + Format(field.GetValue(component)));
                }
            }
        }
    }

    private static string Format(object value)
    {
        // The string case must stay ahead of IEnumerable, or text would print as a list of
        // characters. Newlines are escaped so each field stays on one line, and numbers use the
        // invariant culture, so decimals print with a point.
        switch (value)
        {
            case null:
                return "null";
            case string text:
                return "\"" + text.Replace("\n", "\\n") + "\"";
            case VolumeProfile profile:
                return string.Join("; ", profile.components.Select(c => c.GetType().Name + ": " + string.Join(", ", c.GetType().GetFields().Select(f => f.Name + " " + Format(f.GetValue(c))))));
            case TerrainData data:
                return "layers " + Format(data.terrainLayers) + ", trees " + Format(data.treeInstances.Select(t => t.prototypeIndex + " at " + t.position));
            case IEnumerable items:
                return "[" + string.Join(", ", items.Cast<object>().Select(Format)) + "]";
            case IFormattable formattable:
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            default:
                return value.ToString();
        }
    }
}
