using UnityEngine;

/// <summary>
/// Represnets the singleton object responsible for maintaining the game music state.
/// </summary>
public class MusicManager : MonoBehaviour
{
    #region Public Fields
    /// <summary>
    /// The audio clip containing the title track.
    /// </summary>
    public AudioClip TitleTrack;
    /// <summary>
    /// The audio clip containing the positive track for the tutorial level.
    /// </summary>
    public AudioClip PositiveTutorialLevelTrack;
    /// <summary>
    /// The audio clips containing the positive tracks for all playable levels,
    /// as ordered by chapter.
    /// </summary>
    public AudioClip[] PositiveLevelTracks;
    /// <summary>
    /// The audio clip containing the negative track for all playable levels.
    /// </summary>
    public AudioClip NegativeLevelTrack;
    /// <summary>
    /// The number of seconds to use to fade the audio in or out.
    /// </summary>
    public float FadeDuration;
    /// <summary>
    /// The scalar to apply to the volume when paused.
    /// </summary>
    public float PauseVolumeScale;
    /// <summary>
    /// The pitch to use when in a drunken state.
    /// </summary>
    public float DrunkPitch;
    /// <summary>
    /// The audio source for the neutral music.
    /// </summary>
    public AudioSource NeutralSource;
    /// <summary>
    /// The audio source for the positive music.
    /// </summary>
    public AudioSource PositiveSource;
    /// <summary>
    /// The audio source for the negative music.
    /// </summary>
    public AudioSource NegativeSource;

    /// <summary>
    /// The target fade volume.
    /// </summary>
    [System.NonSerialized]
    public float TargetVolume;
    #endregion

    #region Private Fields
    /// <summary>
    /// The singleton music manager instance.
    /// </summary>
    private static MusicManager _instance;

    /// <summary>
    /// The fade volume.
    /// </summary>
    private float _volume;
    #endregion

    #region Properties
    /// <summary>
    /// Gets the singleton music manager instance.
    /// </summary>
    public static MusicManager Instance
    {
        get
        {
            return _instance;
        }
    }
    #endregion

    #region Unity Callbacks
    /// <summary>
    /// Initializes the music component.
    /// </summary>
    private void Awake()
    {
        // Establish singleton.
        if (_instance == null)
        {
            // Only the first instance becomes the singleton.
            _instance = this;
        }
        else
        {
            // A scene loaded again brings its own copy, which goes at once.
            Destroy(gameObject);
            return;
        }

        // Don't destroy between scenes.
        DontDestroyOnLoad(this);

        // Set audio clips.
        NeutralSource.clip = TitleTrack;
        NegativeSource.clip = NegativeLevelTrack;
        TargetVolume = 1.0f;
    }

    /// <summary>
    /// Called when the home menu is entered.
    /// </summary>
    private void OnEnterHomeMenu()
    {
        // Reset fade settings.
        _volume = 0.0f;
        TargetVolume = 1.0f;

        // Set neutral and stop all other clips.
        NeutralSource.time = 0;
        // The title track restarts from the beginning after 0.25 s, while the volume fades up from
        // 0.
        NeutralSource.PlayDelayed(0.25f);
        PositiveSource.Stop();
        NegativeSource.Stop();
    }

    /// <summary>
    /// Called when the game is about to go to a level.
    /// </summary>
    private void OnGoToLevel()
    {
        // Fade out the neutral music.
        TargetVolume = 0.0f;
    }

    /// <summary>
    /// Called when a level has just been started.
    /// </summary>
    private void OnLevelStarted()
    {
        // Stop neutral music.
        NeutralSource.Stop();

        // Start level music.
        if (Level.Instance.LevelName == "tutorial")
        {
            PositiveSource.clip = PositiveTutorialLevelTrack;
        }
        else
        {
            // There must be one positive track per chapter, indexed by chapter index.
            PositiveSource.clip = PositiveLevelTracks[Level.Instance.ChapterIndex];
        }

        // The positive and negative tracks play together, and Update crossfades between them by
        // the smoothed dimension ratio.
        _volume = 0.0f;
        TargetVolume = 1.0f;
        PositiveSource.volume = 0.0f;
        NegativeSource.volume = 0.0f;
        NeutralSource.Stop();
        PositiveSource.Play();
        NegativeSource.Play();
        // The negative track starts at a random point in the first 80% of its clip. For example, a
        // 120 s clip starts between 0 and 96 s.
        NegativeSource.time = Random.Range(0.0f, 0.8f) * NegativeSource.clip.length;
    }

    /// <summary>
    /// Called when a level is about to be paused.
    /// </summary>
    private void OnLevelBeginPausing()
    {
        // Fade down the music.
        TargetVolume = PauseVolumeScale;
    }

    /// <summary>
    /// Called when an paused level is about to be unpaused.
    /// </summary>
    private void OnLevelBeginUnpausing()
    {
        // Fade up the music.
        TargetVolume = 1.0f;
    }

    /// <summary>
    /// Called when a level has been stopped.
    /// </summary>
    private void OnLevelStopped()
    {
        // Fade out the music.
        TargetVolume = 0.0f;
    }

    /// <summary>
    /// Called every frame to update music.
    /// </summary>
    private void Update()
    {
        // Fade consistently up and down.
        if (_volume < TargetVolume)
        {
            // The fade is linear, and a full 0 to 1 fade takes FadeDuration seconds. Unscaled time
            // keeps it running when the game is paused.
            _volume = Mathf.Min(TargetVolume, _volume + Time.unscaledDeltaTime / FadeDuration);
        }
        else if (_volume > TargetVolume)
        {
            _volume = Mathf.Max(TargetVolume, _volume - Time.unscaledDeltaTime / FadeDuration);
        }

        // Handle in-level fading.
        var audioConfig = Game.Instance.Config.Audio;
        var alpha = DimensionalAmbience.Instance.RatioSmoothedDimension;
        // Final volume = music volume × fade × crossfade. For example, an alpha of 0.25 gives the
        // positive track 25% and the negative track 75%.
        NeutralSource.volume = audioConfig.MusicVolume * _volume;
        PositiveSource.volume = audioConfig.MusicVolume * _volume * Mathf.Clamp01(alpha);
        NegativeSource.volume = audioConfig.MusicVolume * _volume * Mathf.Clamp01(1 - alpha);
    }
    #endregion

    #region Cleanup
    /// <summary>
    /// Called to free resources on destruction.
    /// </summary>
    private void OnDestroy()
    {
        // Clear singleton.
        if (_instance == this)
        {
            // The singleton is only cleared if this object is the one registered.
            _instance = null;
        }
    }
    #endregion
}
