/*
 * Registers three scene builders with EngineHost and builds them in code. "game" creates a root
 * "Game" object with its managers, a hidden loading screen and a "music" child with three looping
 * sources. It also builds the main camera, which carries the color, wipe, ambience and
 * level-camera components. The two splash scenes differ only in their logo key. Several camera
 * components are created disabled and do nothing until other code enables them.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The root scene "game" (the objects that live all game long and the main camera) and the two
/// splash scenes.
/// </summary>
public static class RootScenes
{
    /// <summary>
    /// Both splash scenes get this same array instance by reference.
    /// </summary>
    public static readonly KeyCode[] SplashSkipKeys = { KeyCode.Escape, KeyCode.Return, KeyCode.Space, KeyCode.Joystick1Button0 };

    public static void Register()
    {
        EngineHost.RegisterScene("game", BuildGame);
        EngineHost.RegisterScene("splash1", () => BuildSplash("splash.first"));
        EngineHost.RegisterScene("splash2", () => BuildSplash("splash.second"));
    }

    private static void BuildGame()
    {
        // The "Game" node has no parent, so it sits at the scene root.
        GameObject game = Build.Node("Game");
        game.With<GamepadManager>();
        game.With<Controls>();
        game.With<SocialManager>();
        game.With<Game>();
        GameObject loading = Build.Ui("loading_screen", game.transform);
        Build.Label("text", loading.transform, "loading");
        // The loading screen starts hidden.
        loading.SetActive(false);

        GameObject music = Build.Node("music", game.transform);
        // Source makes a named child of "music" with a looping AudioSource, one each for neutral,
        // positive and negative music.
        AudioSource Source(string name) => Build.Node(name, music.transform).With<AudioSource>(s => s.loop = true);
        music.With<MusicManager>(m =>
        {
            m.TitleTrack = Build.Clip("title_track", 120f);
            m.PositiveTutorialLevelTrack = Build.Clip("tutorial_track", 120f);
            // Four chapter tracks, in this order.
            m.PositiveLevelTracks = new[] { Build.Clip("chapter_a_track", 120f), Build.Clip("chapter_b_track", 120f), Build.Clip("chapter_c_track", 120f), Build.Clip("chapter_d_track", 120f) };
            m.NegativeLevelTrack = Build.Clip("negative_track", 120f);
            m.FadeDuration = 1.5f;
            m.PauseVolumeScale = 0.4f;
            m.DrunkPitch = 0.8f;
            m.NeutralSource = Source("neutral");
            m.PositiveSource = Source("positive");
            m.NegativeSource = Source("negative");
        });

        GameObject camera = Build.Node("main_camera", null, Layers.Positive);
        // "MainCamera" is the tag Unity's Camera.main looks up.
        camera.tag = "MainCamera";
        camera.With<Camera>(c => c.fieldOfView = 70f);
        // Four color schemes; the first pairs black positive with white negative.
        camera.With<ColorManager>(c => c.ColorSchemes = new[]
        {
            new ColorScheme { PositiveColor = Color.black, NegativeColor = Color.white },
            new ColorScheme { PositiveColor = new Color(0.1f, 0.1f, 0.3f), NegativeColor = new Color(1f, 0.9f, 0.7f) },
            new ColorScheme { PositiveColor = new Color(0.2f, 0.05f, 0.05f), NegativeColor = new Color(0.8f, 1f, 0.8f) },
            new ColorScheme { PositiveColor = new Color(0.05f, 0.2f, 0.1f), NegativeColor = new Color(1f, 0.8f, 0.9f) },
        });
        camera.With<ColorRamp>();
        camera.With<Soften>();
        camera.With<Wiper>(w => w.WipeDuration = 0.5f);
        camera.With<DimensionalAmbience>(d => d.DimensionTransitionSpeed = 2f);
        camera.With<LevelCamera>(c =>
        {
            // A mask with only the Layers.Default bit set.
            c.NeutralCullingMask = 1 << Layers.Default;
            c.NeutralBackgroundColor = Color.black;
            c.PositiveBackgroundColor = Color.white;
            c.NegativeBackgroundColor = Color.black;
            c.BoostFieldOfViewRatio = 1.3f;
            c.DeadFieldOfViewRatio = 1.6f;
            c.DrunkFieldOfViewRatio = 1.4f;
            c.BoostFieldOfViewGrowthStrength = 3f;
            c.BoostFieldOfViewShrinkStrength = 6f;
            c.DeadFieldOfViewGrowthStrength = 2f;
            c.DeadFieldOfViewShrinkStrength = 3f;
            c.DespawnFieldOfViewGrowthStrength = 4f;
            c.SpawnFieldOfViewShrinkStrength = 2f;
            // The despawn curve goes from 70 at 0 to 150 at 1; 70 matches the camera's starting
            // field of view set above.
            c.DespawnFieldOfViewCurve = new AnimationCurve(new Keyframe(0f, 70f), new Keyframe(1f, 150f));
            // LevelCamera, RiftCrosser, the low-pass filter and the reverb zone all start
            // disabled.
            c.enabled = false;
        });
        camera.With<RiftCrosser>().enabled = false;
        camera.With<AudioLowPassFilter>().enabled = false;
        camera.With<AudioReverbZone>().enabled = false;
        // The UI camera is a child of the main camera, on the same layer.
        Build.Node("ui_camera", camera.transform, Layers.Positive).With<Camera>();
    }

    private static void BuildSplash(string key)
    {
        GameObject splash = Build.Ui("splash", null);
        splash.With<Canvas>();
        Build.Animation(splash, Build.Anim("splash_fade", 3f));
        splash.With<AudioSource>(a => a.clip = Build.Clip("splash_sound", 2f));
        // Each splash gets the shared skip-key array.
        splash.With<SplashScreen>(s => s.SkipKeys = SplashSkipKeys);
        // The logo label shows the text for the given key.
        Build.Label("logo", splash.transform, key);
    }
}
