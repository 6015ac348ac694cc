/*
 * Main builds the first scene through Start, then passes each input line to Run until
 * Host.QuitRequested is set or input ends, and saves PlayerPrefs once at the end. Run dispatches
 * on the first word. Commands on a named object go through With, script calls go through Call, and
 * both hand their action to Host.Invoke with the target. Most commands end with one Host.Frame.
 * Drag and wait run their own frames and return early, and wait's frames stop once a quit is
 * requested.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: does the Unity player's part. It builds MainScene, then reads the user's input as
/// commands, one a line, and runs one frame after each, until Application.Quit or the end of the
/// input.
/// </summary>
public static class Player
{
    static readonly Assembly game = typeof(MainScene).Assembly;

    public static void Main()
    {
        Start();
        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // Redirected input is echoed with a prompt so a transcript shows each command beside
            // its output; typed lines already appear on the terminal.
            if (Console.IsInputRedirected)
            {
                Console.WriteLine("> " + line);
            }
            Run(line);
        }
        PlayerPrefs.Save();
    }

    public static void Start()
    {
        Host.BuildScene = Scenes.Build;
        SceneManager.LoadScene("MainScene");
        Host.Frame();
    }

    /// <summary>Runs one command, then one frame (drag and wait run their own frames).</summary>
    public static void Run(string line)
    {
        // Only the first space splits: 'type Name hello world' gives the command 'type' and rest
        // 'Name hello world'. A blank or all-space line gives the command '' and runs just a
        // frame.
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "scene":
                if (Scenes.Table.ContainsKey(rest.Trim()))
                {
                    SceneManager.LoadScene(rest.Trim());
                }
                else
                {
                    Console.WriteLine("No scene named " + rest.Trim());
                }
                break;
            case "call":
                Call(rest);
                break;
            case "press":
                With<Button>(rest, (button, _) =>
                {
                    if (button.interactable)
                    {
                        button.onClick.Invoke();
                    }
                    else
                    {
                        Console.WriteLine(button.name + " is not interactable");
                    }
                });
                break;
            case "type":
                With<TMP_InputField>(rest, (input, text) =>
                {
                    input.Select();
                    input.text = text;
                });
                break;
            case "pick":
                With<TMP_Dropdown>(rest, (dropdown, index) => dropdown.value = int.Parse(index));
                break;
            case "key":
                if (Enum.TryParse(rest.Trim(), out KeyCode key))
                {
                    Host.Key(key);
                }
                else
                {
                    Console.WriteLine("No key named " + rest.Trim());
                }
                break;
            case "drag":
                // Invariant culture makes '1.5' read the same under any locale. Drag returns to
                // skip the trailing frame, since Drag runs its own.
                Drag(float.Parse(rest, CultureInfo.InvariantCulture));
                return;
            case "wait":
                // Seconds become whole frames, rounded up: with a step of 0.25, 'wait 1' runs 4
                // frames and 'wait 0.3' runs ceil(1.2) = 2. A zero or negative time runs none.
                Frames((int)Math.Ceiling(float.Parse(rest, CultureInfo.InvariantCulture) / Host.FrameStep));
                return;
            case "show":
                Show();
                break;
            case "":
                break;
            default:
                Console.WriteLine("Unknown command: " + words[0]);
                break;
        }
        Host.Frame();
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count && !Host.QuitRequested; i++)
        {
            Host.Frame();
        }
    }

    /// <summary>A click on a button wired in the scene: the loaded script's public method runs.</summary>
    static void Call(string rest)
    {
        string[] parts = rest.Split(' ', 2);
        // The last dot splits type from method, so 'Ns.Type.Method' names the type 'Ns.Type'. With
        // no dot, or a dot first, there is no type, and the call is reported as not found.
        int dot = parts[0].LastIndexOf('.');
        Type type = dot > 0 ? game.GetType(parts[0].Substring(0, dot)) : null;
        MonoBehaviour target = type == null ? null : UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(type.IsInstanceOfType);
        // A method matches when it has at least as many parameters as arguments given (zero or
        // one) and every parameter past them has a default. The first such public method wins,
        // inherited ones included.
        MethodInfo method = target?.GetType().GetMethods().FirstOrDefault(m => m.Name == parts[0].Substring(dot + 1)
            && m.GetParameters().Skip(parts.Length - 1).All(p => p.HasDefaultValue) && m.GetParameters().Length >= parts.Length - 1);
        if (method == null)
        {
            Console.WriteLine("No loaded script has " + parts[0]);
            return;
        }
        // Only the first parameter can receive text, and it gets all of it, spaces included:
        // 'LoginManager.ShowPopup errorCredentials' passes 'errorCredentials'. Other types go
        // through Convert.ChangeType, so '3' becomes int 3; the rest take their defaults.
        object[] args = method.GetParameters().Select((p, i) => i < parts.Length - 1
            ? (p.ParameterType == typeof(string) ? parts[1] : Convert.ChangeType(parts[1], p.ParameterType, CultureInfo.InvariantCulture))
            : p.DefaultValue).ToArray();
        Host.Invoke(target, () => method.Invoke(target, args));
    }

    /// <summary>NAME[#N] picks the N-th (from 1) active object named NAME that has a T.</summary>
    static void With<T>(string rest, Action<T, string> act) where T : Component
    {
        string[] parts = rest.Split(' ', 2);
        string[] name = parts[0].Split('#');
        // 'Ok#2' gives the name 'Ok' and n = 2, so Skip(1) takes the second match. The count is
        // over components, not objects: an active Ok with two Buttons supplies both.
        int n = name.Length > 1 ? int.Parse(name[1]) : 1;
        T found = Host.Objects.Where(g => g.name == name[0] && g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).Skip(n - 1).FirstOrDefault();
        if (found == null)
        {
            Console.WriteLine("No active " + parts[0] + " with a " + typeof(T).Name);
            return;
        }
        Host.Invoke(found, () => act(found, parts.Length > 1 ? parts[1] : ""));
    }

    /// <summary>
    /// Presses on the card, moves the pointer to world x in small steps (the card follows while the
    /// engine reports the pointer over it), and lets go.
    /// </summary>
    static void Drag(float x)
    {
        Component card = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(b => b is CardController || b is CardTutorialController);
        if (card == null)
        {
            Console.WriteLine("No card to drag");
            Host.Frame();
            return;
        }
        Vector3 pointer = card.transform.position;
        Host.Mouse(pointer, true);
        Host.Frame();
        // The pointer moves at most 0.25 along x per frame, with y and z kept at the card's. From
        // 0 to 0.6 it goes 0.25, 0.5, 0.6: three frames between the press and release frames. The
        // 0.001 tolerance ends the loop despite float rounding.
        while (Math.Abs(x - pointer.x) > 0.001f)
        {
            pointer.x += Math.Max(-0.25f, Math.Min(0.25f, x - pointer.x));
            Host.Mouse(pointer, true);
            Host.Frame();
        }
        Host.Mouse(pointer, false);
        Host.Frame();
    }

    /// <summary>Each object of the loaded scenes: name, active or not, and the text it shows.</summary>
    static void Show()
    {
        Console.WriteLine("scenes: " + string.Join(", ", Host.LoadedScenes));
        foreach (GameObject root in Host.Objects.Where(g => g.transform.parent == null))
        {
            Show(root, "");
        }
    }

    static void Show(GameObject g, string indent)
    {
        // Each object's line lists, in order, its input texts, dropdown captions, plain texts,
        // slider values and one mark per non-interactable button.
        string text = string.Concat(g.GetComponents<TMP_InputField>().Select(i => " input \"" + i.text + "\"" + (i.isFocused ? " (focused)" : ""))
            .Concat(g.GetComponents<TMP_Dropdown>().Select(d => " dropdown \"" + d.captionText.text + "\""))
            .Concat(g.GetComponents<TMP_Text>().Select(t => " \"" + t.text + "\""))
            .Concat(g.GetComponents<Slider>().Select(s => " slider " + s.value.ToString(CultureInfo.InvariantCulture)))
            .Concat(g.GetComponents<Button>().Where(b => !b.interactable).Select(b => " (not interactable)")));
        Console.WriteLine(indent + g.name + (g.activeSelf ? "" : " [inactive]") + text.Replace("\n", "\\n"));
        foreach (Transform child in g.transform)
        {
            Show(child.gameObject, indent + "  ");
        }
    }
}
