/*
 * Holds the selectable positive/negative color pairs and exposes the one picked by the video
 * config, acting as a first-come singleton. Enabling or disabling it turns every ColorRamp beneath
 * it on or off with it.
 */
using UnityEngine;

[System.Serializable]
public class ColorScheme {
    public Color PositiveColor;
    public Color NegativeColor;
}

public class ColorManager : MonoBehaviour {
    public ColorScheme[] ColorSchemes = {
        new ColorScheme { PositiveColor = Color.black, NegativeColor = Color.white }
    };

    private static ColorManager _instance;

    public static ColorManager Instance {
        get {
            return _instance;
        }
    }

    // info stuffs
    public ColorScheme ActiveColorScheme {
        get {
            // Config indices 0 and 1 both select the first scheme; higher values step onward and
            // wrap, so index 3 with two schemes gives (3-1)%2 = 0.
            return ColorSchemes[Mathf.Max(0, Game.Instance.Config.Video.Advanced.ColorSchemeIndex - 1) % ColorSchemes.Length];
        }
    }

    // lifecycle stuffs
    private void Awake () {
        if (_instance == null) {
            _instance = this;
        }
    }

    private void OnDestroy () {
        if (_instance == this) {
            _instance = null;
        }
    }

    private void OnEnable () {
        var ramps = GetComponentsInChildren<ColorRamp>();
        foreach (var ramp in ramps) {
            ramp.enabled = true;
        }
    }

    private void OnDisable () {
        var ramps = GetComponentsInChildren<ColorRamp>();
        foreach (var ramp in ramps) {
            ramp.enabled = false;
        }
    }
}
