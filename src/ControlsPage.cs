/*
 * Binds look sensitivity and the invert-Y toggle to Game.Instance.Config.Controls while the page
 * is shown. Unlike the video and audio pages, changes here are only saved; no Apply is called on
 * the controls config.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControlsPage : MonoBehaviour
{
    public Numeric LookSensitivityNumeric;
    public Toggle InvertLookYToggle;

    private void OnPageShown()
    {
        // Register change event handlers

        LookSensitivityNumeric.ValueChanged += OnLookSensitivityChanged;

        // Anonymous listener, so it is removed on hide by RemoveAllListeners rather than by
        // reference.
        InvertLookYToggle.onValueChanged.AddListener(delegate (bool b)
        {
            Game.Instance.Config.Controls.InvertLookY = b;
            Game.Instance.Config.Save();
        });

        // Reflect current settings

        Reflect();
    }

    private void OnPageHidden()
    {
        // The handler and listener added on show go on hide, so each show adds them once.
        LookSensitivityNumeric.ValueChanged -= OnLookSensitivityChanged;
        InvertLookYToggle.onValueChanged.RemoveAllListeners();
    }

    private void Reflect()
    {
        GameControlsConfig config = Game.Instance.Config.Controls;

        // Sensitivity is shown in whole units; the int cast drops fractions, so 2.7 shows as 2,
        // and a change from the numeric then stores 2.0.
        LookSensitivityNumeric.SetValue((int)(config.LookSensitivity * 1.0f), false);

        InvertLookYToggle.isOn = config.InvertLookY;
    }

    private void OnLookSensitivityChanged(Numeric numeric, int value, int oldValue)
    {
        Game.Instance.Config.Controls.LookSensitivity = (value * 1.0f);
        Game.Instance.Config.Save();
    }

    public void RestoreDefaults()
    {
        Game.Instance.Config.Controls.Reset();
        Game.Instance.Config.Save();

        Reflect();
    }
}
