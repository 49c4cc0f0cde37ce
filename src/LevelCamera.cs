/*
 * Drives the in-level camera. Each LateUpdate snaps it to the player's eyes and eases the field of
 * view toward a target picked from the player's life state, boosting and the level state.
 * UpdateFovs derives the boost, dead and drunk angles from the configured field of view, and runs
 * when a level starts and when the advanced video config is applied. OnDimensionSet switches the
 * culling mask, background color, reverb and crosshair for the active dimension, and disabling the
 * camera restores the neutral view.
 */
using UnityEngine;

public class LevelCamera : MonoBehaviour
{
    public LayerMask NeutralCullingMask;
    public Color NeutralBackgroundColor;
    public Color PositiveBackgroundColor;
    public Color NegativeBackgroundColor;

    public float BoostFieldOfViewRatio;
    public float DeadFieldOfViewRatio;
    public float DrunkFieldOfViewRatio;

    public float BoostFieldOfViewGrowthStrength;
    public float BoostFieldOfViewShrinkStrength;
    public float DeadFieldOfViewGrowthStrength;
    public float DeadFieldOfViewShrinkStrength;
    public float DespawnFieldOfViewGrowthStrength;

    public float SpawnFieldOfViewShrinkStrength;

    public AnimationCurve DespawnFieldOfViewCurve;

    /// <summary>
    /// The first instance to wake becomes the singleton; later ones leave it alone, and only the
    /// holder clears it on destroy.
    /// </summary>
    private static LevelCamera _instance;

    private Camera _camera;
    /// <summary>
    /// Set only by UpdateFovs, so OnDisable and LateUpdate need OnLevelStarted or
    /// OnAdvancedVideoConfigApplied to have run first.
    /// </summary>
    private GameAdvancedVideoConfig _advancedVideoConfig;

    private float _neutralFieldOfView;
    private float _boostFieldOfView;
    private float _deadFieldOfView;
    private float _drunkFieldOfView;

    private float _finalDespawnTime;

