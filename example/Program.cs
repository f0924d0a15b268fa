using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part: loads the main menu, runs frames at about 60 a second and turns typed
/// lines into input, one command a line.
/// </summary>
public static class Program
{
    const float FrameTime = 1f / 60f;

    /// <summary>False in tests: frames then run as fast as they can.</summary>
    public static bool RealTime = true;

    public static void Main()
    {
        Start();
        string line;
        while (!Application.isQuitting && (line = Console.ReadLine()) != null)
        {
            try { Execute(line); }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidOperationException || e is IndexOutOfRangeException)
            {
                Console.WriteLine($"? {e.Message}");
            }
            Run(FrameTime);
        }
    }

    public static void Start()
    {
        Scenes.Register();
        Engine.Reset();
        Engine.LoadNow("MainMenu");
        Run(FrameTime);
    }

    public static void Run(float seconds)
    {
        for (float t = 0; t < seconds - 1e-4f && !Application.isQuitting; t += FrameTime)
        {
            Engine.Frame(FrameTime);
            if (RealTime) Thread.Sleep(TimeSpan.FromSeconds(FrameTime));
        }
    }

    static GameObject Find(string name) => GameObject.Find(name) ?? throw new ArgumentException($"no active object named {name}");

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    public static void Execute(string line)
    {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return;
        string rest = line.Trim().Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "click":
                Find(rest).GetComponent<Button>().onClick.Invoke();
                break;
            case "type":
                Find(words[1]).GetComponent<TMP_InputField>().text = words.Length > 2 ? words[2] : "";
                break;
            case "key":
                Input.Press(Enum.Parse<KeyCode>(rest));
                break;
            case "hold":
                Input.Hold(Enum.Parse<KeyCode>(rest));
                break;
            case "release":
                Input.Release(Enum.Parse<KeyCode>(rest));
                break;
            case "mouse":
                if (rest == "down") Input.Hold(KeyCode.Mouse0);
                else Input.Release(KeyCode.Mouse0);
                break;
            case "scroll":
                Input.SetAxis("Mouse ScrollWheel", Number(rest), true);
                break;
            case "aim":
                var camera = Find("PlayerCamera").transform;
                camera.rotation = Quaternion.LookRotation(Find(rest).transform.position - camera.position);
                break;
            case "collide":
                var parts = rest.Split(' ');
                Physics.ReportCollision(Find(parts[0]).GetComponent<Collider>(), Find(parts[1]).GetComponent<Collider>(), Number(parts[2]));
                break;
            case "move":
                var p = rest.Split(' ');
                var body = Find(p[0]);
                body.transform.position = new Vector3(Number(p[1]), Number(p[2]), Number(p[3]));
                break;
            case "wait":
                Run(Number(rest));
                break;
            case "show":
                Console.Write(Show());
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                throw new ArgumentException($"unknown command {words[0]}");
        }
    }

    /// <summary>What is on the screen: the active panels and their texts.</summary>
    public static string Show()
    {
        var lines = new System.Collections.Generic.List<string> { $"== {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}" };
        foreach (var go in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Select(b => b.gameObject).Distinct())
        {
            if (go.name.EndsWith("Panel")) lines.Add($"[{go.name}]");
            if (go.GetComponent<TMP_Text>() is TMP_Text t && t.text != "") lines.Add($"  {go.name}: {t.text}");
            if (go.GetComponent<TMP_InputField>() is TMP_InputField f) lines.Add($"  {go.name}: \"{f.text}\"");
            if (go.GetComponent<Slider>() is Slider s) lines.Add($"  {go.name}: {s.value:P0}");
            if (go.GetComponent<Button>() != null) lines.Add($"  ({go.name})");
        }
        return string.Join(Environment.NewLine, lines) + Environment.NewLine;
    }
}
