using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small helpers the scene and prefab builders share. Missing art is blank: sounds are silent
/// clips of a length, sprites are left empty.
/// </summary>
public static class Build
{
    public static GameObject Node(string name, Transform parent = null, int layer = Layers.Default)
    {
        var go = new GameObject(name) { layer = layer };
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static GameObject Ui(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>Adds a component and sets its fields before the object wakes.</summary>
    public static T With<T>(this GameObject go, Action<T> setup = null) where T : Component
    {
        T component = go.AddComponent<T>();
        setup?.Invoke(component);
        return component;
    }

    public static Text Text(string name, Transform parent, string content)
    {
        Text text = Ui(name, parent).AddComponent<Text>();
        text.text = content;
        return text;
    }

    /// <summary>A text that shows the string of the key in the chosen language.</summary>
    public static Text Label(string name, Transform parent, string key)
    {
        Text text = Text(name, parent, string.Empty);
        text.gameObject.AddComponent<LocalizedText>().LocalizationKey = key;
        return text;
    }

    public static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 1000f), 1, 1000, false);

    public static AnimationClip Anim(string name, float length, bool loop = false) =>
        new AnimationClip { name = name, length = length, wrapMode = loop ? WrapMode.Loop : WrapMode.Once };

    /// <summary>An animation holding the clips as states of the same names, the first one the default.</summary>
    public static Animation Animation(GameObject go, params AnimationClip[] clips)
    {
        Animation animation = go.AddComponent<Animation>();
        foreach (AnimationClip clip in clips) animation.AddClip(clip, clip.name);
        animation.clip = clips.FirstOrDefault();
        return animation;
    }
}
