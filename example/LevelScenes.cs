using UnityEngine;
using static LevelPrefabs;

/// <summary>
/// The made levels of the "levels" resource: the tutorial with its hints and a step to climb,
/// crossroads holding every gameplay object, and the plain bridges (B-1) and finale (D-8).
/// Players start facing +z (north); floors are at height 0.
/// </summary>
public static class LevelScenes
{
    public static void Register()
    {
        LevelPrefabs.Register();
        EngineHost.RegisterScene("tutorial", BuildTutorial);
        EngineHost.RegisterScene("crossroads", BuildCrossroads);
        EngineHost.RegisterScene("bridges", BuildPlain);
        EngineHost.RegisterScene("finale", BuildPlain);
    }

    private static Bounds DeathBox => new Bounds(new Vector3(0f, -6f, 0f), new Vector3(60f, 30f, 60f));

    /// <summary>A straight path north, then a step half a unit up to the goal.</summary>
    private static void BuildTutorial()
    {
        AddLevel(DeathBox);
        AddSpawn(new Vector3(0f, TileTop, 0f));
        AddTile("tile_start", new Vector3(0f, 0f, 0f));
        AddTile("tile_path", new Vector3(0f, 0f, 2f));
        AddTile("tile_step", new Vector3(0f, 0f, 4f));
        AddTile("tile_high", new Vector3(0f, 0.5f, 6f));
        AddGoal(new Vector3(0f, 0.5f + TileTop, 6f));
        Piece("tutorial", Vector3.zero, Quaternion.identity).With<TutorialInstructions>();
    }

    /// <summary>Two tiles north of the spawn, the goal on the second.</summary>
    private static void BuildPlain()
    {
        AddLevel(DeathBox);
        AddSpawn(new Vector3(0f, TileTop, 0f));
        AddTile("tile_start", new Vector3(0f, 0f, 0f));
        AddTile("tile_path", new Vector3(0f, 0f, 2f));
        AddTile("tile_end", new Vector3(0f, 0f, 4f));
        AddGoal(new Vector3(0f, TileTop, 4f));
    }

