using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part: registers the scenes and prefabs, names the layers, connects one
/// gamepad, runs frames of 1/60 s and plays the input commands.
/// </summary>
public class Host
{
    /// <summary>A name with none of the markers the game looks for, so it picks its default profile.</summary>
    public const string GamepadName = "Wireless Gamepad";

    private static readonly Dictionary<string, int> ButtonIndices = new Dictionary<string, int>
    {
        { "A", 0 }, { "B", 1 }, { "X", 2 }, { "Y", 3 }, { "LB", 4 }, { "RB", 5 }, { "Back", 8 }, { "Start", 9 },
    };

    private readonly TextWriter _output;
    private bool _quit;

    public Host(string dataFolder, TextWriter output)
    {
        _output = output;
        EngineHost.Reset(dataFolder);
        EngineHost.Log = output;
        // The same random numbers on every run, so a run repeats.
        UnityEngine.Random.InitState(1);
        EngineHost.SetLayerName(Layers.Positive, "Positive");
        EngineHost.SetLayerName(Layers.Negative, "Negative");
        EngineHost.SetLayerName(Layers.Dummies, "Dummies");
        Physics.IgnoreLayerCollision(Layers.Positive, Layers.Negative);
        EngineHost.SetJoystickNames(GamepadName);
        RootScenes.Register();
        MenuScene.Register();
        LevelScenes.Register();
    }

    public bool Stopped => _quit || EngineHost.QuitRequested;

    public void Start(string firstScene) => EngineHost.LoadScene(firstScene);

    public void RunSeconds(float seconds)
    {
        int frames = Math.Max(1, (int)Math.Round(seconds / EngineHost.FrameTime));
        for (int i = 0; i < frames && !Stopped; i++) EngineHost.RunFrame();
    }

    /// <summary>Plays each line of a script of commands.</summary>
    public void Run(string script)
    {
        foreach (string line in script.Split('\n'))
        {
            if (Stopped) return;
            Execute(line);
        }
    }

