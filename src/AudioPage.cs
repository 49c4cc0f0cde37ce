/*
 * Binds the master and music volume numerics to Game.Instance.Config.Audio while the page is
 * shown, and removes its handlers on hide. Each change writes the volume, applies the audio config
 * and saves; RestoreDefaults resets, applies and saves, then refreshes the numerics.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioPage : MonoBehaviour
{
    public Numeric MasterVolumeNumeric;
    public Numeric MusicVolumeNumeric;

    private void OnPageShown()
    {
        // Register change event handlers

        MasterVolumeNumeric.ValueChanged += OnMasterVolumeChanged;

        MusicVolumeNumeric.ValueChanged += OnMusicVolumeChanged;

        // Reflect current settings

        Reflect();
    }

    private void OnPageHidden()
    {
        // The handlers added on show go on hide, so each show adds them once.
        MasterVolumeNumeric.ValueChanged -= OnMasterVolumeChanged;
        MusicVolumeNumeric.ValueChanged -= OnMusicVolumeChanged;
    }

    private void Reflect()
    {
        // Volumes are shown as integer steps of 0.2: 0.6 shows as 3, and the int cast truncates
        // any value in between, so 0.5 shows as 2.
        MasterVolumeNumeric.SetValue((int)(Game.Instance.Config.Audio.MasterVolume * 5), false);
        MusicVolumeNumeric.SetValue((int)(Game.Instance.Config.Audio.MusicVolume * 5), false);
    }

    private void OnMasterVolumeChanged(Numeric numeric, int value, int oldValue)
    {
        // Inverse of the Reflect scale: step 4 stores 0.8.
        Game.Instance.Config.Audio.MasterVolume = (value * 0.2f);
        Game.Instance.Config.Audio.Apply();
        Game.Instance.Config.Save();
    }

    private void OnMusicVolumeChanged(Numeric numeric, int value, int oldValue)
    {
        Game.Instance.Config.Audio.MusicVolume = (value * 0.2f);
        Game.Instance.Config.Audio.Apply();
        Game.Instance.Config.Save();
    }

    public void RestoreDefaults()
    {
        Game.Instance.Config.Audio.Reset();
        Game.Instance.Config.Audio.Apply();
        Game.Instance.Config.Save();

        Reflect();
    }
}
