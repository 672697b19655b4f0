// The player example: does the Unity player's part for the scripts. It registers the scenes built
// in code (Scenes.cs), runs the frame loop in real time times --speed, and takes one command a line
// from standard input: scene, click, type, key, select, wait, show.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Multiplier on real time: 2 plays frames twice as fast as real time; zero or below turns pacing
/// off, so Frame never sleeps.
/// </summary>
public class Player
{
    readonly double speed;
    readonly Stopwatch watch = Stopwatch.StartNew();
    /// <summary>
    /// Wall-clock time on watch by which all frames so far should be done. It only adds up, so
    /// after a slow frame the following frames sleep less until the schedule is met again.
    /// </summary>
    double due;

    // speed 0 runs the frames as fast as they go.
    public Player(double speed = 0)
    {
        this.speed = speed;
        Scenes.Register();
    }

    public static void Main(string[] args)
    {
        double speed = 1;
        string scene = null;
        // Every argument except --speed and its value is taken as the scene name, and the last one
        // wins; a --speed with nothing after it makes args[++i] throw.
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--speed") speed = double.Parse(args[++i], CultureInfo.InvariantCulture);
            else scene = args[i];
        }
        var player = new Player(speed);
        player.Start(scene);

        // A background thread reads standard input so the main thread can keep running frames
        // while no command is waiting. CompleteAdding at end of input is what lets the loop below
        // finish.
        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        // IsCompleted turns true only once input has ended and every queued line has been taken,
        // so every command still runs; an exception from Execute ends the loop.
        while (!lines.IsCompleted)
        {
            if (lines.TryTake(out string line)) player.Execute(line);
            else player.Frame();
        }
    }

    public void Start(string scene = null)
    {
        // With no scene named, index 0 of the scene table (wait_room) is loaded; an unknown name
        // gives Scenes.Index -1.
        Engine.LoadSceneNow(scene == null ? 0 : Scenes.Index(scene));
        Frame();
    }

    public void Frame()
    {
        Engine.Step();
        if (speed <= 0) return;
        // For example, if Engine.step were 0.02 seconds and speed 2, each frame moves due on by
        // 0.01 s, and the thread sleeps whatever part of that the frame did not use.
        due += Engine.step / speed;
        double ahead = due - watch.Elapsed.TotalSeconds;
        if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
    }

    public void Execute(string line)
    {
        int hash = line.IndexOf('#');
        // Text from '#' on is ignored, and the split stops at three parts so the last one keeps
        // its spaces: "click ok 120 40 # go" gives click, ok and "120 40".
        string[] words = (hash >= 0 ? line.Substring(0, hash) : line).Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string argument = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "scene":
                SceneManager.LoadScene(argument);
                Frame();
                break;
            case "click":
                // The optional position is two numbers in the third part, and at[1] throws if only
                // one is given. Without a position, x stays null and the mouse is not moved.
                string[] at = words.Length > 2 ? words[2].Split(' ') : null;
                Click(argument, at == null ? (float?)null : float.Parse(at[0], CultureInfo.InvariantCulture), at == null ? 0 : float.Parse(at[1], CultureInfo.InvariantCulture));
                break;
            case "type":
                Type(argument, words.Length > 2 ? words[2] : "");
                break;
            case "key":
                Key(Enum.Parse<KeyCode>(argument, true));
                break;
            case "select":
                Select(argument, int.Parse(words[2]));
                break;
            case "wait":
                Wait(float.Parse(argument, CultureInfo.InvariantCulture));
                break;
            case "show":
                foreach (string shown in Show()) Engine.Output(shown);
                Frame();
                break;
            default:
                Engine.Output("unknown command: " + words[0]);
                break;
        }
    }

    // The active object of that name (a clone answers to its original's); the newest where several have it.
    public static GameObject Find(string name) =>
        SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(All).LastOrDefault(go => go.activeInHierarchy && (go.name == name || go.name == name + "(Clone)"));

    /// <summary>
    /// Walks depth-first, each object before its children and the children in transform order; Find
    /// relies on this order when it takes the last match.
    /// </summary>
    static IEnumerable<GameObject> All(GameObject go) =>
        new[] { go }.Concat(go.transform.Cast<Transform>().SelectMany(t => All(t.gameObject)));

    static IEnumerable<GameObject> Ancestry(GameObject go)
    {
        for (Transform t = go.transform; t != null; t = t.parent) yield return t.gameObject;
    }

    // Clicks where a user could click; says why not otherwise. Returns whether it clicked.
    public bool Click(string name, float? x = null, float y = 0)
    {
        if (x.HasValue) Input.SetMousePosition(x.Value, y);
        GameObject go = Find(name);
        Selectable target = go == null ? null : go.GetComponent<Selectable>();
        // Collects the CanvasGroups on the object and on every ancestor. One anywhere up the chain
        // that is not interactable, or that does not block raycasts, refuses the click.
        List<CanvasGroup> groups = go == null ? new List<CanvasGroup>() : Ancestry(go).Select(g => g.GetComponent<CanvasGroup>()).Where(g => g != null).ToList();
        string refusal = target == null ? "no active button or toggle of that name"
            : !target.interactable ? "not interactable"
            : groups.Any(g => !g.interactable) ? "under a CanvasGroup that is not interactable"
            : groups.Any(g => !g.blocksRaycasts) ? "under a CanvasGroup that does not block raycasts"
            : null;
        if (refusal != null)
        {
            Engine.Output("click " + name + " refused: " + refusal);
        }
        else
        {
            try
            {
                // A Toggle is flipped; every other Selectable is cast to Button. So a Selectable
                // that is not a Button throws here and, like a listener's exception, is written
                // out instead of stopping the player.
                if (target is Toggle toggle) toggle.isOn = !toggle.isOn;
                else ((Button)target).onClick.Invoke();
            }
            catch (Exception e)
            {
                Engine.Output(e.GetType().Name + ": " + e.Message);
            }
        }
        Frame();
        return refusal == null;
    }

    public void Type(string name, string text)
    {
        GameObject go = Find(name);
        TMP_InputField field = go == null ? null : go.GetComponent<TMP_InputField>();
        if (field == null)
        {
            Engine.Output("type " + name + " refused: no active input field of that name");
            Frame();
            return;
        }
        field.ActivateInputField();
        // Each character gets its own Input.Press and frame, so typing "abc" takes three frames;
        // empty text only activates the field.
        foreach (char c in text)
        {
            Input.Press(c);
            Frame();
        }
    }

    public void Key(KeyCode key)
    {
        // Space types ' ' and Alpha0 to Alpha9 type their digit: Alpha7 gives '0' + 7 = '7'. Any
        // other key types '\0'.
        char typed = key == KeyCode.Space ? ' ' : key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9 ? (char)('0' + (key - KeyCode.Alpha0)) : '\0';
        Input.Press(key, typed);
        Frame();
    }

    public void Select(string name, int index)
    {
        TMP_Dropdown dropdown = Find(name)?.GetComponent<TMP_Dropdown>();
        if (dropdown == null) Engine.Output("select " + name + " refused: no active dropdown of that name");
        else dropdown.value = index;
        Frame();
    }

    public void Wait(float seconds)
    {
        // Runs at least one frame. Math.Round rounds halves to even, so with a step of 0.02 s a
        // wait of 0.05 s is 2.5 frames and runs 2.
        int frames = Math.Max(1, (int)Math.Round(seconds / Engine.step));
        for (int i = 0; i < frames; i++) Frame();
    }

    // Each active, visible object's text, input text and sprite name.
    public List<string> Show()
    {
        var shown = new List<string>();
        foreach (GameObject go in SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(All))
        {
            if (!go.activeInHierarchy || Ancestry(go).Any(g => g.GetComponent<CanvasGroup>() is CanvasGroup group && group.alpha <= 0)) continue;
            TMP_InputField field = go.GetComponent<TMP_InputField>();
            TMP_Text label = go.GetComponent<TMP_Text>();
            Image image = go.GetComponent<Image>();
            if (field != null) shown.Add(go.name + " [input]: " + field.text);
            else if (label != null && label.text.Length > 0 && !(go.transform.parent?.GetComponent<TMP_InputField>() is TMP_InputField)) shown.Add(go.name + ": " + label.text);
            // This check is separate from the text checks, so one object can give both a text line
            // and a sprite line.
            if (image != null && image.sprite != null) shown.Add(go.name + " [sprite]: " + image.sprite.name);
        }
        return shown;
    }
}
