// The engine stand-in's entry points for the program that hosts the game (the engine's own part):
// register scene builders and prefabs, set layer names, input and the data folder, load the first
// scene and run frames.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class EngineHost
    {
        public const float FrameTime = 1f / 60f;

        /// <summary>Set when the game asks to quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Where the log and the achievements screen are written.</summary>
        public static TextWriter Log { get; set; } = Console.Out;

        /// <summary>The names of the clips played at a point since the last reset.</summary>
        public static List<string> PlayedClips { get; } = new List<string>();

        /// <summary>The scenes loaded since the last non-additive load, that one first.</summary>
        public static IReadOnlyList<string> LoadedScenes => Runtime.LoadedScenes;

        internal static void Write(string line) => Log.WriteLine(line);

        /// <summary>Destroys every object and forgets scenes, prefabs, input, layers and time.</summary>
        public static void Reset(string dataFolder)
        {
            Runtime.Reset();
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            Screen.Reset();
            EventSystems.EventSystem.Reset();
            GooglePlayGames.PlayGamesPlatform.Reset();
            Array.Clear(LayerMask.Names, 0, LayerMask.Names.Length);
            LayerMask.Names[0] = "Default";
            Application.persistentDataPath = dataFolder;
            PlayerPrefs.Reset();
            AudioListener.volume = 1f;
            QuitRequested = false;
            PlayedClips.Clear();
        }

        public static void RegisterScene(string name, Action build) => Runtime.Scenes[name] = build;

        /// <summary>The builder runs on the first load of the prefab; its objects stay out of every scene.</summary>
        public static void RegisterPrefab(string name, Func<GameObject> build) => Runtime.PrefabBuilders[name] = build;

        public static void SetLayerName(int layer, string name) => LayerMask.Names[layer] = name;

        public static void LoadScene(string name)
        {
            Application.LoadLevel(name);
            Runtime.EndOfFrame();
        }

        public static void RunFrame() => Runtime.RunFrame(FrameTime);

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) Input.HeldKeys.Add(key);
            else Input.HeldKeys.Remove(key);
        }

        public static void SetAxis(string axisName, float value) => Input.Axes[axisName] = value;

        public static void SetJoystickNames(params string[] names) => Input.JoystickNames = names;
    }
}
