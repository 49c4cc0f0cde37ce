/*
 * Binds the advanced video controls to Game.Instance.Config.Video.Advanced while the page is
 * shown. OnPageShown subscribes the two numerics and three toggles, sets the color scheme range
 * from ColorManager, then copies the stored settings into the controls. OnPageHidden removes those
 * subscriptions. Every change handler follows the same order: write the field, Apply so it takes
 * effect, then Save so it persists. RestoreDefaults resets, applies and saves the config, then
 * reads it back into the controls.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdvancedVideoPage : MonoBehaviour
{
    public Toggle SoftenToggle;
    public Toggle VignetteToggle;
    public Toggle BlurEdgesToggle;
    public Numeric ColorSchemeNumeric;
    public Numeric FieldOfViewNumeric;

    private void Awake()
    {
    }

    private void OnPageShown()
    {
        // Register change event handlers

        ColorSchemeNumeric.ValueChanged += OnColorSchemeChanged;

        FieldOfViewNumeric.ValueChanged += OnFieldOfViewChanged;

        // Each toggle listener is an anonymous delegate, so it can't be removed by reference;
        // OnPageHidden clears it with RemoveAllListeners instead.
        SoftenToggle.onValueChanged.AddListener(delegate (bool b)
        {
            Game.Instance.Config.Video.Advanced.Soften = b;
            Game.Instance.Config.Video.Advanced.Apply();
            Game.Instance.Config.Save();
        });

        VignetteToggle.onValueChanged.AddListener(delegate (bool b)
        {
            Game.Instance.Config.Video.Advanced.Vignette = b;
            Game.Instance.Config.Video.Advanced.Apply();
            Game.Instance.Config.Save();
        });

        BlurEdgesToggle.onValueChanged.AddListener(delegate (bool b)
        {
            Game.Instance.Config.Video.Advanced.BlurEdges = b;
            Game.Instance.Config.Video.Advanced.Apply();
            Game.Instance.Config.Save();
        });

        // Setup controls

        ColorSchemeNumeric.MaxValue = ColorManager.Instance.ColorSchemes.Length;

        // Reflect current settings

        Reflect();
    }

    private void OnPageHidden()
    {
        // The handlers and listeners added on show go on hide, so each show adds them once.
        ColorSchemeNumeric.ValueChanged -= OnColorSchemeChanged;
        FieldOfViewNumeric.ValueChanged -= OnFieldOfViewChanged;
        SoftenToggle.onValueChanged.RemoveAllListeners();
        VignetteToggle.onValueChanged.RemoveAllListeners();
        BlurEdgesToggle.onValueChanged.RemoveAllListeners();
    }

    private void Reflect()
    {
        // These listeners are already attached, and setting isOn raises onValueChanged when the
        // value changes, so a toggle that differs here writes back the same config value, applies
        // and saves.
        SoftenToggle.isOn = Game.Instance.Config.Video.Advanced.Soften;
        VignetteToggle.isOn = Game.Instance.Config.Video.Advanced.Vignette;
        BlurEdgesToggle.isOn = Game.Instance.Config.Video.Advanced.BlurEdges;

        ColorSchemeNumeric.SetValue(Game.Instance.Config.Video.Advanced.ColorSchemeIndex, false);

        // FieldOfView is cast to int, so a fractional angle shows truncated, e.g. 72.9 shows as
        // 72.
        FieldOfViewNumeric.SetValue((int)Game.Instance.Config.Video.Advanced.FieldOfView, false);
    }

    private void OnAntialiasingChanged(Numeric numeric, int value, int oldValue)
    {
        Game.Instance.Config.Video.Advanced.Apply();
        Game.Instance.Config.Save();
    }

    private void OnColorSchemeChanged(Numeric numeric, int value, int oldValue)
    {
        Game.Instance.Config.Video.Advanced.ColorSchemeIndex = value;
        Game.Instance.Config.Video.Advanced.Apply();
        Game.Instance.Config.Save();
    }

    private void OnFieldOfViewChanged(Numeric numeric, int value, int oldValue)
    {
        Game.Instance.Config.Video.Advanced.FieldOfView = value;
        Game.Instance.Config.Video.Advanced.Apply();
        Game.Instance.Config.Save();
    }

    public void RestoreDefaults()
    {
        Game.Instance.Config.Video.Advanced.Reset();
        Game.Instance.Config.Video.Advanced.Apply();
        Game.Instance.Config.Save();

        // Reflect runs after Save so the controls show the reset values; any toggle it changes
        // also fires its listener, which saves once more.
        Reflect();
    }
}
