/*
 * Runs a single first-person character through spawn, alive, despawn and dead phases as coroutines
 * that switch move, look and action control, gravity and rift crossing on and off. Each frame that
 * time is not paused, Update runs a fixed sequence. A downward ray finds the ground, the tile and
 * the last safe tile, and the body is then carried along with moving ground. Look input picks a
 * focused terminal, input sets the rigidbody velocity and triggers jumps or terminal use, and the
 * body then tilts and settles onto the ground before animations and timers update. Boosting
 * replaces velocity control with a coroutine that eases the position along a booster trajectory
 * until StopBoosting ends it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawning and Despawning last while their coroutines run. Alive is set only when SpawnAsync
/// finishes and Dead at the end of DespawnAsync. In every state but Alive, UpdateTimes zeroes the
/// timers.
/// </summary>
public enum PlayerLifeState
{
    Spawning,
    Alive,
    Despawning,
    Dead
}

public class Player : MonoBehaviour
{
    /// <summary>
    /// Height above the feet where the ground ray starts. Hit distances are measured from this
    /// origin, so subtracting it gives the distance below the feet.
    /// </summary>
    private const float _groundRayHeight = 0.2f;
    /// <summary>
    /// A ground hit must lie less than this below the feet. Jump also lifts the body by this much
    /// along the ground normal.
    /// </summary>
    private const float _maxOnGroundHitDistance = 0.065f;
    /// <summary>
    /// Any hit closer than this below the feet sets _nearGround, which blocks auto-jump and enables
    /// the post-auto-jump drag.
    /// </summary>
    private const float _maxNearGroundHitDistance = 1f;
    private const float _minGroundSlope = 0.1f;

    public float SpawnDuration;
    public float DespawnDuration;
    /// <summary>
    /// Degrees. A hit whose normal is further than this from the body's up is not ground, and a
    /// tile is not entered if its up differs this much or more from the walked normal.
    /// </summary>
    public float MaxGroundSlope;
    public float GroundAlignmentRate;
    public float CarryVelocityFactor;
    public float MaxLookPitch;
    public float MinLookPitch;
    public float MaxGroundSpeed;
    public float MaxAirSpeed;
    /// <summary>
    /// At or below this speed, ground deceleration zeroes horizontal velocity instead of scaling it
    /// down.
    /// </summary>
    public float StoppingSpeed;
    public float GroundAcceleration;
    public float DrunkGroundAcceleration;
    public float GroundDeceleration;
    public float DrunkGroundDeceleration;
    public float AirAcceleration;
    public float JumpVerticalSpeed;
    public float JumpLateralSpeedScale;
    /// <summary>
    /// Seconds of continuous movement input needed before walking off an edge triggers an automatic
    /// jump.
    /// </summary>
    public float AutoJumpWalkTimeThreshold;
    public float AutoJumpStopStrength;
    /// <summary>
    /// Seconds after leaving ground during which a manual jump is still accepted. Auto-jump fires
    /// when air time crosses half of this.
    /// </summary>
    public float GroundlessJumpGracePeriod;
    /// <summary>
    /// ToAngle limits the angle between the eyes' forward and the direction to a terminal. The
    /// FromAngle limits bound the angle between the terminal's forward and the direction back to
    /// the eyes, with a separate limit used inside the near distance.
    /// </summary>
    public float MaxTerminalFocusToAngle;
    public float MaxTerminalFocusFromAngle;
    public float MaxTerminalFocusDistance;
    public float MaxNearTerminalFocusFromAngle;
    public float MaxNearTerminalFocusDistance;
    public float GoalCorrectionStrength;
    /// <summary>
    /// Per-second lerp factor pulling the body toward the boost trajectory point.
    /// </summary>
    public float BoostCorrectionStrength;
    /// <summary>
    /// Per-second lerp factor pulling the body toward the goal point during a final despawn.
    /// </summary>
    public float DespawnAttractorStrength;
    public Transform Hip;
    public Transform Feet;
    public Transform Neck;
    public Transform Head;
    public Transform Eyes;
    public AudioClip SpawnSound;
    public AudioClip DeathSound;
    public AudioClip ThudSound;
    public AnimationCurve SpawnHeightCurve;

    private Collider _mainCollider;
    private Rigidbody _rigidbody;
    private Animation _animation;
    private AudioSource _feetAudio;
    /// <summary>
    /// Half the collider's world-axis vertical extent at Awake. It places the body center above the
    /// ground, spawn and despawn points.
    /// </summary>
    private float _halfHeight;
    private PlayerLifeState _lifeState;
    private float _lookPitch;
    private bool _hasMoveControl;
    private bool _hasLookControl;
    private bool _hasActionControl;
    /// <summary>
    /// _ground is an ancestor of the hit collider (the first with a Rigidbody and no Booster, else
    /// the root) and is null when airborne. _prevGround keeps last frame's value so adhesion can
    /// tell continued contact from new contact.
    /// </summary>
    private Transform _ground;
    private Transform _prevGround;
    private Vector3 _groundPoint;
    private Vector3 _groundNormal;
    /// <summary>
    /// World matrix of _ground from the last tile frame. The current matrix times its inverse gives
    /// one frame of ground motion.
    /// </summary>
    private Matrix4x4 _prevGroundMatrix;
    private Tile _currentTile;
    /// <summary>
    /// Set only when a safe tile's safe region holds the ground point on the third consecutive
    /// frame on that tile. It is never cleared here.
    /// </summary>
    private Tile _lastSafeTile;
    /// <summary>
    /// Counts consecutive frames on the same tile. Frame one gives 0, frame two 1, frame three 2,
    /// which meets the safe-tile test.
    /// </summary>
    private int _numTileFrames;
    private bool _nearGround;
    /// <summary>
    /// Sliding window of per-frame ground translations and their frame times, trimmed to about 0.2
    /// s by UpdateGroundAdhesion.
    /// </summary>
    private List<Vector3> _carryPositionDeltaSamples;
    private List<float> _carryTimeDeltaSamples;
    private float _totalCarrySamplingTime;
    /// <summary>
    /// UpdateMovement applies its airborne stopping drag only after an auto jump.
    /// </summary>
    private bool _wasLastJumpAuto;
    private Booster _booster;
    private bool _isBoosting;
    /// <summary>
    /// Stays true after StopBoosting until the next landing, which keeps auto-jump from firing
    /// while falling out of a boost.
    /// </summary>
    private bool _wasBoosting;
    private float _groundTime;
    private float _moveTime;
    private float _airTime;
    private float _boostTime;
    private float _noBoostTime;
    private float _estimatedBoostDuration;
    private Terminal _focusedTerminal;
    private float _terminalFocusLostTime;
    private float _lastJumpTime;
    private float _lastFootstepTime;
    /// <summary>
    /// StopBoosting raises this to 0.7. UpdateGroundInfo restores the default after its next probe,
    /// so ground lying up to that height above the feet still registers once.
    /// </summary>
    private float _currentGroundRayHeight;
    private bool _isHeadBobbing;
    private bool _batMode;
    private bool _isJumping;
    private GameGameplayConfig _gameplayConfig;
    /// <summary>
    /// Colliders the ground ray skips. The set is cleared when a spawn completes.
    /// </summary>
    private HashSet<Collider> _ignoredGroundObjects;

    private static Player _instance;
    /// <summary>
    /// Depth the center may sink, so it rests at half height minus this above the ground point.
    /// </summary>
    private static float _tilePenetration = 0.05f;

    public static Player Instance => _instance;
    public Collider MainCollider => _mainCollider;
    public PlayerLifeState LifeState => _lifeState;
    public bool HasMoveControl => _hasMoveControl;
    public bool HasLookControl => _hasLookControl;
    public bool HasActionControl => _hasActionControl;
    public Transform Ground => _ground;
    public bool IsGrounded => _ground != null;
    public bool IsAirborne => _ground == null;
    public float GroundTime => _groundTime;
    public float AirTime => _airTime;
    public float BoostTime => _boostTime;
    /// <summary>
    /// Reports 0 while not boosting, because UpdateTimes zeroes _boostTime then.
    /// </summary>
    public float EstimatedBoostProgress => _boostTime == 0f ? 0f : _boostTime / _estimatedBoostDuration;
    public float NoBoostTime => _noBoostTime;
    public bool IsBoosting => _isBoosting;
    public float EstimatedBoostDuration => _estimatedBoostDuration;
    public Tile CurrentTile => _currentTile;
    public Tile LastSafeTile => _lastSafeTile;
    public Terminal FocusedTerminal => _focusedTerminal;

    void Awake()
    {
        // Only the first Player to awake becomes Instance, and OnDestroy clears it only if it
        // still refers to this one.
        if (_instance == null)
            _instance = this;

        _mainCollider = GetComponent<Collider>();
        _rigidbody = GetComponent<Rigidbody>();
        // Bounds are world-axis aligned, so this is the vertical extent at the pose held during
        // Awake.
        _halfHeight = _mainCollider.bounds.size.y / 2f;
        _carryPositionDeltaSamples = new List<Vector3>();
        _carryTimeDeltaSamples = new List<float>();
        _animation = GetComponent<Animation>();
        _animation["player_walking"].speed = 1.4f;
        _animation["player_smooth_walking"].speed = 1.4f;
        _feetAudio = Feet.GetComponent<AudioSource>();
        // Supplies the AutoJump, Speedrunner and HeadBobbing switches that are read every frame.
        _gameplayConfig = Game.Instance.Config.Gameplay;
        _currentGroundRayHeight = _groundRayHeight;
        _ignoredGroundObjects = new HashSet<Collider>();
    }

    void OnDestroy()
    {
        if (_instance == this)
            _instance = null;
    }

    void Start()
    {
        StartCoroutine("SpawnAsync", true);
    }

    public void AddIgnoredGroundObject(Collider collider) { _ignoredGroundObjects.Add(collider); }
    public void RemoveIgnoredGroundObject(Collider collider) { _ignoredGroundObjects.Remove(collider); }

    /// <summary>
    /// Removes all control, gravity and rift crossing and zeroes velocity while the player appears.
    /// Control returns and the state becomes Alive only after the descent animation or the wipe
    /// wait.
    /// </summary>
    private System.Collections.IEnumerator SpawnAsync(bool isInitial)
    {
        _lifeState = PlayerLifeState.Spawning;
        _hasMoveControl = false;
        _hasLookControl = false;
        _hasActionControl = false;
        GetComponent<Gravitator>().enabled = false;
        GetComponent<RiftCrosser>().CanCross = false;
        _rigidbody.angularVelocity = Vector3.zero;
        _rigidbody.velocity = Vector3.zero;
        // Uses the player's current dimension, which RespawnAsync has already set on non-initial
        // spawns.
        DimensionalAmbience.Instance.SnapToDimension(DimensionUtils.GetDimension(this));
        AudioSource.PlayClipAtPoint(SpawnSound, transform.position);

        if (isInitial)
        {
            Transform levelSpawnTransform = LevelSpawn.Instance.transform;
            Vector3 initialSpawnPoint = LevelSpawn.Instance.SpawnPoint.position +
                UnityEngine.Random.insideUnitSphere * 0.02f;
            // The rest point is half a height plus 0.06 above the spawn transform along its up,
            // with the same small random jitter as the start point.
            Vector3 finalSpawnPoint = levelSpawnTransform.position +
                levelSpawnTransform.up * (_halfHeight + 0.06f) + UnityEngine.Random.insideUnitSphere * 0.02f;
            float timePassed = 0f;

            while (timePassed < SpawnDuration)
            {
                float progress = timePassed / SpawnDuration;
                // The lerp runs from final to initial, so the curve value is the fraction of the
                // way back to the start. With SpawnDuration 2 and 1 s passed, progress is 0.5 and
                // the curve at 0.5 sets the blend.
                transform.position = Vector3.Lerp(finalSpawnPoint, initialSpawnPoint,
                    SpawnHeightCurve.Evaluate(progress));
                timePassed += Time.deltaTime;
                yield return null;
            } 
        }
        else
        {
            // Non-initial spawns wait for the wipe that RespawnAsync opened.
            yield return new WaitForSeconds(Wiper.Instance.WipeDuration);
        }

        GetComponent<Gravitator>().enabled = true;
        _hasMoveControl = true;
        _hasLookControl = true;
        _hasActionControl = true;
        GetComponent<RiftCrosser>().CanCross = true;
        _animation.Play("player_idle");
        // Ignored ground colliders are dropped only once the player is back in control.
        _ignoredGroundObjects.Clear();
        _lifeState = PlayerLifeState.Alive;
        yield break;
    }

    /// <summary>
    /// Stops any boost and unfocuses the terminal first, so neither stays active, then freezes
    /// control, gravity and rift crossing.
    /// </summary>
    private System.Collections.IEnumerator DespawnAsync(bool isFinal)
    {
        StopBoosting();
        _lifeState = PlayerLifeState.Despawning;

        if (_focusedTerminal != null)
            _focusedTerminal.IsFocused = false;

        _focusedTerminal = null;
        _hasMoveControl = false;
        _hasLookControl = false;
        _hasActionControl = false;
        GetComponent<Gravitator>().enabled = false;
        GetComponent<RiftCrosser>().CanCross = false;
        _rigidbody.velocity = Vector3.zero;

        // A final despawn draws the body toward a point above the level goal for DespawnDuration.
        // Otherwise the death sound plays and the coroutine waits out the wipe.
        if (isFinal)
        {
            Transform levelGoalTransform = LevelGoal.Instance.transform;
            Vector3 despawnPoint = levelGoalTransform.position + levelGoalTransform.up * (_halfHeight + 0.06f);
            float timePassed = 0f;

            while (timePassed < DespawnDuration)
            {
                float distFromDespawnPoint = Vector3.Distance(transform.position, despawnPoint);

                if (distFromDespawnPoint > 0.01f)
                {
                    // Exponential approach: each frame covers deltaTime times the strength of the
                    // remaining gap (0.016 × 5 = 8%), and within 0.01 it snaps exactly.
                    transform.position = Vector3.Lerp(transform.position, despawnPoint,
                        Time.deltaTime * DespawnAttractorStrength);
                }
                else
                {
                    transform.position = despawnPoint;
                }

                timePassed += Time.deltaTime;
                yield return null;
            } 
        }
        else
        {
            AudioSource.PlayClipAtPoint(DeathSound, transform.position);
            yield return new WaitForSeconds(Wiper.Instance.WipeDuration);
        }

        // The rigidbody still simulates during the wait, so motion is zeroed again before the
        // state becomes Dead.
        _rigidbody.angularVelocity = Vector3.zero;
        _rigidbody.velocity = Vector3.zero;
        _lifeState = PlayerLifeState.Dead;
        yield break;
    }

    /// <summary>
    /// Closes the wipe, runs a non-final despawn, then waits one more wipe duration and a frame. It
    /// then moves the player and sets the player's and camera's dimension while the screen is
    /// covered, and finally opens the wipe and spawns.
    /// </summary>
    private System.Collections.IEnumerator RespawnAsync(LevelRespawnInfo respawnInfo)
    {
        _rigidbody.velocity = Vector3.zero;
        Wiper.Instance.Close();
        yield return StartCoroutine("DespawnAsync", false);
        yield return new WaitForSeconds(Wiper.Instance.WipeDuration);
        yield return null;
        transform.position = respawnInfo.PlayerPosition;
        transform.rotation = respawnInfo.PlayerRotation;
        // Clears pitch and the head, neck and hip rotations so the respawn rotation alone sets the
        // view.
        ResetLook();
        DimensionUtils.SetDimension(this, respawnInfo.PlayerDimension, false);
        DimensionUtils.SetDimension(Camera.main, respawnInfo.PlayerDimension, false);
        Wiper.Instance.Open();
        yield return StartCoroutine("SpawnAsync", false);
    }

    public void Respawn(LevelRespawnInfo respawnInfo) { StartCoroutine("RespawnAsync", respawnInfo); }
    public void Despawn(bool isFinal = false) { StartCoroutine("DespawnAsync", isFinal); }

    void ResetLook()
    {
        _lookPitch = 0f;
        Head.localRotation = Quaternion.identity;
        Neck.localRotation = Quaternion.identity;
        Hip.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Rolls the eyes 180 degrees. UpdateLook inverts look input and UpdateMovement mirrors
    /// strafing so the controls match the flipped view.
    /// </summary>
    public void SetBatMode(bool batMode)
    {
        _batMode = batMode;
        Vector3 eulerAngles = Eyes.localEulerAngles;

        if (_batMode)
            eulerAngles.z = 180f;
        else
            eulerAngles.z = 0f;

        Eyes.localRotation = Quaternion.Euler(eulerAngles);
    }

    /// <summary>
    /// Started by name so StopBoosting's string-based StopCoroutine can end it. The trajectory used
    /// is taken from the booster inside BoostAsync.
    /// </summary>
    public void Boost(Booster booster, Func<float, Vector3> trajectoryFunc)
    {
        StartCoroutine("BoostAsync", booster);
    }

    /// <summary>
    /// Detaches from ground and tile and disables move control and gravity. The duration estimate
    /// is target distance over the fixed horizontal speed, e.g. 12 / 6 = 2 s.
    /// </summary>
    private System.Collections.IEnumerator BoostAsync(Booster booster)
    {
        _booster = booster;
        _isBoosting = true;
        _wasBoosting = true;
        _ground = null;
        _prevGround = null;
        _currentTile = null;
        _estimatedBoostDuration = _booster.TargetDistance / Booster.HorizontalBoostSpeed;
        Func<float, Vector3> trajectoryFunc = booster.GetCurrentTrajectoryFunction();
        _hasMoveControl = false;
        GetComponent<Gravitator>().enabled = false;
        _boostTime = 0f;
        _rigidbody.velocity = Vector3.zero;

        // Loops until StopBoosting clears _isBoosting, and exits quietly if a newer boost has
        // replaced _booster.
        while (_isBoosting)
        {
            if (_booster != booster)
                yield break;

            // Boost time does not advance while paused, so the trajectory resumes where it left
            // off.
            if (Time.timeScale != 0f)
            {
                // The body is eased toward the trajectory point for the current boost time rather
                // than placed on it, so it trails the path.
                transform.position = Vector3.Lerp(transform.position, trajectoryFunc(_boostTime),
                    Time.deltaTime * BoostCorrectionStrength);
                _boostTime += Time.deltaTime;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Stops the coroutine unconditionally, but restores move control and gravity and raises the
    /// next ground probe only if a boost was active.
    /// </summary>
    public void StopBoosting()
    {
        StopCoroutine("BoostAsync");

        if (!_isBoosting)
            return;

        _booster = null;
        _isBoosting = false;
        _hasMoveControl = true;
        _currentGroundRayHeight = 0.7f;
        GetComponent<Gravitator>().enabled = true;
    }

    /// <summary>
    /// Plays at most once per 0.3 s, only when grounded with movement input, with random pitch and
    /// volume.
    /// </summary>
    public void Footstep()
    {
        if (!IsGrounded || Time.time - _lastFootstepTime < 0.3f || Controls.Movement == Vector3.zero)
            return;

        _feetAudio.pitch = UnityEngine.Random.Range(0.6f, 0.8f);
        _feetAudio.volume = UnityEngine.Random.Range(0.6f, 0.9f);
        _feetAudio.Play();
        _lastFootstepTime = Time.time;
    }

    /// <summary>
    /// The delay keeps the sound at least 0.15 s after the last footstep. A footstep 0.05 s ago
    /// gives a delay of 0.1 s, and an older one gives none.
    /// </summary>
    public void PlayJumpEffects()
    {
        _feetAudio.volume = 1f;
        _feetAudio.pitch = 0.8f;
        _feetAudio.PlayDelayed(Mathf.Max(0f, 0.15f - (Time.time - _lastFootstepTime)));
        _animation.CrossFade("player_idle");
        _lastFootstepTime = Time.time;
    }

    public void PlayLandingEffects()
    {
        // Landings during the first second of level play time are silent. Later landings use the
        // same spacing rule as jumps, with 0.2 s.
        if (Level.Instance.Statistics.PlayTime < 1f)
            return;

        _feetAudio.volume = 1f;
        _feetAudio.pitch = 1f;
        _feetAudio.PlayDelayed(Mathf.Max(0f, 0.2f - (Time.time - _lastFootstepTime)));
        _animation.CrossFade("player_idle");
        _lastFootstepTime = Time.time;
    }

    void Update()
    {
        // Nothing updates while paused, and every step below scales by Time.deltaTime.
        if (Time.timeScale == 0f)
            return;

        // Order matters. Ground info feeds adhesion, terminal focus needs the current tile,
        // movement and actions read IsGrounded, and alignment uses this frame's ground point.
        UpdateGroundInfo();
        UpdateGroundAdhesion();
        UpdateLook();
        UpdateMovement();
        UpdateActions();
        UpdateGroundAlignment();
        UpdateAnimations();
        UpdateTimes();
    }

    /// <summary>
    /// Ground probing is skipped for 0.2 s after a jump, so the ray cannot report the ground just
    /// left and cancel the jump.
    /// </summary>
    void UpdateGroundInfo()
    {
        if (Time.time - _lastJumpTime <= 0.2f)
            return;

        // The origin is _currentGroundRayHeight above the feet (center minus half height), and the
        // ray points down the body's own up rather than world down.
        Ray ray = new Ray(transform.position + transform.up * (-_halfHeight + _currentGroundRayHeight),
            -transform.up);
        // Casts 5 units against the player's layer and layer 0. RaycastAll gives no order, so the
        // loop keeps the nearest qualifying hit.
        RaycastHit[] hits = Physics.RaycastAll(ray, 5f, (1 << gameObject.layer) | 1);
        bool onGround = false;
        bool firstOnGround = false;
        _nearGround = false;

        if (hits.Length != 0)
        {
            RaycastHit groundHit = hits[0];
            float minOnGroundHitDistance = float.MaxValue;

            foreach (RaycastHit hit in hits)
            {
                if (hit.collider == _mainCollider || hit.collider.isTrigger ||
                    _ignoredGroundObjects.Contains(hit.collider))
                {
                    continue;
                }

                // With the default 0.2 start, a hit at 0.25 is 0.05 below the feet and can be
                // ground. A hit at 0.3 is 0.1 below and only counts as near.
                float hitDistance = hit.distance - _currentGroundRayHeight;

                if (hitDistance < _maxNearGroundHitDistance)
                {
                    _nearGround = true;

                    if (hitDistance < _maxOnGroundHitDistance)
                    {
                        float groundAngle = Vector3.Angle(transform.up, hit.normal);

                        if (groundAngle <= MaxGroundSlope)
                        {
                            onGround = true;

                            if (hitDistance < minOnGroundHitDistance)
                            {
                                groundHit = hit;
                                minOnGroundHitDistance = hitDistance;
                            }
                        }
                    }
                }
            }

            if (onGround)
            {
                // Landing is the change from no ground to ground, and it also ends the post-boost
                // state.
                if (_ground == null)
                {
                    firstOnGround = true;
                    _wasBoosting = false;
                }

                if (firstOnGround)
                    PlayLandingEffects();

                _ground = groundHit.collider.transform;
                Transform groundColliderTransform = _ground;

                // Climbs to the first ancestor that has a Rigidbody and is not a Booster, or to
                // the root, so adhesion tracks that body's motion.
                while (_ground.parent != null)
                {
                    if (_ground.GetComponent<Rigidbody>() != null &&
                        _ground.GetComponent<Booster>() == null)
                    {
                        break;
                    }

                    _ground = _ground.parent;
                }

                _groundPoint = groundHit.point;
                _groundNormal = groundHit.normal;
                // A walkable surface may adjust the point and normal and may refuse walking. Only
                // such surfaces yield tiles.
                IWalkableSurface walkableSurface = groundColliderTransform.GetComponent(
                    typeof(IWalkableSurface)) as IWalkableSurface;

                if (walkableSurface != null)
                {
                    bool isWalkable = true;
                    walkableSurface.GetWalkingParameters(ref _groundPoint, ref _groundNormal, ref isWalkable);
                    Tile tile = groundColliderTransform.GetComponent<Tile>();
                    Tile prevTile = _currentTile;

                    // The Tile is read without a null check, so a walkable surface collider must
                    // also carry a Tile. The tile counts only if walkable, enabled, and its up is
                    // within MaxGroundSlope of the adjusted normal.
                    if (isWalkable && tile.enabled &&
                        Vector3.Angle(_groundNormal, groundColliderTransform.up) < MaxGroundSlope)
                    {
                        _currentTile = tile;
                    }
                    else
                    {
                        _currentTile = null;
                    }

                    if (_currentTile != null && _currentTile == prevTile)
                        _numTileFrames++;
                    else
                        _numTileFrames = 0;

                    // Promotes the tile to last safe tile on its third consecutive frame, if it is
                    // marked safe and holds the ground point in its safe region.
                    if (_currentTile != null && _currentTile != _lastSafeTile && _numTileFrames >= 2)
                    {
                        if (_currentTile.IsSafe)
                        {
                            if (_currentTile.IsInSafeRegion(_groundPoint))
                                _lastSafeTile = _currentTile;
                        }
                    }
                }
                else
                {
                    _currentTile = null;
                    _numTileFrames = 0;
                }
            }
            else
            {
                _ground = null;
                _groundPoint = Vector3.zero;
                _groundNormal = Vector3.zero;
                _currentTile = null;
                _numTileFrames = 0;
            }
        }
        else
        {
            _ground = null;
            _groundPoint = Vector3.zero;
            _groundNormal = Vector3.zero;
            _currentTile = null;
            _numTileFrames = 0;
        }

        // Finding ground clears the jumping flag, which re-enables manual jumps.
        if (_ground != null)
            _isJumping = false;

        // Restores the default height after the raised probe that follows a boost.
        _currentGroundRayHeight = _groundRayHeight;

        // Fires on the one frame where air time crosses half the grace period after walking off an
        // edge with no ground in reach. With a 0.2 grace, air time 0.09 plus a 0.016 frame crosses
        // 0.1 and jumps.
        if (_gameplayConfig.AutoJump && !_isJumping && !_isBoosting && !_nearGround && !_wasBoosting &&
            !Controls.Jumped && _moveTime >= AutoJumpWalkTimeThreshold && _airTime < GroundlessJumpGracePeriod * 0.5f &&
            _airTime + Time.deltaTime >= GroundlessJumpGracePeriod * 0.5f)
        {
            Jump(true);
        }
    }

    /// <summary>
    /// Applies only while on a tile. When the ground is unchanged since last frame, the player is
    /// moved by the ground's frame motion.
    /// </summary>
    void UpdateGroundAdhesion()
    {
        if (_currentTile != null)
        {
            Matrix4x4 groundMatrix = _ground.localToWorldMatrix;

            if (_ground == _prevGround)
            {
                Matrix4x4 groundMatrix_inv = _ground.worldToLocalMatrix;
                // Ground motion over one frame: the current matrix times the inverse of the
                // previous one.
                Matrix4x4 groundDelta = groundMatrix * _prevGroundMatrix.inverse;
                // The three products reduce to groundDelta times the player's own matrix, so the
                // player takes on the ground's translation and rotation exactly.
                Matrix4x4 rollerMatrix = transform.localToWorldMatrix * groundMatrix_inv;
                Matrix4x4 finalRollerMatrix = groundDelta * rollerMatrix;
                Matrix4x4 newMatrix = finalRollerMatrix * groundMatrix;
                transform.position = newMatrix.GetColumn(3);
                transform.rotation = Quaternion.LookRotation(newMatrix.GetColumn(2), newMatrix.GetColumn(1));
                // Only the translation column of the delta is sampled, together with its frame
                // time.
                _carryPositionDeltaSamples.Add(groundDelta.GetColumn(3));
                _carryTimeDeltaSamples.Add(Time.deltaTime);
                _totalCarrySamplingTime += Time.deltaTime;

                // Drops the oldest samples while more than 0.2 s is stored, always keeping at
                // least one.
                while (_totalCarrySamplingTime > 0.2f && _carryPositionDeltaSamples.Count > 1)
                {
                    _carryPositionDeltaSamples.RemoveAt(0);
                    _totalCarrySamplingTime -= _carryTimeDeltaSamples[0];
                    _carryTimeDeltaSamples.RemoveAt(0);
                }
            }
            else
            {
                // The ground changed, so samples from the previous ground no longer apply.
                _carryPositionDeltaSamples.Clear();
                _carryTimeDeltaSamples.Clear();
                _totalCarrySamplingTime = 0f;
            }

            // Recorded only on tile frames. Airborne frames set _prevGround to null, so each
            // landing starts a fresh window.
            _prevGroundMatrix = groundMatrix;
        }

        _prevGround = _ground;
    }

    /// <summary>
    /// Yaws the body and pitches the head, then finds the nearest terminal in the player's
    /// dimension inside the view cone and decides whether it can take focus.
    /// </summary>
    void UpdateLook()
    {
        if (!_hasLookControl)
            return;

        Vector2 look = Controls.Look;

        if (_batMode)
            look = -look;

        transform.Rotate(0f, look.x, 0f, Space.Self);
        // Pitch moves opposite to vertical input before clamping: pitch 10 with look.y 15 gives
        // -5.
        _lookPitch = Mathf.Clamp(_lookPitch - look.y, MinLookPitch, MaxLookPitch);
        Head.localRotation = Quaternion.Euler(_lookPitch, 0f, 0f);
        Terminal nearestTerminal = null;
        float nearestSqrEyeFocusToDistance = float.PositiveInfinity;
        Vector3 nearestEyeFocus = Vector3.zero;
        Terminal focusedTerminal = null;

        foreach (Terminal terminal in Level.Instance.GetTerminals(DimensionUtils.GetDimension(this)))
        {
            Vector3 eyeFocus = terminal.transform.position - Eyes.position;

            // Cone test against the eyes' forward. Distances are compared squared to avoid roots.
            if (Vector3.Angle(eyeFocus, Eyes.forward) > MaxTerminalFocusToAngle)
                continue;

            float sqrEyeFocusDistance = eyeFocus.sqrMagnitude;

            if (sqrEyeFocusDistance < nearestSqrEyeFocusToDistance)
            {
                nearestTerminal = terminal;
                nearestSqrEyeFocusToDistance = sqrEyeFocusDistance;
                nearestEyeFocus = eyeFocus;
            }
        }

        // Focus requires standing on a tile, more than 0.3 s since focus was last lost, and the
        // terminal within MaxTerminalFocusDistance.
        if (nearestTerminal != null && _currentTile != null &&
            Time.time - _terminalFocusLostTime > 0.3f &&
            nearestSqrEyeFocusToDistance <= MaxTerminalFocusDistance * MaxTerminalFocusDistance)
        {
            // Angle between the terminal's forward and the direction from the terminal to the
            // eyes. A value of 0 means the front face is seen head-on.
            float eyeFocusFromAngle = Vector3.Angle(-nearestEyeFocus, nearestTerminal.transform.forward);

            if (nearestSqrEyeFocusToDistance <= MaxNearTerminalFocusDistance * MaxNearTerminalFocusDistance)
            {
                if (eyeFocusFromAngle <= MaxNearTerminalFocusFromAngle)
                    focusedTerminal = nearestTerminal;
            }
            else
            {
                if (eyeFocusFromAngle <= MaxTerminalFocusFromAngle)
                    focusedTerminal = nearestTerminal;
            }
        }

        // A ray from the camera along the eye-to-terminal direction, on the camera dimension's
        // layer, cancels focus if it hits any collider outside the chosen terminal.
        bool isBlockedFromNearest = false;

        RaycastHit[] hits = Physics.RaycastAll(Camera.main.transform.position, nearestEyeFocus.normalized,
            nearestEyeFocus.magnitude,
            1 << DimensionUtils.DimensionToLayer(DimensionUtils.GetDimension(Camera.main)));

        foreach (RaycastHit hit in hits)
        {
            if (hit.collider.GetComponentInParent<Terminal>() != focusedTerminal)
            {
                isBlockedFromNearest = true;
                break;
            }
        }

        if (isBlockedFromNearest)
            focusedTerminal = null;

        // Focus flags change only when the target switches. Losing focus to nothing stamps the
        // time that blocks refocusing for 0.3 s.
        if (_focusedTerminal != focusedTerminal)
        {
            if (_focusedTerminal != null)
            {
                _focusedTerminal.IsFocused = false;

                if (focusedTerminal == null)
                    _terminalFocusLostTime = Time.time;
            }

            _focusedTerminal = focusedTerminal;

            if (_focusedTerminal != null)
                _focusedTerminal.IsFocused = true;
        }
    }

    /// <summary>
    /// Works in local axes, so horizontal means perpendicular to the player's up, and local
    /// vertical velocity is kept as is.
    /// </summary>
    void UpdateMovement()
    {
        if (!_hasMoveControl)
            return;

        Vector3 velocity = transform.InverseTransformDirection(_rigidbody.velocity);
        Vector3 horizontalVelocity = new Vector3(velocity.x, 0f, velocity.z);
        Vector3 movement = Controls.Movement;

        if (_batMode)
            movement.x = -movement.x;

        // Tests the raw input, while the bat-mode mirrored copy is what gets applied.
        if (Controls.Movement != Vector3.zero)
        {
            if (IsGrounded)
            {
                if (Controls.IsDrunk)
                    horizontalVelocity += movement * DrunkGroundAcceleration * Time.deltaTime;
                else
                    horizontalVelocity += movement * GroundAcceleration * Time.deltaTime;

                float sqrHorizontalSpeed = horizontalVelocity.sqrMagnitude;

                if (sqrHorizontalSpeed > MaxGroundSpeed * MaxGroundSpeed)
                    horizontalVelocity = horizontalVelocity.normalized * MaxGroundSpeed;
            }
            else
            {
                horizontalVelocity += movement * AirAcceleration * Time.deltaTime;
                float sqrHorizontalSpeed = horizontalVelocity.sqrMagnitude;

                if (sqrHorizontalSpeed > MaxAirSpeed * MaxAirSpeed)
                    horizontalVelocity = horizontalVelocity.normalized * MaxAirSpeed;
            }
        }
        else if (IsGrounded)
        {
            // Speed drops linearly: 3 with deceleration 10 over 0.02 s becomes 2.8, and the vector
            // is scaled by 2.8/3. Zero speed takes the zeroing branch whenever StoppingSpeed is
            // not negative.
            float currentSpeed = horizontalVelocity.magnitude;
            float decelerationFactor = Controls.IsDrunk ? DrunkGroundDeceleration : GroundDeceleration;
            float speed = Mathf.Max(0f, currentSpeed - decelerationFactor * Time.deltaTime);

            if (speed > StoppingSpeed)
                horizontalVelocity = (horizontalVelocity * speed) / currentSpeed;
            else
                horizontalVelocity = Vector3.zero;
        }

        // After an auto jump with no input and ground in reach, horizontal speed eases toward zero
        // before landing.
        if (!IsGrounded && _gameplayConfig.AutoJump && _wasLastJumpAuto && _nearGround && movement == Vector3.zero)
        {
            horizontalVelocity = Vector3.Lerp(horizontalVelocity, Vector3.zero,
                Time.deltaTime * AutoJumpStopStrength);
        }

        _rigidbody.velocity = transform.TransformDirection(new Vector3(horizontalVelocity.x, velocity.y,
            horizontalVelocity.z));
    }

    /// <summary>
    /// A jump needs no jump or boost in progress and air time within the grace period, or
    /// speedrunner mode at any air time. Terminal use needs ground and a focused terminal.
    /// </summary>
    void UpdateActions()
    {
        if (!_hasActionControl)
            return;

        if (!_isJumping && !_isBoosting)
        {
            if (_airTime < GroundlessJumpGracePeriod || _gameplayConfig.Speedrunner)
            {
                if (Controls.Jumped)
                    Jump(false);
            }
        }

        if (IsGrounded && Controls.Used && _focusedTerminal != null)
            _focusedTerminal.Activate(false);
    }

    /// <summary>
    /// Clears ground state at once and stamps _lastJumpTime so probing pauses for 0.2 s. The lift
    /// uses the ground normal before it is zeroed below.
    /// </summary>
    void Jump(bool isAuto)
    {
        _wasLastJumpAuto = isAuto;
        _isJumping = true;
        transform.position += _groundNormal * _maxOnGroundHitDistance;
        _ground = null;
        _groundPoint = Vector3.zero;
        _groundNormal = Vector3.zero;
        _currentTile = null;
        _lastJumpTime = Time.time;
        // All in local axes, lateral velocity is scaled and vertical is replaced: (2, -1, 0) with
        // scale 1.5 and jump speed 5 becomes (3, 5, 0).
        Vector3 localVelocity = transform.InverseTransformDirection(_rigidbody.velocity);
        localVelocity.x *= JumpLateralSpeedScale;
        localVelocity.z *= JumpLateralSpeedScale;
        localVelocity.y = JumpVerticalSpeed;
        PlayJumpEffects();
        _rigidbody.velocity = transform.TransformDirection(localVelocity);
    }

    /// <summary>
    /// On a tile, turns the body's up toward the ground normal and pulls the center toward half
    /// height minus _tilePenetration above the ground point.
    /// </summary>
    void UpdateGroundAlignment()
    {
        if (_currentTile != null)
        {
            Vector3 groundNormal = _groundNormal;
            Vector3 groundPoint = _groundPoint;
            float groundAngle = Vector3.Angle(transform.up, groundNormal);

            if (groundAngle > 0 && groundAngle < 45f)
            {
                // The factor is at least 0.25 / angle, roughly a quarter degree per frame for
                // small tilts, and at 0.21 degrees or less it snaps to the normal. Tilts of 45
                // degrees or more are left alone.
                float angleCorrector = 0.25f / groundAngle;
                Vector3 normalUp = groundAngle > 0.21f ? 
                    Vector3.Lerp(transform.up, groundNormal, Mathf.Max(angleCorrector, Time.deltaTime * GroundAlignmentRate)) : 
                    groundNormal;
                transform.rotation = Quaternion.FromToRotation(transform.up, normalUp) * transform.rotation;
            }

            Vector3 groundOffset = groundPoint + transform.up * (_halfHeight - _tilePenetration);
            // A per-second fraction of the offset: 0.5 off with rate 10 over 0.02 s gives 0.1.
            Vector3 positionCorrection = (groundOffset - transform.position) * Time.deltaTime * GroundAlignmentRate;
            
            // Unless jump was pressed, only the part along the body's up is kept, so sliding along
            // the surface is left to movement.
            if (!Controls.Jumped)
            {
                positionCorrection = Vector3.Project(positionCorrection, transform.up);
            }
            
            // Skips corrections shorter than about 0.032 (squared length 0.001). The 0.1 above
            // applies, but a 0.04 offset giving 0.008 does not.
            if (positionCorrection.sqrMagnitude > 0.001f)
            {
                transform.position += positionCorrection;
            }
        }
    }

    /// <summary>
    /// Fades once to the bobbing or smooth walk clip when grounded walking starts, and once back to
    /// idle when it stops. _isHeadBobbing prevents a restart on every frame.
    /// </summary>
    void UpdateAnimations()
    {
        if (IsGrounded && _hasMoveControl && Controls.Movement != Vector3.zero)
        {
            if (!_isHeadBobbing)
            {
                _isHeadBobbing = true;

                if (_gameplayConfig.HeadBobbing)
                    _animation.CrossFade("player_walking", 0.35f);
                else
                    _animation.CrossFade("player_smooth_walking", 0.35f);
            }
        }
        else if (_isHeadBobbing)
        {
            _isHeadBobbing = false;
            _animation.CrossFade("player_idle", 0.35f);
        }
    }

    /// <summary>
    /// Timers run only while Alive. Any other state zeroes the air, ground, boost and no-boost
    /// timers but leaves _moveTime unchanged.
    /// </summary>
    void UpdateTimes()
    {
        if (_lifeState == PlayerLifeState.Alive)
        {
            if (Controls.Movement != Vector3.zero)
                _moveTime += Time.deltaTime;
            else
                _moveTime = 0f;

            if (IsGrounded)
            {
                _groundTime += Time.deltaTime;
                _airTime = 0f;
            }
            else
            {
                _airTime += Time.deltaTime;
                _groundTime = 0f;
            }

            // Boost time advances in BoostAsync and is only zeroed here.
            if (_isBoosting)
            {
                _noBoostTime = 0f;
            }
            else
            {
                _noBoostTime += Time.deltaTime;
                _boostTime = 0f;
            }
        }
        else
        {
            _airTime = 0f;
            _groundTime = 0f;
            _noBoostTime = 0f;
            _boostTime = 0f;
        }
    }

    /// <summary>
    /// Past 0.2 s into a boost, any collision except with the booster's collider ends the boost. A
    /// thud plays when the contact normal's local up component is within ±0.2, meaning the body hit
    /// something from the side.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (_isBoosting && _boostTime > 0.2f && collision.collider != _booster.GetComponent<Collider>())
        {
            StopBoosting();
            if (Mathf.Abs(transform.InverseTransformDirection(collision.contacts[0].normal).y) <= 0.2f)
                AudioSource.PlayClipAtPoint(ThudSound, collision.contacts[0].point);
        }
    }
}