    public static LevelCamera Instance => _instance;

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }

        _camera = GetComponent<Camera>();
    }

    private void Start()
    {
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    private void OnEnable()
    {
        if (Player.Instance != null)
        {
            // Matches the player's current dimension when the camera is re-enabled mid-level.
            DimensionUtils.SetDimension(this, DimensionUtils.GetDimension(Player.Instance), false);
        }

        GetComponent<RiftCrosser>().enabled = true;
    }

    private void OnDisable()
    {
        _camera.fieldOfView = _advancedVideoConfig.FieldOfView;
        _camera.cullingMask = NeutralCullingMask;
        _camera.backgroundColor = NeutralBackgroundColor;

        GetComponent<RiftCrosser>().enabled = false;
    }

    private void OnLevelStarted()
    {
        UpdateFovs();

        _camera.fieldOfView = _deadFieldOfView;

        _finalDespawnTime = 0.0f;
    }

    private void UpdateFovs()
    {
        _advancedVideoConfig = Game.Instance.Config.Video.Advanced;

        // Each ratio scales the configured angle, and the result is clamped to 1 to 170 degrees:
        // at 90 degrees, ratio 1.2 gives 108, and ratio 2 gives 180, clamped to 170.
        _boostFieldOfView = Mathf.Clamp(_advancedVideoConfig.FieldOfView * BoostFieldOfViewRatio, 1.0f, 170.0f);
        _deadFieldOfView = Mathf.Clamp(_advancedVideoConfig.FieldOfView * DeadFieldOfViewRatio, 1.0f, 170.0f);
        _drunkFieldOfView = Mathf.Clamp(_advancedVideoConfig.FieldOfView * DrunkFieldOfViewRatio, 1.0f, 170.0f);
    }

    private void LateUpdate()
    {
        // Recomputed every frame so toggling the drunk state changes the resting angle right away.
        _neutralFieldOfView = Controls.IsDrunk ? _drunkFieldOfView : _advancedVideoConfig.FieldOfView;

        Player player = Player.Instance;

        if (player != null)
        {
            // Match the position and rotation of the eyes

            transform.position = player.Eyes.position;
            transform.rotation = player.Eyes.rotation;

            // Tween the field of view according to the player's state

            if (player.LifeState == PlayerLifeState.Dead || player.LifeState == PlayerLifeState.Despawning)
            {
                if (Level.Instance.State == LevelState.Stopping)
                {
                    // Scaled delta time, so the curve stops advancing while Time.timeScale is 0.
                    _finalDespawnTime += Time.deltaTime;

                    // Runs from 0 to 1 over the player's despawn duration, then holds at 1. The
                    // curve's value is the field of view eased toward.
                    float relativeTime = Mathf.Clamp01(_finalDespawnTime / player.DespawnDuration);

                    // Lerp with t equal to deltaTime times strength closes a fraction of the
                    // remaining gap each frame: at 60 fps and strength 6, t is 0.1, so 10% of the
                    // gap closes per frame; Lerp clamps t above 1, which jumps straight to the
                    // target.
                    _camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView,
                        DespawnFieldOfViewCurve.Evaluate(relativeTime), Time.deltaTime * DespawnFieldOfViewGrowthStrength);
                }
                else if (_camera.fieldOfView != _deadFieldOfView)
                {
                    _camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, _deadFieldOfView,
                        Time.deltaTime * DeadFieldOfViewGrowthStrength);

                    // Exponential easing never lands exactly on the target, so snapping within 0.1
                    // degrees lets the inequality check above stop further updates.
                    if (Mathf.Abs(_camera.fieldOfView - _deadFieldOfView) <= 0.1f)
                    {
                        _camera.fieldOfView = _deadFieldOfView;
                    }
                }
            }
            else
            {
                if (player.IsBoosting)
                {
                    // Growth waits until the boost has lasted more than 0.025 seconds, so a very
                    // short boost does not widen the view.
                    if (_camera.fieldOfView != _boostFieldOfView && player.BoostTime > 0.025f)
                    {
                        _camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, _boostFieldOfView,
                            Time.deltaTime * BoostFieldOfViewGrowthStrength);

                        if (Mathf.Abs(_camera.fieldOfView - _boostFieldOfView) <= 0.1f)
                        {
                            _camera.fieldOfView = _boostFieldOfView;
                        }
                    }
                }
                else if (_camera.fieldOfView != _neutralFieldOfView)
                {
                    // Not Alive here means a life state other than Alive, Dead or Despawning,
                    // since the first branch already took those two.
                    if (player.NoBoostTime > 0.025f || player.LifeState != PlayerLifeState.Alive)
                    {
                        // We want the FOV to shrink at a faster rate when we stop boosting, since that's when
                        // the camera is switching from front-facing to downward-facing. However, if the player
                        // is falling off the level, we want to take it nice and slow.

                        float fieldOfViewShrinkStrength = (player.LifeState == PlayerLifeState.Alive)
                            ? ((Level.Instance.State == LevelState.Starting) ? SpawnFieldOfViewShrinkStrength : BoostFieldOfViewShrinkStrength)
                            : DeadFieldOfViewShrinkStrength;

                        _camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, _neutralFieldOfView,
                            Time.deltaTime * fieldOfViewShrinkStrength);

                        if (Mathf.Abs(_camera.fieldOfView - _neutralFieldOfView) <= 0.1f)
                        {
                            _camera.fieldOfView = _neutralFieldOfView;
                        }
                    }
                }
            }
        }
    }

    private void OnDimensionSet(Dimension dimension)
    {
        // Shift binds tighter than |, so this adds one bit to the neutral mask: layer 9 adds 1 <<
        // 9, which is 512.
        _camera.cullingMask = NeutralCullingMask | 1 << DimensionUtils.DimensionToLayer(dimension);
        _camera.backgroundColor = (dimension == Dimension.Positive) ? PositiveBackgroundColor : NegativeBackgroundColor;

        GetComponent<AudioReverbZone>().enabled = (dimension == Dimension.Negative);

        if (HUD.Instance != null)
        {
            HUD.Instance.SetCrosshairDimension(dimension);
        }
    }

    private void OnAdvancedVideoConfigApplied(GameAdvancedVideoConfig advancedVideoConfig)
    {
        UpdateFovs();
    }
}
