using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefabs the levels load or reference (player, pulse, rift camera, HUD, background) and the
/// pieces the level builders place: tiles, spawn, goal, gates, terminals with their wires,
/// flippers and the blocks they flip. Pieces are root objects, as in a scene; tiles are 2 x 0.15 x 2
/// with their top 0.075 above their position.
/// </summary>
public static class LevelPrefabs
{
    public const float TileTop = 0.075f;

    private static readonly Material[] PositiveLook = { new Material(null) { name = "positive" } };
    private static readonly Material[] NegativeLook = { new Material(null) { name = "negative" } };

    public static void Register()
    {
        EngineHost.RegisterPrefab("player", BuildPlayer);
        EngineHost.RegisterPrefab("pulse", () =>
        {
            GameObject pulse = Build.Node("pulse", null, Layers.Positive);
            Transform spark = Build.Node("spark", pulse.transform, Layers.Positive).transform;
            pulse.With<Pulse>(p => p.Spark = spark);
            return pulse;
        });
        EngineHost.RegisterPrefab("rift_camera", () =>
        {
            GameObject camera = Build.Node("rift_camera");
            camera.With<Camera>();
            return camera;
        });
        EngineHost.RegisterPrefab("hud", BuildHud);
        EngineHost.RegisterPrefab("background", () =>
        {
            GameObject background = Build.Node("background");
            background.With<BackgroundObject>();
            return background;
        });
    }