    /// <summary>
    /// A hub of Positive tiles around the spawn, the goal on a step to the north-east, and a branch
    /// each way: north a gate into Negative tiles ending over a laser pit (with the style trigger);
    /// east a terminal whose wires run to a flipper facing a block; west a booster over a gap;
    /// south a scripted platform carrying the player to a far tile (watched by the no-escape eye)
    /// and a spinner, with the track's debug readout beside it.
    /// </summary>
    private static void BuildCrossroads()
    {
        AddLevel(DeathBox);
        AddSpawn(new Vector3(0f, TileTop, 0f));
        AddTile("tile_spawn", new Vector3(0f, 0f, 0f));
        AddTile("tile_north", new Vector3(0f, 0f, 2f));
        AddTile("tile_east", new Vector3(2f, 0f, 0f));
        AddTile("tile_south", new Vector3(0f, 0f, -2f));
        AddTile("tile_goal", new Vector3(2f, 0.5f, 2f));
        AddGoal(new Vector3(2f, 0.5f + TileTop, 2f));
        AddAmbience("hum_positive", new Vector3(0f, 1f, 0f), Layers.Positive);

        // North: the gate at the edge of tile_north, then Negative tiles over the laser pit.
        AddGate(new Vector3(0f, 0.9f, 3f), Vector3.back);
        AddTile("tile_negative_near", new Vector3(0f, 0f, 4f), Layers.Negative);
        AddTile("tile_negative_far", new Vector3(0f, 0f, 6f), Layers.Negative);
        AddAmbience("hum_negative", new Vector3(0f, 1f, 6f), Layers.Negative);
        GameObject style = Piece("style_trigger", new Vector3(0f, 1f, 6f), Quaternion.identity, Layers.Negative);
        style.With<BoxCollider>(c =>
        {
            c.isTrigger = true;
            c.size = new Vector3(2f, 2f, 2f);
        });
        style.With<StyleAchievement>();
        GameObject laser = Piece("laser", new Vector3(0f, -15.25f, 12f), Quaternion.identity, Layers.Negative);
        laser.With<BoxCollider>(c =>
        {
            c.isTrigger = true;
            c.size = new Vector3(10f, 0.5f, 14f);
        });
        laser.With<DeadlyObject>(d =>
        {
            d.CauseOfDeath = PlayerCauseOfDeath.Laser;
            d.HitSound = Build.Clip("laser_hit", 0.5f);
        });

        // East: the terminal past the edge of tile_east, its wires running on and turning twice to
        // the flipper.
        Terminal terminal = AddTerminal(new Vector3(3.25f, 0.875f, 0f), Vector3.left);
        AddWireRun(Layers.Positive, new Vector3(3.25f, 0.875f, 0f), new Vector3(4.25f, 0.875f, 0f), new Vector3(5.25f, 0.875f, 0f),
            new Vector3(5.25f, 0.875f, 1f), new Vector3(6.25f, 0.875f, 1f));
        AddFlipper(new Vector3(6.25f, 0.875f, 1f), Vector3.right);
        AddBlock(new Vector3(7.25f, 0.875f, 1f));
        Piece("terminal_hint", Vector3.zero, Quaternion.identity).With<TerminalInstructions>(t => t.Terminal = terminal);

        // West: the booster launches 8 units over the gap onto the landing tiles.
        GameObject booster = AddTile("booster", new Vector3(-2f, 0f, 0f), Layers.Positive, TileShape.Booster);
        booster.transform.rotation = Quaternion.LookRotation(Vector3.left);
        booster.With<Booster>(b =>
        {
            b.TargetDistance = 8f;
            b.AmbientSound = Build.Clip("booster_hum", 2f);
            b.ImpulseSound = Build.Clip("booster_impulse", 1f);
        });
        AddTile("tile_landing_near", new Vector3(-8f, 0f, 0f));
        AddTile("tile_landing", new Vector3(-10f, 0f, 0f));

        // South: the platform waits 4 s, moves 6 units in 2 s, waits 2 s, turns a quarter and back, returns.
        Vector3 trackStart = new Vector3(0f, 0f, -4f);
        GameObject platform = AddTile("platform", trackStart);
        platform.With<Rigidbody>(r => r.isKinematic = true);
        ScriptedTrack track = platform.With<ScriptedTrack>(t =>
        {
            t.Waypoints = new[] { trackStart, new Vector3(0f, 0f, -10f) };
            t.SequenceScript = "w 4\nm 2\nw 2\nr y 90 1\nw 1\nr y -90 1\nm 2";
        });
        AddTile("tile_far_south", new Vector3(0f, 0f, -12f));
        GameObject spinner = AddTile("spinner", new Vector3(0f, 0f, -14f));
        spinner.With<Rigidbody>(r => r.isKinematic = true);
        spinner.With<Spinner>(s =>
        {
            s.Axis = Vector3.up;
            s.Speed = 45f;
        });
        Transform eye = Piece("eye", new Vector3(0f, 1.2f, -12f), Quaternion.identity).transform;
        Piece("no_escape", Vector3.zero, Quaternion.identity).With<NoEscapeAchievement>(n =>
        {
            n.Target = eye;
            n.Ground = platform.transform;
        });
        GameObject readout = Build.Ui("track_debugger", null);
        readout.transform.position = new Vector3(1.5f, 1.5f, -7f);
        readout.With<Canvas>(c => c.renderMode = RenderMode.WorldSpace);
        readout.With<Debugger1>(d =>
        {
            d.Track = track;
            d.OpTimeText = Build.Text("operation_time", readout.transform, string.Empty);
            d.OpFrameText = Build.Text("operation_frame", readout.transform, string.Empty);
            d.OpDeltaText = Build.Text("operation_delta", readout.transform, string.Empty);
        });

        // Overhead, the ruler ring.
        GameObject ring = Piece("ruler_ring", new Vector3(0f, 3f, 0f), Quaternion.identity, Layers.Default);
        MeshFilter Image(string name, int layer)
        {
            GameObject image = Build.Node(name, ring.transform, layer);
            image.With<MeshRenderer>();
            return image.With<MeshFilter>();
        }
        Ruler ruler = ring.With<Ruler>(r =>
        {
            r.RingRadius = 1.5f;
            r.RingThickness = 0.05f;
            r.NumTickers = 36;
            r.TickerWidth = 0.02f;
            r.MinTickerHeight = 0.05f;
            r.MaxTickerHeight = 0.3f;
            r.BumpWidth = 30f;
            r.BumpTrackingStrength = 5f;
            r.BumpAxialBias = 1f;
            r.BumpPolarityBias = 0.5f;
            r.BumpSpeedScaleGain = 0.01f;
        });
        ring.With<RulerRing>(r =>
        {
            r.Ruler = ruler;
            r.PositiveImage = Image("positive_image", Layers.Positive);
            r.NegativeImage = Image("negative_image", Layers.Negative);
        });
    }

    /// <summary>A looping hum that is loud in its own dimension (playing from the start).</summary>
    private static void AddAmbience(string name, Vector3 position, int layer)
    {
        GameObject go = Piece(name, position, Quaternion.identity, layer);
        go.With<AudioSource>(a =>
        {
            a.clip = Build.Clip(name, 10f);
            a.loop = true;
        }).Play();
        go.With<DimensionalAudioSource>();
    }
}
