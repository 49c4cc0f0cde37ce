/*
 * Binds the gameplay toggles to Game.Instance.Config.Gameplay and hosts the vodka button, which is
 * shown only while a level exists. On show it reads the settings into the toggles before attaching
 * listeners, so that copy does not save. If Level.Instance exists it also starts a coroutine that
 * blinks the button caption. On hide it stops the coroutine and clears the listeners. Vodka flips
 * the drunk state and brings the audio filter, music pitch and video config in line with it.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameplayPage : MonoBehaviour
{
    public Toggle HeadBobbingToggle;
    public Toggle AutoJumpToggle;
    public Toggle ShowActionsToggle;
    public Toggle SpeedrunnerToggle;
    public Button VodkaButton;
    public AudioClip DrunkSound;
    public AudioClip SoberSound;

    /// <summary>
    /// Handle of the running BlinkAsync coroutine, or null; Blink and StopBlinking keep at most one
    /// running.
    /// </summary>
    private Coroutine _blinkCoroutine;

    private void OnPageShown()
    {
        // Reflect current settings

        Reflect();

        // Register change event handlers

        HeadBobbingToggle.onValueChanged.AddListener(delegate (bool b)
        {
            Game.Instance.Config.Gameplay.HeadBobbing = b;
            Game.Instance.Config.Gameplay.Apply();
            Game.Instance.Config.Save();
        });

        AutoJumpToggle.onValueChanged.AddListener(delegate (bool b)
        {
            Game.Instance.Config.Gameplay.AutoJump = b;
            Game.Instance.Config.Gameplay.Apply();
            Game.Instance.Config.Save();
        });

        ShowActionsToggle.onValueChanged.AddListener(delegate (bool b)
        {
            Game.Instance.Config.Gameplay.ShowActions = b;
            Game.Instance.Config.Gameplay.Apply();
            Game.Instance.Config.Save();
        });

        SpeedrunnerToggle.onValueChanged.AddListener(delegate (bool b)
        {
            Game.Instance.Config.Gameplay.Speedrunner = b;
            Game.Instance.Config.Gameplay.Apply();
            Game.Instance.Config.Save();
        });

        // Setup controls

        if (Level.Instance != null)
        {
            VodkaButton.gameObject.SetActive(true);

            Blink();
        }
        else
        {
            VodkaButton.gameObject.SetActive(false);

            StopBlinking();
        }
    }

    private void OnPageHidden()
    {
        StopBlinking();

        // The listeners added on show go on hide, so each show adds them once.
        HeadBobbingToggle.onValueChanged.RemoveAllListeners();
        AutoJumpToggle.onValueChanged.RemoveAllListeners();
        ShowActionsToggle.onValueChanged.RemoveAllListeners();
        SpeedrunnerToggle.onValueChanged.RemoveAllListeners();
    }

    private void Blink()
    {
        // Stopping first means calling Blink twice never leaves two coroutines editing the
        // caption.
        StopBlinking();

        _blinkCoroutine = StartCoroutine(BlinkAsync());
    }

    private void StopBlinking()
    {
        if (_blinkCoroutine != null)
        {
            StopCoroutine(_blinkCoroutine);

            _blinkCoroutine = null;
        }
    }

    /// <summary>
    /// Loops until stopped: waits a random 0.2 to 3 seconds, swaps the caption for 0.1 seconds,
    /// then restores it. Timing uses unscaled delta time, so it keeps running when Time.timeScale
    /// is 0.
    /// </summary>
    private System.Collections.IEnumerator BlinkAsync()
    {
        // Needs a child named caption with a Text component under the button; otherwise this
        // throws when the coroutine first runs.
        Text blinkText = VodkaButton.transform.FindChild("caption").GetComponent<Text>();

        while (true)
        {
            float timeLeft = Random.Range(0.2f, 3.0f);

            while (timeLeft > 0.0f)
            {
                timeLeft -= Time.unscaledDeltaTime;

                yield return null;
            }

            blinkText.text = ">_<?";

            timeLeft = 0.1f;

            while (timeLeft > 0.0f)
            {
                timeLeft -= Time.unscaledDeltaTime;

                yield return null;
            }

            blinkText.text = "o_o?";
        }
    }

    private void Reflect()
    {
        HeadBobbingToggle.isOn = Game.Instance.Config.Gameplay.HeadBobbing;
        AutoJumpToggle.isOn = Game.Instance.Config.Gameplay.AutoJump;
        ShowActionsToggle.isOn = Game.Instance.Config.Gameplay.ShowActions;
        SpeedrunnerToggle.isOn = Game.Instance.Config.Gameplay.Speedrunner;
    }

    public void Vodka()
    {
        Controls.ToggleDrunk();
        // Requires an AudioLowPassFilter on the main camera; the filter is enabled exactly while
        // drunk.
        Camera.main.GetComponent<AudioLowPassFilter>().enabled = Controls.IsDrunk;

        // Pitch down the music when drunk (makes it sound slower)

        float pitch = Controls.IsDrunk ? MusicManager.Instance.DrunkPitch : 1.0f;

        MusicManager.Instance.NeutralSource.pitch = pitch;
        MusicManager.Instance.PositiveSource.pitch = pitch;
        MusicManager.Instance.NegativeSource.pitch = pitch;

        // This will update the FOV to match if we're drunk or not

        Game.Instance.Config.Video.Advanced.Apply();

        // Plays a one-shot at the camera's position; which clip depends on the state ToggleDrunk
        // just produced.
        if (Controls.IsDrunk)
        {
            AudioSource.PlayClipAtPoint(DrunkSound, Camera.main.transform.position);
        }
        else
        {
            AudioSource.PlayClipAtPoint(SoberSound, Camera.main.transform.position);
        }
    }

    public void RestoreDefaults()
    {
        Game.Instance.Config.Gameplay.Reset();
        Game.Instance.Config.Gameplay.Apply();
        Game.Instance.Config.Save();

        // Reflect runs while listeners are attached, so any toggle it changes fires its listener,
        // which rewrites the same value and saves again.
        Reflect();
    }
}