    /// <summary>
    /// The player: a 0.5 x 1.2 x 0.5 body pulled by its Gravitator, eyes 0.5 above its centre
    /// (Hip/Neck/Head/Eyes), feet with their sound; walking bobs the hip.
    /// </summary>
    private static GameObject BuildPlayer()
    {
        GameObject player = Build.Node("player", null, Layers.Positive);
        player.With<BoxCollider>(c => c.size = new Vector3(0.5f, 1.2f, 0.5f));
        player.With<Rigidbody>(r => r.useGravity = false);
        player.With<Gravitator>();
        player.With<RiftCrosser>();
        Transform Part(string name, Transform parent, float height)
        {
            Transform part = Build.Node(name, parent, Layers.Positive).transform;
            part.localPosition = new Vector3(0f, height, 0f);
            return part;
        }
        Transform hip = Part("Hip", player.transform, 0f);
        Transform neck = Part("Neck", hip, 0.35f);
        Transform head = Part("Head", neck, 0.1f);
        Transform eyes = Part("Eyes", head, 0.05f);
        Transform feet = Part("Feet", player.transform, -0.6f);
        feet.gameObject.With<AudioSource>(a => a.clip = Build.Clip("footstep", 0.3f));
        Dimensional(Part("body", hip, 0f).gameObject);

        AnimationClip Walk(string name, float bob)
        {
            AnimationClip clip = Build.Anim(name, 0.5f, true);
            clip.SetCurve("Hip", typeof(Transform), "localPosition.y", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, -bob), new Keyframe(0.5f, 0f)));
            return clip;
        }
        Build.Animation(player, Walk("player_idle", 0f), Walk("player_walking", 0.04f), Walk("player_smooth_walking", 0f));

        player.With<Player>(p =>
        {
            p.SpawnDuration = 1f;
            p.DespawnDuration = 1.5f;
            p.MaxGroundSlope = 45f;
            p.GroundAlignmentRate = 10f;
            p.CarryVelocityFactor = 1f;
            p.MaxLookPitch = 80f;
            p.MinLookPitch = -80f;
            p.MaxGroundSpeed = 4f;
            p.MaxAirSpeed = 4f;
            p.StoppingSpeed = 0.1f;
            p.GroundAcceleration = 30f;
            p.DrunkGroundAcceleration = 8f;
            p.GroundDeceleration = 20f;
            p.DrunkGroundDeceleration = 4f;
            p.AirAcceleration = 8f;
            p.JumpVerticalSpeed = 5f;
            p.JumpLateralSpeedScale = 1f;
            p.AutoJumpWalkTimeThreshold = 0.3f;
            p.AutoJumpStopStrength = 5f;
            p.GroundlessJumpGracePeriod = 0.2f;
            p.MaxTerminalFocusToAngle = 30f;
            p.MaxTerminalFocusFromAngle = 60f;
            p.MaxTerminalFocusDistance = 3f;
            p.MaxNearTerminalFocusFromAngle = 90f;
            p.MaxNearTerminalFocusDistance = 1.5f;
            p.GoalCorrectionStrength = 5f;
            p.BoostCorrectionStrength = 10f;
            p.DespawnAttractorStrength = 5f;
            p.Hip = hip;
            p.Feet = feet;
            p.Neck = neck;
            p.Head = head;
            p.Eyes = eyes;
            p.SpawnSound = Build.Clip("spawn", 1f);
            p.DeathSound = Build.Clip("death", 1f);
            p.ThudSound = Build.Clip("thud", 0.3f);
            p.SpawnHeightCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
        });
        return player;
    }

    /// <summary>
    /// The HUD: vignette, crosshair "+", goal marker "▼" and the hint (hidden until shown), and the
    /// actions count.
    /// </summary>
    private static GameObject BuildHud()
    {
        GameObject hud = Build.Ui("hud", null);
        hud.With<Canvas>();
        hud.With<CanvasGroup>();
        Image Picture(string name, string glyph, bool shown)
        {
            Image image = Build.Ui(name, hud.transform).With<Image>();
            Build.Text("text", image.transform, glyph);
            if (!shown)
            {
                image.transform.localScale = Vector3.zero;
                image.gameObject.SetActive(false);
            }
            return image;
        }
        Image vignette = Picture("vignette", string.Empty, true);
        Image crosshair = Picture("crosshair", "+", true);
        Image goalMarker = Picture("goal_marker", "▼", false);
        Image instructions = Picture("instructions", string.Empty, false);
        GameObject actions = Build.Ui("actions", hud.transform);
        Build.Label("label", actions.transform, "label.actions");
        Text count = Build.Text("count", actions.transform, string.Empty);
        hud.With<HUD>(h =>
        {
            h.GoalMarkerDelay = 3f;
            h.GoalMarkerDuration = 4f;
            h.Crosshair = crosshair;
            h.GoalMarker = goalMarker;
            h.Instructions = instructions;
            h.Vignette = vignette;
            h.ActionsWidget = actions;
            h.ActionsText = count;
            h.PositiveVignetteColor = new Color(1f, 1f, 1f, 0.3f);
            h.NegativeVignetteColor = new Color(0f, 0f, 0f, 0.3f);
            h.CrosshairSpinSpeed = 360f;
        });
        return hud;
    }

    private static void Dimensional(GameObject go)
    {
        go.With<MeshRenderer>();
        go.With<DimensionalRenderer>(d =>
        {
            d.PositiveMaterials = PositiveLook;
            d.NegativeMaterials = NegativeLook;
        });
    }

    public static GameObject Piece(string name, Vector3 position, Quaternion rotation, int layer = Layers.Positive)
    {
        GameObject go = Build.Node(name, null, layer);
        go.transform.position = position;
        go.transform.rotation = rotation;
        return go;
    }

    public static Level AddLevel(Bounds deathBox) => Piece("level", Vector3.zero, Quaternion.identity, Layers.Default).With<Level>(l =>
    {
        l.DeathBoxBounds = deathBox;
        l.HudPrefab = Resources.Load<GameObject>("hud");
        l.BackgroundPrefab = Resources.Load<GameObject>("background");
        l.BackgroundOffset = new Vector3(0f, -20f, 0f);
    });

    /// <summary>A flat tile whose top is TileTop above its position; safe unless moving.</summary>
    public static GameObject AddTile(string name, Vector3 position, int layer = Layers.Positive, TileShape shape = TileShape.Normal)
    {
        GameObject tile = Piece(name, position, Quaternion.identity, layer);
        tile.With<BoxCollider>(c => c.size = new Vector3(2f, 0.15f, 2f));
        Dimensional(tile);
        tile.With<Tile>(t =>
        {
            t.Shape = shape;
            t.LocalSafePoint = new Vector3(0f, TileTop, 0f);
        });
        return tile;
    }

    /// <summary>The spawn on a tile top; the player comes down from 2 units above, facing +z.</summary>
    public static LevelSpawn AddSpawn(Vector3 position, int layer = Layers.Positive)
    {
        GameObject spawn = Piece("spawn", position, Quaternion.identity, layer);
        Transform point = Build.Node("spawn_point", spawn.transform, layer).transform;
        point.localPosition = new Vector3(0f, 2f, 0f);
        return spawn.With<LevelSpawn>(s => s.SpawnPoint = point);
    }

    /// <summary>The goal on a tile top: a trigger 1 wide and 2 high above it.</summary>
    public static LevelGoal AddGoal(Vector3 position)
    {
        GameObject goal = Piece("goal", position, Quaternion.identity, Layers.Default);
        goal.With<BoxCollider>(c =>
        {
            c.isTrigger = true;
            c.center = new Vector3(0f, 1f, 0f);
            c.size = new Vector3(1f, 2f, 1f);
        });
        return goal.With<LevelGoal>(g => g.ReachedSound = Build.Clip("goal_reached", 2f));
    }

    /// <summary>
    /// A gate at the centre of its disks: the positive rift faces positiveFacing (crossed from that
    /// side into Negative), the negative rift the other way. Disks are 3 units across.
    /// </summary>
    public static Gate AddGate(Vector3 position, Vector3 positiveFacing)
    {
        GameObject gate = Piece("gate", position, Quaternion.LookRotation(positiveFacing), Layers.Default);
        Rift AddRift(string name, int layer, float turn)
        {
            GameObject rift = Build.Node(name, gate.transform, layer);
            rift.transform.localRotation = Quaternion.Euler(0f, turn, 0f);
            rift.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
            rift.With<MeshRenderer>();
            BoxCollider disk = rift.With<BoxCollider>(c => c.size = new Vector3(2f, 2f, 0.02f));
            return rift.With<Rift>(r =>
            {
                r.DiskCollider = disk;
                r.AdditionalBarriers = new Collider[0];
            });
        }
        Rift positive = AddRift("positive_rift", Layers.Positive, 0f);
        Rift negative = AddRift("negative_rift", Layers.Negative, 180f);
        return gate.With<Gate>(g =>
        {
            g.PositiveRift = positive;
            g.NegativeRift = negative;
        });
    }

    /// <summary>A terminal facing the player from where its cap wire starts (see AddWireRun).</summary>
    public static Terminal AddTerminal(Vector3 position, Vector3 facing, int layer = Layers.Positive)
    {
        GameObject terminal = Piece("terminal", position, Quaternion.LookRotation(facing), layer);
        Build.Animation(terminal, Build.Anim("terminal_opening", 1f), Build.Anim("terminal_open", 1f, true));
        return terminal.With<Terminal>(t =>
        {
            t.OpenTime = 0.5f;
            t.CloseTime = 0.5f;
            t.ActivationOpennessThreshold = 0.9f;
            t.OpeningSound = Build.Clip("terminal_opening", 0.5f);
            t.ClosingSound = Build.Clip("terminal_closing", 0.5f);
        });
    }

    /// <summary>A wire piece whose +forward and +right openings point as given.</summary>
    public static Wire AddWire(PipeShape shape, Vector3 position, Vector3 forward, Vector3 right, int layer = Layers.Positive) =>
        Piece("wire", position, Quaternion.LookRotation(forward, Vector3.Cross(forward, right)), layer).With<Wire>(w => w.Shape = shape);

    public static Wire AddWire(PipeShape shape, Vector3 position, Vector3 forward, int layer = Layers.Positive) =>
        AddWire(shape, position, forward, Vector3.Cross(Mathf.Abs(forward.y) > 0.5f ? Vector3.forward : Vector3.up, forward), layer);

    /// <summary>
    /// Lays wire through grid points one unit apart: a cap at each end opening toward its
    /// neighbour, a straight where the line runs on, a corner where it turns.
    /// </summary>
    public static List<Wire> AddWireRun(int layer, params Vector3[] points)
    {
        var wires = new List<Wire>();
        for (int i = 0; i < points.Length; i++)
        {
            Vector3 back = i > 0 ? (points[i - 1] - points[i]).normalized : Vector3.zero;
            Vector3 on = i < points.Length - 1 ? (points[i + 1] - points[i]).normalized : Vector3.zero;
            if (back == Vector3.zero) wires.Add(AddWire(PipeShape.Cap, points[i], on, layer));
            else if (on == Vector3.zero) wires.Add(AddWire(PipeShape.Cap, points[i], back, layer));
            else if (Vector3.Dot(back, on) < -0.5f) wires.Add(AddWire(PipeShape.Straight, points[i], on, layer));
            else wires.Add(AddWire(PipeShape.Corner, points[i], back, on, layer));
        }
        return wires;
    }

    /// <summary>A flipper at the end of a wire run: its grip turns what it faces over its top in 1 s.</summary>
    public static Flipper AddFlipper(Vector3 position, Vector3 forward, int layer = Layers.Positive)
    {
        GameObject flipper = Piece("flipper", position, Quaternion.LookRotation(forward), layer);
        flipper.With<AudioSource>(a => a.clip = Build.Clip("flipper_whirr", 2f));
        AnimationClip flip = Build.Anim("flip", 1f);
        flip.SetCurve("Grip", typeof(Transform), "localEulerAngles.x", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, -180f)));
        Build.Animation(flipper, flip);
        Transform grip = Build.Node("Grip", flipper.transform, layer).transform;
        Transform symbol = Build.Node("Symbol", flipper.transform, layer).transform;
        return flipper.With<Flipper>(f =>
        {
            f.Grip = grip;
            f.Symbol = symbol;
        });
    }

    /// <summary>A unit cube for a flipper to turn over (mass 5: a one-second flip).</summary>
    public static Rigidbody AddBlock(Vector3 position, int layer = Layers.Positive)
    {
        GameObject block = Piece("block", position, Quaternion.identity, layer);
        block.With<BoxCollider>();
        return block.With<Rigidbody>(r =>
        {
            r.isKinematic = true;
            r.useGravity = false;
            r.mass = 5f;
        });
    }
}