    /// <summary>
    /// wait S | press BUTTON | hold BUTTON S | stick left|right X Y S | key KEYCODE | screen | quit;
    /// lines starting with # are comments.
    /// </summary>
    public void Execute(string line)
    {
        string[] words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return;
        try
        {
            switch (words[0])
            {
                case "wait":
                    RunSeconds(Number(words[1]));
                    break;
                case "press":
                    Hold(words[1], EngineHost.FrameTime);
                    break;
                case "hold":
                    Hold(words[1], Number(words[2]));
                    break;
                case "stick":
                    Stick(words[1], Number(words[2]), Number(words[3]), Number(words[4]));
                    break;
                case "key":
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1], true);
                    EngineHost.SetKey(key, true);
                    RunSeconds(EngineHost.FrameTime);
                    EngineHost.SetKey(key, false);
                    RunSeconds(EngineHost.FrameTime);
                    break;
                case "screen":
                    _output.Write(Screen());
                    break;
                case "quit":
                    _quit = true;
                    break;
                default:
                    _output.WriteLine("Unknown command: " + line.Trim());
                    break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is KeyNotFoundException)
        {
            _output.WriteLine("Can't read command: " + line.Trim());
        }
    }

    private static float Number(string word) => float.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);

    /// <summary>Holds the button for the time given, then releases it for a frame.</summary>
    private void Hold(string button, float seconds)
    {
        SetButton(button, true);
        RunSeconds(seconds);
        SetButton(button, false);
        RunSeconds(EngineHost.FrameTime);
    }

    /// <summary>The D-pad is on analog 4 (up negative) and 5 (right negative); the rest are buttons.</summary>
    private static void SetButton(string button, bool down)
    {
        switch (button)
        {
            case "DPadUp": EngineHost.SetAxis("joystick 1 analog 4", down ? -1f : 0f); break;
            case "DPadDown": EngineHost.SetAxis("joystick 1 analog 4", down ? 1f : 0f); break;
            case "DPadRight": EngineHost.SetAxis("joystick 1 analog 5", down ? -1f : 0f); break;
            case "DPadLeft": EngineHost.SetAxis("joystick 1 analog 5", down ? 1f : 0f); break;
            default: EngineHost.SetKey(KeyCode.Joystick1Button0 + ButtonIndices[button], down); break;
        }
    }

    /// <summary>Y is up positive; the pad reports up as negative on its vertical axes.</summary>
    private void Stick(string stick, float x, float y, float seconds)
    {
        int horizontal = stick == "left" ? 0 : stick == "right" ? 2 : throw new ArgumentException(stick);
        EngineHost.SetAxis("joystick 1 analog " + horizontal, x);
        EngineHost.SetAxis("joystick 1 analog " + (horizontal + 1), -y);
        RunSeconds(seconds);
        EngineHost.SetAxis("joystick 1 analog " + horizontal, 0f);
        EngineHost.SetAxis("joystick 1 analog " + (horizontal + 1), 0f);
        RunSeconds(EngineHost.FrameTime);
    }

    /// <summary>What the player would see, as text.</summary>
    public string Screen()
    {
        var sb = new StringBuilder();
        sb.AppendLine("scenes: " + string.Join(", ", EngineHost.LoadedScenes));
        Image cover = Wiper.Instance?.transform.Find("wipe")?.GetComponent<Image>();
        if (cover != null && cover.color.a >= 1f) sb.AppendLine("view: covered");
        GameMenu menu = GameMenu.Instance;
        if (menu != null && menu.IsShowing) sb.AppendLine("page: " + menu.CurrentPageID);
        if (menu != null && menu.IsShowingDialog) sb.AppendLine("dialog: " + Flat(menu.Dialog.transform.Find("box/message").GetComponent<Text>().text));
        foreach (Transform root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)) Describe(root, sb);
        Level level = Level.Instance;
        if (level != null && level.Statistics != null)
        {
            LevelStatistics s = level.Statistics;
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "level: {0} ({1}-{2}), {3}", level.LevelName,
                Game.Instance.GetChapterName(level.ChapterIndex), level.ChapterLevelIndex + 1, level.State));
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "statistics: time {0:0.00} s, actions {1} / {2}, deaths {3} (out of bounds {4}, laser {5}), rift crossings {6}, boosts {7}, speedrun {8:0.00} s",
                s.PlayTime, s.NumTerminalActivations, Game.Instance.GetLevelRequiredActions(level.LevelIndex), s.NumDeaths,
                s.NumOutOfBoundsDeaths, s.NumLaserDeaths, s.NumRiftCrossings, s.NumBoosts, Level.SpeedrunTime));
        }
        Player player = Player.Instance;
        if (player != null)
        {
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "player: {0}, {1}, at {2}, tile {3}, looking {4}, camera {5}", player.LifeState,
                DimensionUtils.GetDimension(player), player.transform.position, player.CurrentTile != null ? player.CurrentTile.name : "none",
                player.Eyes.forward, DimensionUtils.GetDimension(Camera.main)));
        }
        foreach (Rigidbody body in UnityEngine.Object.FindObjectsOfType<Rigidbody>().Where(b => b.GetComponent<Player>() == null))
        {
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "body: {0} at {1}, turned {2}", body.name, body.position, body.rotation.eulerAngles));
        }
        return sb.ToString();
    }

    /// <summary>One line, without the rich-text tags a text may hold (the player sees them applied).</summary>
    private static string Flat(string text) => Regex.Replace(text.Replace("\n", " "), "</?(b|i|size|color)(=[^>]*)?>", string.Empty);

    /// <summary>Visible texts in hierarchy order; a control's texts share one line with its state.</summary>
    private static void Describe(Transform t, StringBuilder sb)
    {
        GameObject go = t.gameObject;
        if (!go.activeInHierarchy) return;
        CanvasGroup group = go.GetComponent<CanvasGroup>();
        if (group != null && group.alpha <= 0f) return;
        // The level select's conveyer shows one chapter's grid; the others take no input and are slid out of view.
        if (group != null && !group.interactable && t.parent != null && t.parent.GetComponent<ToggleGroup>() != null) return;
        Selectable control = go.GetComponent<Selectable>();
        if (control != null)
        {
            string texts = string.Join("  ", go.GetComponentsInChildren<Text>().Where(x => x.enabled && x.text != string.Empty).Select(x => Flat(x.text)));
            if (texts == string.Empty) return;
            bool selected = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == go;
            string state = control is Toggle toggle ? (toggle.isOn ? "[x] " : "[ ] ") : string.Empty;
            sb.AppendLine((selected ? "> " : "  ") + state + texts + (control.IsInteractable() ? string.Empty : " (locked)"));
            return;
        }
        Text text = go.GetComponent<Text>();
        if (text != null && text.enabled && text.text != string.Empty) sb.AppendLine("  " + Flat(text.text));
        foreach (Transform child in t) Describe(child, sb);
    }
}

/// <summary>The layer numbers the host gives the names the game looks up.</summary>
public static class Layers
{
    public const int Default = 0;
    public const int Positive = 8;
    public const int Negative = 9;
    public const int Dummies = 10;
}
