/*
 * Runs one level scene as a singleton component. Awake caches the scene's tiles, boosters,
 * terminals, gates, rifts and root rigidbodies and subscribes to their events. Start then launches
 * coroutines that spawn the background, player and HUD and move the level into the Started state.
 * A LevelState field gates behaviour: pausing, out-of-bounds checks and statistics run only in
 * particular states, and the async transitions hold intermediate states while screen wipes play.
 * Each frame a respawn snapshot is refreshed while the player stands on a safe tile, and deaths
 * restore it. Static fields carry the speedrun timer across level loads, and reaching the goal
 * records progress and achievements before the summary menu is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Normal flow is Starting to Started, then Started, Pausing, Paused, Unpausing and back to
/// Started; StopAsync sets Stopping and then Stopped from whatever state it is called in.
/// </summary>
public enum LevelState
{
    Starting,
    Started,
    Pausing,
    Paused,
    Unpausing,
    Stopping,
    Stopped
}

/// <summary>
/// Each cause is tallied in its own statistics counter by RespawnPlayerAsync.
/// </summary>
public enum PlayerCauseOfDeath
{
    OutOfBounds,
    Laser
}

/// <summary>
/// Raised by RespawnPlayerAsync after the death counters are updated and before the player is moved
/// back to the respawn point.
/// </summary>
public delegate void PlayerDeathHandler(PlayerCauseOfDeath causeOfDeath);

/// <summary>
/// Runs a single level.
/// </summary>
public class Level : MonoBehaviour
{
    #region Delegates
    
    /// <summary>
    /// Handles the event fired when the player dies.
    /// </summary>
    public event PlayerDeathHandler PlayerDied;
    
    #endregion
    
    #region Constants
    
    // Wipe-related durations.
    public const float StartDuration = 2f;
    /// <summary>
    /// OnGoalReachedAsync waits StopDuration minus the wipe duration before closing the wiper; with
    /// a 0.5 s wipe, for example, that wait is 1.5 s.
    /// </summary>
    public const float StopDuration = 2f;
    public const float PauseDuration = 1f;
    public const float UnpauseDuration = 1f;
    
    // Thumbnail camera dimensions and framing.
    public const int ThumbnailWidth = 640;
    public const int ThumbnailHeight = 480;
    public const float ThumbnailOrthographicSize = 5f;
    
    // Player respawn constants.
    public const float RespawnHeight = 0.65f;
    
    #endregion
    
    #region Public fields
    
    /// <summary>
    /// World-space box the player must stay inside while the level is Started and the player is
    /// alive; leaving it triggers an OutOfBounds respawn.
    /// </summary>
    public Bounds DeathBoxBounds;
    
    /// <summary>
    /// Copied onto the spawned BackgroundObject; a farness override of 0 keeps the prefab's own
    /// FarnessFactor.
    /// </summary>
    public Vector3 BackgroundOffset;
    public float BackgroundFarnessOverride;
    
    /// <summary>
    /// Both prefabs are optional. Without a HUD prefab, StartAsync also skips the StartDuration
    /// wait and reaches Started one frame later.
    /// </summary>
    public GameObject BackgroundPrefab;
    public GameObject HudPrefab;
    
    #endregion
    
    #region Non-public fields
    
    /// <summary>
    /// Read once in Awake, so later changes to Physics.gravity are not reflected here.
    /// </summary>
    float _gravityMagnitude;
    
    /// <summary>
    /// Found by scene name. Drives the chapter math, the perfect-run check, speedrun chaining and
    /// progress saving.
    /// </summary>
    int _levelIndex;
    LevelState _state;
    
    /// <summary>
    /// These arrays are snapshots taken in Awake; objects created afterwards are not in them. Each
    /// positive or negative array is a filter of the full array.
    /// </summary>
    Tile[] _tiles;
    Tile[] _positiveTiles;
    Tile[] _negativeTiles;
    LevelSpawn _spawn;
    LevelGoal _goal;
    Gate[] _gates;
    ScriptedTrack[] _scriptedTracks;
    Booster[] _boosters;
    Booster[] _positiveBoosters;
    Booster[] _negativeBoosters;
    Terminal[] _terminals;
    Terminal[] _positiveTerminals;
    Terminal[] _negativeTerminals;
    Rift[] _rifts;
    /// <summary>
    /// A list because crossers register and unregister at runtime; entries whose objects were
    /// destroyed are pruned every frame.
    /// </summary>
    List<RiftCrosser> _riftCrossers;
    /// <summary>
    /// Transforms of root rigidbodies only; their poses are saved in the respawn snapshot and
    /// restored on death.
    /// </summary>
    Transform[] _movables;
    Player _player;
    
    LevelStatistics _statistics;
    /// <summary>
    /// Last safe pose of the player and the level, written by UpdateRespawnInfo and read by
    /// RespawnPlayerAsync.
    /// </summary>
    LevelRespawnInfo _respawnInfo;
    
    /// <summary>
    /// Player rift crossings not yet reported to the Monochromatized achievement.
    /// UpdateDimensionChangeBufferAsync flushes it at most once every 5 unscaled seconds.
    /// </summary>
    int _dimensionChangeBuffer;
    
    GameObject _backgroundGo;
    
    /// <summary>
    /// Assigned in Start. StartAsync, Quit and UpdateStatistics read it, so none of them may run
    /// before Start.
    /// </summary>
    GameGameplayConfig _gameplayConfig;
    
    // Thumbnail framing parameters.
    public Vector3 ThumbnailFocus = new Vector3(0, 0, 0);
    public Vector3 ThumbnailCameraOffsetDirection = new Vector3(0, 1, 0);
    
    /// <summary>
    /// The statics outlive any one Level. An expected index of -1 means no speedrun chain is
    /// active; otherwise it is the index the next timed level must have.
    /// </summary>
    static Level _instance;
    static float _speedrunTime;
    static int _expectedSpeedrunLevelIndex = -1;
    
    #endregion

    // Get the singleton.
    public static Level Instance
    {
        // Set by the first Level to run Awake, and cleared in OnDestroy only by that same Level.
        get { return _instance; }
    }
    
    // Get a reference to the speedrun timer.
    public static float SpeedrunTime
    {
        get { return _speedrunTime; }
    }

    // Get the name of the level.
    public string LevelName
    {
        get { return Application.loadedLevelName; }
    }

    // Get the index of this level.
    public int LevelIndex
    {
        get { return _levelIndex; }
    }

    // Get the index of the chapter that this level is in.
    public int ChapterIndex
    {
        // Integer division; with 8 levels per chapter, for example, index 13 gives chapter 1.
        get { return _levelIndex / Game.NumLevelsPerChapter; }
    }

    // Get the index of this level within its chapter.
    public int ChapterLevelIndex
    {
        // With 8 levels per chapter, index 13 gives level 5 within its chapter.
        get { return _levelIndex % Game.NumLevelsPerChapter; }
    }
    
    // Get the state of the level.
    public LevelState State
    {
        get { return _state; }
    }
    
    // Get a reference to the tiles present in the level.
    public Tile[] Tiles
    {
        get { return _tiles; }
    }
    
    // Get a reference to the positive tiles present in the level.
    public Tile[] PositiveTiles
    {
        get { return _positiveTiles; }
    }
    
    // Get a reference to the negative tiles present in the level.
    public Tile[] NegativeTiles
    {
        get { return _negativeTiles; }
    }
    
    // Get a reference to the spawn.
    public LevelSpawn Spawn
    {
        get { return _spawn; }
    }
    
    // Get a reference to the goal.
    public LevelGoal Goal
    {
        get { return _goal; }
    }
    
    // Get a reference to the gates.
    public Gate[] Gates
    {
        get { return _gates; }
    }
    
    // Get a reference to the boosters present in the level.
    public Booster[] Boosters
    {
        get { return _boosters; }
    }
    
    // Get a reference to the scripted tracks.
    public ScriptedTrack[] ScriptedTracks
    {
        get { return _scriptedTracks; }
    }
    
    // Get a reference to the terminals present in the level.
    public Terminal[] Terminals
    {
        get { return _terminals; }
    }
    
    // Get a reference to the positive terminals present in the level.
    public Terminal[] PositiveTerminals
    {
        get { return _positiveTerminals; }
    }
    
    // Get a reference to the negative terminals present in the level.
    public Terminal[] NegativeTerminals
    {
        get { return _negativeTerminals; }
    }
    
    // Get a reference to the rifts present in the level.
    public Rift[] Rifts
    {
        get { return _rifts; }
    }

    // Get a list of all the rift crossers present in the level.
    public RiftCrosser[] RiftCrossers
    {
        // ToArray returns a new copy on each call, so callers can iterate over it while crossers
        // register or unregister.
        get { return _riftCrossers.ToArray(); }
    }

    // Get a reference to the level statistics.
    public LevelStatistics Statistics
    {
        get { return _statistics; }
    }
    
    // Get the gravity factor for the level.
    public float GravityMagnitude
    {
        get { return _gravityMagnitude; }
    }
    
    // Check if this run could be considered "perfect".
    public bool WasPerfectRun
    {
        // Statistics are created in Start, so before Start this returns false.
        get {
            if (_statistics == null) return false;
            // A run counts as perfect when terminal activations do not exceed the level's required
            // action count.
            return _statistics.NumTerminalActivations <= 
                Game.Instance.GetLevelRequiredActions(_levelIndex);
        }
    }
    
    /// <summary>
    /// Awake invoked by Unity.
    /// </summary>
    void Awake()
    {
        // Load singletons if they don't exist (level editor).
        if (Game.Instance == null) {
            // Without a Game singleton, the scene name is stored in Game.LevelToTest and the
            // "game" scene is loaded. The return skips all caching below.
            Game.LevelToTest = Application.loadedLevelName;
            Application.LoadLevel("game");return;
        }
        // A second Level leaves the existing instance in place.
        if (_instance == null)  {
            _instance = this;
        }
        
        // Cache the magniture of the gravity vector.
        _gravityMagnitude = Physics.gravity.magnitude;
        
        // Cache some other data.
        _levelIndex = Game.Instance.GetLevelIndex(Application.loadedLevelName);
        
        // Cache references to everything.
        _tiles = FindObjectsOfType<Tile>();
        // Split by the dimension each object had at Awake time.
        _positiveTiles = _tiles.Where(t => DimensionUtils.GetDimension(t) == Dimension.Positive).ToArray();
        _negativeTiles = _tiles.Where(t => DimensionUtils.GetDimension(t) == Dimension.Negative).ToArray();
        _scriptedTracks = FindObjectsOfType<ScriptedTrack>();
        _boosters = FindObjectsOfType<Booster>();
        _positiveBoosters = _boosters.Where(t => DimensionUtils.GetDimension(t) == Dimension.Positive).ToArray();
        _negativeBoosters = _boosters.Where(t => DimensionUtils.GetDimension(t) == Dimension.Negative).ToArray();
        _terminals = FindObjectsOfType<Terminal>();
        _positiveTerminals = _terminals.Where(t => DimensionUtils.GetDimension(t) == Dimension.Positive).ToArray();
        _negativeTerminals = _terminals.Where(t => DimensionUtils.GetDimension(t) == Dimension.Negative).ToArray();
        // The scene needs a LevelSpawn and a LevelGoal: the goal is subscribed to below and the
        // spawn is used in StartAsync, so a missing one throws.
        _spawn = FindObjectOfType<LevelSpawn>();
        _goal = FindObjectOfType<LevelGoal>();
        _gates = FindObjectsOfType<Gate>();
        _rifts = FindObjectsOfType<Rift>();
        _riftCrossers = new List<RiftCrosser>();
        // Rigidbodies with a parent are left out, so only root objects are snapshotted and
        // restored.
        _movables = FindObjectsOfType<Rigidbody>()
            .Where(r => r.transform.parent == null) // Don't take moving platforms into account.
            .Select(r => r.transform)
            .ToArray();
        
        // Listen for events.
        _goal.Reached += this.OnGoalReached;
        // Each gate has a positive and a negative rift, and both report to OnRiftCrossed.
        foreach (var gate in _gates) {
            gate.PositiveRift.Crossed += this.OnRiftCrossed;
            gate.NegativeRift.Crossed += this.OnRiftCrossed;
        }
        foreach (var booster in _boosters) {
            booster.Used += this.OnBoosterUsed;
        }
        foreach (var terminal in _terminals) {
            terminal.Activated += this.OnTerminalActivated;
        }
        
        // Initialize data structures.
        _respawnInfo = new LevelRespawnInfo();
    }
    
    /// <summary>
    /// Depends on the statistics created in Start.
    /// </summary>
    void OnBoosterUsed(Booster booster)
    {
        _statistics.NumBoosts++;
    }
    
    /// <summary>
    /// DrawGizmos invoked by Unity.
    /// </summary>
    void OnDrawGizmos()
    {
        // Editor-only drawing: the death box as a red wire cube, and the thumbnail focus as a
        // 0.25-radius sphere.
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(this.DeathBoxBounds.center, this.DeathBoxBounds.size);
        
        Gizmos.DrawSphere(ThumbnailFocus, 0.25f);
    }
    
    /// <summary>
    /// OnDestroy invoked by Unity.
    /// </summary>
    void OnDestroy()
    {
        // Only the registered instance clears the static, so destroying a duplicate Level leaves
        // the active one reachable.
        if (Level._instance == this) {
            Level._instance = null;
        }
        // The level camera stays disabled from here until StartAsync of the next level enables it.
        if (LevelCamera.Instance != null) {
            LevelCamera.Instance.enabled = false;
        }
    }
    
    /// <summary>
    /// Start invoked by Unity.
    /// </summary>
    void Start()
    {
        // Statistics and config must be set before StartAsync runs, because a string-started
        // coroutine executes up to its first yield inside this call.
        _state = LevelState.Starting;
        _statistics = new LevelStatistics();
        _gameplayConfig = Game.Instance.Config.Gameplay;
        
        StartCoroutine("StartAsync");
        StartCoroutine("UpdateDimensionChangeBufferAsync");
    }
    
    /// <summary>
    /// Deal with dimension change buffer updates and achievement updates.
    /// </summary>
    IEnumerator UpdateDimensionChangeBufferAsync()
    {
        // Unscaled time keeps the cooldown running while paused. The first pending crossings are
        // flushed at once; crossings made during the next 5 s go out together in one call.
        var cooldown = 0f;
        while (true) {
            
            if (cooldown > 0) {
                cooldown -= Time.unscaledDeltaTime;
            }
            if (_dimensionChangeBuffer > 0 && cooldown <= 0) {
                SocialManager.Instance.IncrementAchievementSteps(
                    AchievementID.Monochromatized, 
                    _dimensionChangeBuffer
                );
                _dimensionChangeBuffer = 0;
                cooldown = 5;
            }
            
            yield return null;
        }
    }
    
    IEnumerator StartAsync()
    {
        // A speedrun chain starts only at level 0; other levels keep the static timer and expected
        // index as they are.
        _state = LevelState.Starting;
        
        // Keep track of the speedrunner timer. A run from the first level starts from zero.
        if (_levelIndex == 0 && _gameplayConfig.Speedrunner) {
            _expectedSpeedrunLevelIndex = 0;
            _speedrunTime = 0;
        }
        
        // Reset time scale.
        Time.timeScale = 1;
        
        // Clear anything that might be left in dispatch queues.
        Terminal.ClearDispatches();
        
        // Spawn the background.
        if (this.BackgroundPrefab != null) {
            // The background is spawned at the main camera's position.
            _backgroundGo = Instantiate(
                this.BackgroundPrefab,
                Camera.main.transform.position,
                Quaternion.identity
            ) as GameObject;
            _backgroundGo.name = this.BackgroundPrefab.name;
            var backgroundObj = _backgroundGo.GetComponent<BackgroundObject>();
            backgroundObj.Offset = this.BackgroundOffset;
            // Zero means no override.
            if (this.BackgroundFarnessOverride != 0) {
                backgroundObj.FarnessFactor = this.BackgroundFarnessOverride;
            }
        }
        
        // Spawn the player.
        _player = _spawn.SpawnPlayer();
        
        // Enable the camera.
        if (LevelCamera.Instance != null) {
            // Enabled here and disabled again in OnDestroy.
            LevelCamera.Instance.enabled = true;
        }
        
        // Take the initial respawn point snapshot.
        _respawnInfo.PlayerPosition = _player.transform.position;
        // The first snapshot is the spawn pose, so a death before any safe tile is reached sends
        // the player back to the spawn.
        _respawnInfo.PlayerRotation = _player.transform.rotation;
        _respawnInfo.PlayerDimension = DimensionUtils.GetDimension(_player);

        // Message everything.
        foreach (var entity in FindObjectsOfType<GameObject>()) {
            // SendMessage goes to each GameObject found; objects without an OnLevelStarted method
            // are skipped because of DontRequireReceiver.
            entity.SendMessage("OnLevelStarted", SendMessageOptions.DontRequireReceiver);
        }
        
        // Start the menu.
        Application.LoadLevelAdditive("menu");
        
        // Spawn HUD.
        if (this.HudPrefab != null) {
            var hudGo = Instantiate(
                this.HudPrefab,
                Vector3.zero,
                Quaternion.identity
            ) as GameObject;
            hudGo.name = this.HudPrefab.name;
            // The crosshair starts in the player's spawn dimension.
            HUD.Instance.SetCrosshairDimension(DimensionUtils.GetDimension(_player));

            // HACK: Since we can't get MonoBehaviour.Start to be delayed as well,
            // fade in the crosshair manually separate from HUD.
            HUD.Instance.Crosshair.gameObject.SetActive(false);
            // The state stays Starting during this wait, so pausing, out-of-bounds checks and
            // statistics remain off through the intro.
            yield return new WaitForSeconds(StartDuration);
            HUD.Instance.Crosshair.gameObject.SetActive(true);
        }
        
        // One more frame passes before the level counts as Started.
        yield return null;
        
        _state = LevelState.Started;
    }
    
    public void StopImmediate()
    {
        // With immediate set to true, StopAsync never yields, so it runs to Stopped within this
        // call. That lets Retry, Quit and GoToNextLevel hand over to Game right after.
        StartCoroutine("StopAsync", true);
    }
    
    IEnumerator StopAsync(bool immediate)
    {
        // Stopping takes the level out of Started, so out-of-bounds checks, statistics and pausing
        // stop at once.
        _state = LevelState.Stopping;
        
        // Reset time scale.
        Time.timeScale = 1;
        
        // Clear anything that might be left in dispatch queues.
        Terminal.ClearDispatches();
        
        // Message everything.
        foreach (var entity in FindObjectsOfType<GameObject>()) {
            entity.SendMessage("OnLevelStopped", SendMessageOptions.DontRequireReceiver);
        }
        
        // Despawn player.
        if (_player != null) {
            // The reference is cleared after Despawn so later stops and UpdateRespawnInfo skip the
            // player.
            _player.Despawn(true);
            _player = null;
        }
        
        // Cover up the rest of the stuff.
        HUD.Instance.Crosshair.gameObject.SetActive(false);
        // After a goal, the HUD stays visible for StopDuration while the close animation plays.
        if (!immediate) {
            yield return new WaitForSeconds(StopDuration);
        }
        HUD.Instance.Hide();
        
        _state = LevelState.Stopped;
    }
    
    public void Pause()
    {
        // Pause is accepted only from Started, so repeated presses during Pausing or Stopping are
        // ignored.
        if (_state != LevelState.Started) {
            return;
        }
        
        StartCoroutine("PauseAsync");
    }
    
    public void Unpause()
    {
        // Unpause is accepted only once the pause wipe has fully finished.
        if (_state != LevelState.Paused) {
            return;
        }
        
        StartCoroutine("UnpauseAsync");
    }
    
    public void Retry()
    {
        // The level is stopped before Game restarts it, so the stop messages and the despawn reach
        // this level's objects.
        this.StopImmediate();
        Game.Instance.RestartLevel();
    }
    
    public void Quit(bool goalReached)
    {
        // Clear speedrunner timer if restart
        if (_gameplayConfig.Speedrunner && !goalReached)
        {
            // Leaving without reaching the goal ends the speedrun chain.
            _speedrunTime = 0;
            _expectedSpeedrunLevelIndex = -1;
        }
        StopImmediate();
        Game.Instance.GoHome();
    }
    
    public void GoToNextLevel()
    {
        // The stop runs synchronously before Game moves on.
        StopImmediate();
        Game.Instance.GoToNextLevel();
    }
    
    IEnumerator PauseAsync()
    {
        // Time scale is set to 0 before the wipe, so the wipe loops count unscaled time; scaled
        // waits would never finish while paused.
        _state = LevelState.Pausing;
        
        // Pause all the gameplay things.
        Time.timeScale = 0;
        
        // Message everything.
        foreach (var entity in FindObjectsOfType<GameObject>()) {
            entity.SendMessage("OnLevelBeginPausing", SendMessageOptions.DontRequireReceiver);
        }
        
        // The screen closes, the HUD is swapped for the pause menu while hidden, and then it
        // reopens.
        Wiper.Instance.Close();
        var timePassed = 0f;
        while (timePassed < Wiper.Instance.WipeDuration) {
            timePassed += Time.unscaledDeltaTime;
            yield return null;
        }
        
        HUD.Instance.Hide();
        GameMenu.Instance.Show("pause");
        
        Wiper.Instance.Open();
        timePassed = 0f;
        while (timePassed < Wiper.Instance.WipeDuration) {
            timePassed += Time.unscaledDeltaTime;
            yield return null;
        }
        
        // Paused is set only after both wipes, which is the state Unpause requires.
        _state = LevelState.Paused;
        
        // Message everything.
        foreach (var entity in FindObjectsOfType<GameObject>()) {
            entity.SendMessage("OnLevelEndPausing", SendMessageOptions.DontRequireReceiver);
        }
    }
    
    IEnumerator UnpauseAsync()
    {
        _state = LevelState.Unpausing;
        
        // Message everything.
        foreach (var entity in FindObjectsOfType<GameObject>()) {
            entity.SendMessage("OnLevelBeginUnpausing", SendMessageOptions.DontRequireReceiver);
        }
        
        // Mirrors PauseAsync, but time scale returns to 1 only after the reopening wipe, so
        // gameplay stays frozen until the screen is clear.
        Wiper.Instance.Close();
        var timePassed = 0f;
        while (timePassed < Wiper.Instance.WipeDuration) {
            timePassed += Time.unscaledDeltaTime;
            yield return null;
        }
        
        HUD.Instance.Show();
        GameMenu.Instance.Hide();
        
        Wiper.Instance.Open();
        timePassed = 0f;
        while (timePassed < Wiper.Instance.WipeDuration) {
            timePassed += Time.unscaledDeltaTime;
            yield return null;
        }
        
        // Unpause all the gameplay things.
        Time.timeScale = 1;
        
        _state = LevelState.Started;
        
        // Message everything.
        foreach (var entity in FindObjectsOfType<GameObject>()) {
            entity.SendMessage("OnLevelEndUnpausing", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void RegisterRiftCrosser(RiftCrosser crosser)
    {
        // No duplicate check; Remove takes out only the first matching entry.
        _riftCrossers.Add(crosser);
    }

    public void UnregisterRiftCrosser(RiftCrosser crosser)
    {
        _riftCrossers.Remove(crosser);
    }
    
    /// <summary>
    /// Any dimension other than Positive or Negative returns null. The same holds for GetBoosters
    /// and GetTerminals.
    /// </summary>
    public Tile[] GetTiles(Dimension dimension)
    {
        switch (dimension) {
            case Dimension.Positive: return _positiveTiles;
            case Dimension.Negative: return _negativeTiles;
        }
        return null;
    }
    
    public Booster[] GetBoosters(Dimension dimension)
    {
        switch (dimension) {
            case Dimension.Positive: return _positiveBoosters;
            case Dimension.Negative: return _negativeBoosters;
        }
        return null;
    }
    
    public Terminal[] GetTerminals(Dimension dimension)
    {
        switch (dimension) {
            case Dimension.Positive: return _positiveTerminals;
            case Dimension.Negative: return _negativeTerminals;
        }
        return null;
    }
    
    public void RespawnPlayer(PlayerCauseOfDeath causeOfDeath)
    {
        // Runs as a coroutine because the reset waits for the wipe.
        StartCoroutine("RespawnPlayerAsync", causeOfDeath);
    }
    
    IEnumerator RespawnPlayerAsync(PlayerCauseOfDeath causeOfDeath)
    {
        // Increment player stats.
        _statistics.NumDeaths++;
        // Counted on every death, whatever the cause.
        SocialManager.Instance.IncrementAchievementSteps(AchievementID.SeanBean, 1);
        if (causeOfDeath == PlayerCauseOfDeath.OutOfBounds) {
            _statistics.NumOutOfBoundsDeaths++;
        } else if (causeOfDeath == PlayerCauseOfDeath.Laser) {
            _statistics.NumLaserDeaths++;
        }
        
        // Signal outward.
        if (this.PlayerDied != null) {
            this.PlayerDied(causeOfDeath);
        }
        
        // Make sure that the player doesn't spawn too close to a Gate.
        foreach (var gate in _gates) {
            // A respawn point within 1 unit of a gate and within 0.25 of its plane on local z,
            // such as z = 0.1, is pushed 0.25 along the forward direction of the rift for the
            // respawn dimension. The change is written into the snapshot, so it persists for later
            // deaths.
            if ((_respawnInfo.PlayerPosition - gate.transform.position).magnitude < 1) {
                // If the player spawns too close to the rift itself, kick them out.
                if (Mathf.Abs(gate.transform.InverseTransformPoint(_respawnInfo.PlayerPosition).z) < 0.25f) {
                    _respawnInfo.PlayerPosition += gate.GetRift(_respawnInfo.PlayerDimension).transform.forward * 0.25f;
                }
            }
        }
        
        // Respawn the player.
        _player.Respawn(_respawnInfo);
        
        // Wait until the player is back in view.
        yield return new WaitForSeconds(Wiper.Instance.WipeDuration);

        // Reset everything.
        foreach (var wire in FindObjectsOfType<Wire>()) {
            // These resets wait one wipe duration so they happen once the player is back in view.
            wire.ClearActivity();
        }
        foreach (var pulse in FindObjectsOfType<Pulse>()) {
            Destroy(pulse.gameObject);
        }
        foreach (var flipper in FindObjectsOfType<Flipper>()) {
            flipper.StopFlipping(true);
        }
        Terminal.ClearDispatches();
        // Movables, scripted tracks and the counters below return to the snapshot taken at the
        // last safe point.
        foreach (var movablePositionPair in _respawnInfo.MovablePositions) {
            movablePositionPair.Key.position = movablePositionPair.Value;
        }
        foreach (var movableRotationPair in _respawnInfo.MovableRotations) {
            movableRotationPair.Key.rotation = movableRotationPair.Value;
        }
        foreach (var scriptedTrackStatePair in _respawnInfo.ScriptedTrackStates) {
            scriptedTrackStatePair.Key.RestoreState(scriptedTrackStatePair.Value);
        }
        // Activations, crossings and boosts made since the snapshot are undone; the death counts
        // are kept.
        _statistics.NumTerminalActivations = _respawnInfo.NumTerminalActivations;
        _statistics.NumRiftCrossings = _respawnInfo.NumRiftCrossings;
        _statistics.NumBoosts = _respawnInfo.NumBoosts;
    }
    
    /// <summary>
    /// Update invoked by Unity.
    /// </summary>
    void Update()
    {
        // Runs every frame in every state; the later steps check the state themselves.
        this.UpdateRifts();
        this.UpdateRiftCrossers();
        this.UpdateRespawnInfo();
        this.UpdatePlayerOutOfBounds();
        this.UpdateStatistics();
        this.UpdatePause();
        
        this.UpdateUtility();
    }
    
    void UpdateRifts()
    {
        // CompareRifts sorts by descending distance, so the farthest rift camera gets depth 0 and
        // nearer ones get higher depths and render later.
        Array.Sort(_rifts, CompareRifts);
        for (int i = 0; i < _rifts.Length; i++) {
            _rifts[i].RiftCamera.depth = i;
        }
    }

    void UpdateRiftCrossers()
    {
        // Walking backwards keeps RemoveAt from skipping entries, and the Unity null check also
        // catches destroyed crossers.
        for (int i = _riftCrossers.Count - 1; i >= 0; i--) {
            if (_riftCrossers[i] == null) {
                _riftCrossers.RemoveAt(i);
            }
        }
    }
    
    void UpdateRespawnInfo()
    {
        // The snapshot is taken only while the player is alive, grounded, standing on the last
        // safe tile and no terminal network is busy.
        if (_player != null &&
            _player.LifeState == PlayerLifeState.Alive &&
            _player.IsGrounded &&
            _player.LastSafeTile != null &&
            _player.CurrentTile == _player.LastSafeTile &&
            !Terminal.IsNetworkBusy) {
            var playerTransform = _player.transform;
            var lastSafeTileTransform = _player.LastSafeTile.transform;
            // Whether the player is on the tile's up side in tile space decides whether the
            // respawn point goes 0.65 above or below SafePoint, plus a random offset of up to
            // 0.02.
            var isPseudoAbove = lastSafeTileTransform.InverseTransformPoint(playerTransform.position).y > 0;
            _respawnInfo.PlayerPosition = _player.LastSafeTile.SafePoint + 
                lastSafeTileTransform.up * RespawnHeight * (isPseudoAbove ? 1 : -1) + 
                UnityEngine.Random.insideUnitSphere * 0.02f;
            _respawnInfo.PlayerRotation = playerTransform.rotation;
            // The dimension comes from the safe tile, not from the player.
            _respawnInfo.PlayerDimension = DimensionUtils.GetDimension(lastSafeTileTransform);
            _respawnInfo.NumTerminalActivations = _statistics.NumTerminalActivations;
            _respawnInfo.NumRiftCrossings = _statistics.NumRiftCrossings;
            _respawnInfo.NumBoosts = _statistics.NumBoosts;
            // Entries are overwritten by key, so each track or movable keeps one latest state.
            foreach (var track in _scriptedTracks) {
                _respawnInfo.ScriptedTrackStates[track] = track.GetCurrentState();
            }
            foreach (var movable in _movables) {
                _respawnInfo.MovablePositions[movable] = movable.position;
                _respawnInfo.MovableRotations[movable] = movable.rotation;
            }
        }
    }
    
    /// <summary>
    /// Relies on the player being set by the time the state is Started, and StopAsync leaves
    /// Started before it clears the player.
    /// </summary>
    void UpdatePlayerOutOfBounds()
    {
        if (_state != LevelState.Started) {
            return;
        }
        if (_player.LifeState != PlayerLifeState.Alive) {
            return;
        }
        
        if (!this.DeathBoxBounds.Contains(_player.transform.position)) {
            this.RespawnPlayer(PlayerCauseOfDeath.OutOfBounds);
        }
    }
    
    void UpdateStatistics()
    {
        if (_state != LevelState.Started) {
            return;
        }
        
        // Scaled delta time; the state check already keeps paused time out.
        _statistics.PlayTime += Time.deltaTime;
        if (_player.IsAirborne) {
            _statistics.TotalAirTime += Time.deltaTime;
        }
        
        _statistics.MaxAirTime = Mathf.Max(_statistics.MaxAirTime, _player.AirTime);
        
        // Counts time moving with non-zero input while not drunk; ProcessLevelCompletion unlocks
        // Blank when this stays under 0.5 s.
        if (!Controls.IsDrunk && Controls.Movement != Vector3.zero) {
            _statistics.SoberMovingTime += Time.deltaTime;
        }
        
        // Track speedrunner time.
        if (_gameplayConfig.Speedrunner) {
            // Any time spent in speedrunner mode here makes ProcessLevelCompletion skip the
            // perfection mark.
            _statistics.SpeedrunnerModeTime += Time.deltaTime;
            
            // The timer runs only on the level the chain expects. Loading any other level ends the
            // chain, for example jumping to level 3 when level 1 was expected.
            if (_levelIndex == _expectedSpeedrunLevelIndex) {
                _speedrunTime += Time.deltaTime;
            } else {
                _speedrunTime = 0;
                _expectedSpeedrunLevelIndex = -1;
            }
        }
    }
    
    void UpdatePause()
    {
        // Pausing needs a live player, and unpausing is blocked while the menu shows a dialog.
        if (Controls.Paused) {
            if (_state == LevelState.Started && Player.Instance != null && Player.Instance.LifeState == PlayerLifeState.Alive) {
                this.Pause();
            } else if (_state == LevelState.Paused && !GameMenu.Instance.IsShowingDialog) {
                this.Unpause();
            }
        }
    }
    
    void UpdateUtility()
    {
        if (_state == LevelState.Started) {
            if (Input.GetKeyDown(KeyCode.F6)) {
                
            }
        }
    }

    void OnRiftCrossed(Rift rift, RiftCrosser crosser, Dimension startDimension, Dimension targetDimension)
    {
        // Only crossings by the player's own GameObject count.
        if (_player != null && _player.gameObject == crosser.gameObject) {
            _statistics.NumRiftCrossings++;
            _dimensionChangeBuffer++;
        }
    }
    
    void OnTerminalActivated(Terminal terminal, bool ignoreFocus)
    {
        _statistics.NumTerminalActivations++;
        // Activations with ignoreFocus still count in the statistics but do not advance
        // TerminalIllness.
        if (!ignoreFocus) {
            SocialManager.Instance.IncrementAchievementSteps(AchievementID.TerminalIllness, 1);
        }
    }

    void OnGoalReached()
    {
        // A string-started coroutine so it can wait through the stop and wipe sequence.
        StartCoroutine("OnGoalReachedAsync");
    }
    
    IEnumerator OnGoalReachedAsync()
    {
        // Ignores the goal unless the level is Started, so a second trigger or one during a pause
        // does nothing.
        if (_state != LevelState.Started) {
            yield break;
        }
        
        Game.JustCompletedLevelIndex = _levelIndex;
        // Computed before ProcessLevelCompletion raises HighestCompletedLevelIndex, which would
        // otherwise make this false.
        Game.JustCompletedNewLevel = _levelIndex > SocialManager.Instance.GameProgress.HighestCompletedLevelIndex;
        
        // Mark off completion and process achievements.
        ProcessLevelCompletion(_levelIndex);
        
        // Reset speedrunner timer if failed.
        if (_gameplayConfig.Speedrunner && _levelIndex == _expectedSpeedrunLevelIndex) {
            // Finishing the expected level moves the chain on to the next index and keeps the
            // timer running.
            _expectedSpeedrunLevelIndex++;
        } else {
            _speedrunTime = 0;
            _expectedSpeedrunLevelIndex = -1;
        }
        
        // Begin close animation.
        StartCoroutine("StopAsync", false);
        
        // Wait for the wipe to be finished (a bit early).
        yield return new WaitForSeconds(StopDuration - Wiper.Instance.WipeDuration);
        
        // Wait for the screen to close.
        Wiper.Instance.Close();
        // The summary menu appears while the screen is covered, and the wiper then opens onto it.
        yield return new WaitForSeconds(Wiper.Instance.WipeDuration);
        GameMenu.Instance.Show("summary");
        
        // Finish opening.
        Wiper.Instance.Open();
    }
    
    void ProcessLevelCompletion(int levelIndex)
    {
        // Progress is changed in place and then saved through SocialManager.
        var progress = SocialManager.Instance.GameProgress;
        
        progress.HighestCompletedLevelIndex = 
            Mathf.Max(progress.HighestCompletedLevelIndex, levelIndex);
        
        if (_statistics.SoberMovingTime < 0.5f) {
            SocialManager.Instance.UnlockAchievement(AchievementID.Blank);
        }
        
        // Perfection needs zero speedrunner-mode time and a perfect run; Perfect unlocks once the
        // perfect count reaches Game.NumLevels.
        if (_statistics.SpeedrunnerModeTime == 0 && 
            WasPerfectRun) {
            progress.LevelPerfection[levelIndex] = true;
            if (progress.NumPerfectLevels >= Game.NumLevels) {
                SocialManager.Instance.UnlockAchievement(AchievementID.Perfect);
            }
        }
        
        // Saved before the chapter achievement steps are set below.
        SocialManager.Instance.SaveGame();
        
        // Update chapter achievements.
        var chapterLockedIDs = new[] {
            AchievementID.SimpleAsBlackAndWhite,
            AchievementID.ConfidenceBoost,
            AchievementID.ShockingDevelopment,
            AchievementID.FullGravityOfTheSituation,
        };
        // The loop reads one entry per chapter from the four-entry ID array. With 8 levels per
        // chapter and highest completed index 10, atLevelIndex is 11: chapter 0 gets min(8, 11) =
        // 8, chapter 1 gets min(8, 3) = 3, and chapter 2 gives -5, which ends the loop.
        for (var i = 0; i < Game.NumChapters; i++) {
            var atLevelIndex = progress.HighestCompletedLevelIndex + 1;
            var chapterStartLevelIndex = i*Game.NumLevelsPerChapter;
            var stepsToSet = Mathf.Min(Game.NumLevelsPerChapter, atLevelIndex - chapterStartLevelIndex);
            if (stepsToSet > 0) {
                SocialManager.Instance.SetAchievementSteps(chapterLockedIDs[i], stepsToSet);
            } else {
                break;
            }
        }
    }
    
    static int CompareRifts(Rift a, Rift b)
    {
        // The negation gives descending order, so larger DistanceToCamera values sort first.
        return -a.DistanceToCamera.CompareTo(b.DistanceToCamera);
    }
}
