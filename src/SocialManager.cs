/*
 * Keeps local achievement progress and a GameProgressData save in step with Google Play Games.
 * Update runs a retrying state machine: it signs in, then opens and reads the "default" saved
 * game, and only after that read succeeds does it push dirty game progress and dirty achievements.
 * The public methods change local state and mark it dirty, so all network calls are made from
 * Update or from the callbacks those calls return to. A failed push puts the item back into the
 * dirty state so a later frame tries it again.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Each value has exactly one entry in _achievements, so GetAchievement finds every defined ID.
/// </summary>
public enum AchievementID
{
    SimpleAsBlackAndWhite,
    ConfidenceBoost,
    ShockingDevelopment,
    FullGravityOfTheSituation,
    LaserHairRemoval,
    SpiderPigSpiderPig,
    TerminalIllness,
    Style,
    NoEscape,
    Monochromatized,
    SeanBean,
    Blank,
    Perfect,
}

/// <summary>
/// Raised with the loaded save, or with fresh progress when the save was empty or could not be
/// read.
/// </summary>
public delegate void GameProgressLoadedEventHandler(GameProgressData progress);

public class SocialManager : MonoBehaviour
{
    /// <summary>
    /// Locally-tracked achievement list.
    /// </summary>
    private AchievementData[] _achievements = new AchievementData[]
    {
        new AchievementData { ID = AchievementID.SimpleAsBlackAndWhite, AndroidID = "ACHIEVEMENT_ID_01", MaxSteps = 8 },
        new AchievementData { ID = AchievementID.ConfidenceBoost, AndroidID = "ACHIEVEMENT_ID_02", MaxSteps = 8 },
        new AchievementData { ID = AchievementID.ShockingDevelopment, AndroidID = "ACHIEVEMENT_ID_03", MaxSteps = 8 },
        new AchievementData { ID = AchievementID.FullGravityOfTheSituation, AndroidID = "ACHIEVEMENT_ID_04", MaxSteps = 8 },
        new AchievementData { ID = AchievementID.LaserHairRemoval, AndroidID = "ACHIEVEMENT_ID_05" },
        new AchievementData { ID = AchievementID.SpiderPigSpiderPig, AndroidID = "ACHIEVEMENT_ID_06" },
        new AchievementData { ID = AchievementID.TerminalIllness, AndroidID = "ACHIEVEMENT_ID_07", MaxSteps = 300 },
        new AchievementData { ID = AchievementID.Style, AndroidID = "ACHIEVEMENT_ID_08" },
        new AchievementData { ID = AchievementID.NoEscape, AndroidID = "ACHIEVEMENT_ID_09" },
        new AchievementData { ID = AchievementID.Monochromatized, AndroidID = "ACHIEVEMENT_ID_10" },
        new AchievementData { ID = AchievementID.SeanBean, AndroidID = "ACHIEVEMENT_ID_11" },
        new AchievementData { ID = AchievementID.Blank, AndroidID = "ACHIEVEMENT_ID_12" },
        new AchievementData { ID = AchievementID.Perfect, AndroidID = "ACHIEVEMENT_ID_13" },
    };

    /// <summary>
    /// Starts as default progress so GameProgress can be used before sign-in. OnSavedGameRead
    /// replaces the instance, so a reference taken earlier does not see the loaded data.
    /// </summary>
    private GameProgressData _gameProgress = new GameProgressData();

    /// <summary>
    /// Set by the first Authenticate call and reused afterwards. Every push and saved-game call
    /// goes through it.
    /// </summary>
    private PlayGamesPlatform _playPlatform;

    /// <remarks>
    /// Assigned when a specific saved game file is first opened and remains assigned throughout the 
    /// remainder of the game session.
    /// </remarks>
    private ISavedGameMetadata _gameSaveMetadata;
    /// <summary>
    /// The playtime recorded in the save at the first successful load, taken only while this field
    /// is still zero. Each save adds this session's seconds to it.
    /// </summary>
    private TimeSpan _prevSessionSavedGameTime;

    /// <summary>
    /// Set by SaveGame and by failed save attempts. Update clears it before pushing, so a change
    /// made while a push is in flight sets it again and is pushed on a later frame.
    /// </summary>
    private bool _isGameProgressDirty;

    /// <summary>
    /// Keyed by achievement ID.
    /// </summary>
    private Dictionary<AchievementID, AchievementData> _achievementsById =
        new Dictionary<AchievementID, AchievementData>();

    /// <summary>
    /// All collections of achievement data that must be updated with the remote counterpart.
    /// </summary>
    private HashSet<AchievementData> _dirtyAchievements = new HashSet<AchievementData>();

    /// <summary>
    /// The cooldown until the next authentication retry.
    /// </summary>
    private float _timeUntilAuthRetry;

    /// <summary>
    /// The cooldown until the next game progress load retry.
    /// </summary>
    private float _timeUntilGameLoadRetry;

    /// <summary>
    /// Defines the number of seconds between authentication attempts.
    /// </summary>
    private const float AUTH_RETRY_TIMEOUT = 5f;

    /// <summary>
    /// Defines the number of seconds between game progress loading attempts.
    /// </summary>
    private const float GAME_LOAD_RETRY_TIMEOUT = 5f;

    /// <summary>
    /// Fires once, on the first successful read, because nothing here sets the load status back
    /// from Loaded.
    /// </summary>
    public event GameProgressLoadedEventHandler GameProgressLoaded;

    /// <summary>
    /// Builds and activates the platform with saved games enabled only once. A retry after a failed
    /// sign-in reuses that platform and only repeats the sign-in request.
    /// </summary>
    private void Authenticate()
    {
        if (_playPlatform == null)
        {
            var config = new PlayGamesClientConfiguration.Builder()
                .EnableSavedGames()
                .Build();
            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.Activate();
            // Activate makes Play Games the Social.Active platform, so this cast yields the
            // instance just configured.
            _playPlatform = (PlayGamesPlatform)Social.Active;
        }

        Social.localUser.Authenticate((bool success) =>
        {
            OnAuthenticated(success);
        });
    }

    /// <summary>
    /// Loading and saving share one open call. The mode travels in the callback closure and decides
    /// whether the file is read or committed.
    /// </summary>
    private void LoadGameProgress()
    {
        TryOpenSavedGame(GameSaveFileMode.Loading);
    }

    private void PushGameProgressChanges()
    {
        TryOpenSavedGame(GameSaveFileMode.Saving);
    }

    /// <summary>
    /// Push an achievement change to the Google Play Results API.
    /// </summary>
    /// <remarks>
    /// Removes the achievement from _dirtyAchievements synchronously, adds it back asynchronously if
    /// the remote update fails.
    /// </remarks>
    private void PushAchievementChange(AchievementData achv)
    {
        _dirtyAchievements.Remove(achv);

        // SetStepsAtLeast never lowers remote progress, so a local value that has dropped will not
        // reduce the server's value. A standard achievement (one step) takes no steps and is
        // unlocked instead.
        if (achv.MaxSteps == 1)
        {
            _playPlatform.UnlockAchievement(
                achv.AndroidID,
                (bool success) => { OnAchievementChangePushed(achv, success); });
            return;
        }

        _playPlatform.SetStepsAtLeast(
            achv.AndroidID,
            achv.Steps,
            (bool success) => { OnAchievementChangePushed(achv, success); });
    }

    /// <summary>
    /// Performs checks that may trigger any number of state changes, e.g. failed authentication.
    /// </summary>
    private void PerformChecks()
    {
        // Catches a sign-out that follows a successful sign-in. Dropping to Unauthenticated makes
        // Update start signing in again, while the load status is left as it is.
        if (_authStatus == AuthenticationStatus.Authenticated && !Social.localUser.authenticated)
        {
            _authStatus = AuthenticationStatus.Unauthenticated;
        }
    }

    private void OnAuthenticated(bool success)
    {
        if (success)
        {
            _authStatus = AuthenticationStatus.Authenticated;

            // Sync achievements.
            foreach (var achv in this._achievements)
            {
                // Local steps take the remote values on every successful sign-in, unless progress
                // made before it, still waiting to be pushed, is higher.
                Achievement playAchv = _playPlatform.GetAchievement(achv.AndroidID);
                achv.Steps = Mathf.Max(achv.Steps, playAchv.CurrentSteps);
            }
        }
        else
        {
            Debug.LogWarning("Failed to authenticate.");
            // Update retries once AUTH_RETRY_TIMEOUT, set when this attempt started, has counted
            // down.
            _authStatus = AuthenticationStatus.Unauthenticated;
        }
    }

    private void TryOpenSavedGame(GameSaveFileMode fileMode)
    {
        // UseLongestPlaytime keeps the conflicting version with the greater recorded playtime,
        // which is why each save writes a played time that only grows.
        _playPlatform.SavedGame.OpenWithAutomaticConflictResolution(
            /* filename */ "default",
            DataSource.ReadCacheOrNetwork,
            ConflictResolutionStrategy.UseLongestPlaytime,
            (SavedGameRequestStatus status, ISavedGameMetadata metadata) =>
            {
                OnSavedGameOpened(fileMode, status, metadata);
            });
    }

    private void OnSavedGameOpened(
        GameSaveFileMode fileMode, SavedGameRequestStatus status, ISavedGameMetadata metadata)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            // Kept for the commit below, which passes this field rather than the callback
            // parameter.
            _gameSaveMetadata = metadata;

            if (fileMode == GameSaveFileMode.Loading)
            {
                // Only the first load records the base playtime. A save whose recorded time is
                // zero leaves the field at zero, so a later load would take the value again.
                if (_prevSessionSavedGameTime == TimeSpan.Zero)
                {
                    _prevSessionSavedGameTime = metadata.TotalTimePlayed;
                }

                _playPlatform.SavedGame.ReadBinaryData(metadata, OnSavedGameRead);
            }
            else if (fileMode == GameSaveFileMode.Saving)
            {
                // The total playtime is the sum of the previous session's recorded play time plus 
                // the current session's elapsed seconds.
                TimeSpan newPlaytime = _prevSessionSavedGameTime
                    + TimeSpan.FromSeconds(Time.unscaledTime);

                // For example, 2 hours recorded at load plus a Time.unscaledTime of 600 seconds
                // gives a new played time of 2:10:00.
                var update = new SavedGameMetadataUpdate.Builder()
                    .WithUpdatedPlayedTime(newPlaytime)
                    .Build();

                // Progress is serialized at commit time, so the pushed data includes every change
                // made before this callback ran.
                _playPlatform.SavedGame.CommitUpdate(
                    _gameSaveMetadata,
                    update,
                    SerializationUtils.ToBinary(this._gameProgress),
                    OnSavedGameUpdateCommitted);
            }
        }
        else
        {
            Debug.LogWarning("Failed to open saved game file.");

            if (fileMode == GameSaveFileMode.Loading)
            {
                // Going back to Unloaded lets Update retry the open after GAME_LOAD_RETRY_TIMEOUT.
                _gameLoadStatus = GameLoadStatus.Unloaded;
            }
            else if (fileMode == GameSaveFileMode.Saving)
            {
                // Give up for now, we'll try again later.
                _isGameProgressDirty = true;
            }
        }
    }

    private void OnSavedGameRead(SavedGameRequestStatus status, byte[] bytes)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            // Marked Loaded before parsing, so the SaveGame call below is pushed by the next
            // Update instead of waiting for another load.
            _gameLoadStatus = GameLoadStatus.Loaded;

            // Cleared first so that an empty buffer and a failed deserialization both reach the
            // fresh-save branch. The catch swallows any exception from the binder or the cast.
            _gameProgress = null;
            if (bytes.Length > 0)
            {
                try
                {
                    _gameProgress = SerializationUtils.FromBinary<GameProgressData>(bytes);
                }
                catch { }
            }

            if (_gameProgress == null)
            {
                Debug.LogWarning("Uninitialized or invalid game save data. Creating new save.");
                _gameProgress = new GameProgressData();
                // Marks the fresh progress dirty, which writes it back over the empty or
                // unreadable save.
                SaveGame();
            }

            if (GameProgressLoaded != null)
            {
                GameProgressLoaded(_gameProgress);
            }
        }
        else
        {
            Debug.LogWarning("Failed to read saved game binary data.");
            // Returns to Unloaded, so Update opens and reads the file again after the retry delay.
            _gameLoadStatus = GameLoadStatus.Unloaded;
        }
    }

    private void OnSavedGameUpdateCommitted(SavedGameRequestStatus status, ISavedGameMetadata metadata)
    {
        if (status == SavedGameRequestStatus.Success)
        {
        }
        else
        {
            Debug.LogWarning("Failed to push game progress.");
            // Sets the flag again, so the next Update in the Loaded state reopens the file and
            // commits the current progress.
            _isGameProgressDirty = true;
        }
    }

    /// <summary>
    /// Called when the Google Play Results API for the specific <paramref name="achv"/> is done.
    /// </summary>
    /// <param name="achv">The achievement that was just pushed.</param>
    /// <param name="success">If remote update succeeded.</param>
    private void OnAchievementChangePushed(AchievementData achv, bool success)
    {
        if (success)
        {
        }
        else
        {
            Debug.LogWarning("Failed to push achievement.");
            // Adding it back puts it in the set that Update drains, so the push repeats with
            // whatever the steps are by then.
            _dirtyAchievements.Add(achv);
        }
    }

    /// <summary>
    /// Unauthenticated is zero, the field default, so the first Update starts signing in right
    /// away.
    /// </summary>
    private enum AuthenticationStatus
    {
        Unauthenticated = 0,
        Authenticating = 1,
        Authenticated = 2,
    }

    /// <summary>
    /// Unloaded is the default and the retry timer also starts at zero, so loading begins on the
    /// first Update after sign-in.
    /// </summary>
    private enum GameLoadStatus
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
    }

    private enum GameSaveFileMode
    {
        Loading = 0,
        Saving = 1,
    }

    private static SocialManager _instance;

    private AuthenticationStatus _authStatus;
    private GameLoadStatus _gameLoadStatus;

    public static SocialManager Instance { get { return _instance; } }

    public GameProgressData GameProgress { get { return _gameProgress; } }

    #region Engine Message Functions

    private void Awake()
    {
        // The cast compares references without Unity's overridden null check. The first instance
        // to wake keeps the slot, and later instances still build their own lookup.
        if ((object)_instance == null)
        {
            _instance = this;
        }

        // Initialize the lookup table.
        _achievementsById.Clear();
        // A repeated ID would overwrite an earlier entry. The thirteen IDs in the table are
        // distinct, so all of them can be reached.
        foreach (var achievement in this._achievements)
        {
            this._achievementsById[achievement.ID] = achievement;
        }
    }

    private void OnDestroy()
    {
        // Only the instance that holds the slot clears it.
        if ((object)_instance == this)
        {
            _instance = null;
        }
    }

    #endregion

    /// <summary>
    /// Only sets a flag. The write happens in Update once the save has been loaded, and repeated
    /// calls before then collapse into one push.
    /// </summary>
    public void SaveGame()
    {
        _isGameProgressDirty = true;
    }

    public AchievementData GetAchievement(AchievementID achvId)
    {
        // The dictionary indexer throws KeyNotFoundException for an ID that has no entry.
        return _achievementsById[achvId];
    }

    public void UnlockAchievement(AchievementID achvId)
    {
        AchievementData achv = this.GetAchievement(achvId);

        // An achievement that is already unlocked is not marked dirty again, so repeated unlock
        // calls send nothing to the network.
        if (achv.IsUnlocked)
        {
            return;
        }

        achv.Unlock();
        _dirtyAchievements.Add(achv);
    }

    public void SetAchievementSteps(AchievementID achvId, int steps)
    {
        AchievementData achv = this.GetAchievement(achvId);
        // For example, TerminalIllness has MaxSteps 300, so 350 becomes 300 and -4 becomes 0. If
        // the clamped value equals the current steps, nothing is queued.
        int boundSteps = Mathf.Clamp(steps, 0, achv.MaxSteps);

        if (achv.Steps == boundSteps)
        {
            return;
        }

        achv.Steps = boundSteps;
        _dirtyAchievements.Add(achv);
    }

    public void IncrementAchievementSteps(AchievementID achvId, int increment)
    {
        AchievementData achv = this.GetAchievement(achvId);
        // Steps of 298 plus 5 clamp to 300, which also makes IsUnlocked true. A negative increment
        // clamps at 0.
        int boundSteps = Mathf.Clamp(achv.Steps + increment, 0, achv.MaxSteps);

        if (achv.Steps == boundSteps)
        {
            return;
        }

        achv.Steps = boundSteps;
        _dirtyAchievements.Add(achv);
    }

    /// <summary>
    /// Sign-in gates loading, and loading gates every push. Changes made while offline wait in the
    /// dirty flag and the dirty set until both have succeeded.
    /// </summary>
    private void Update()
    {
        if (_authStatus == AuthenticationStatus.Unauthenticated)
        {
            // The timer starts at zero, so the first attempt is immediate. It is reset when an
            // attempt begins and counts down only while unauthenticated, so a retry comes about
            // five seconds after a failure.
            if (_timeUntilAuthRetry <= 0f)
            {
                // Moving to Authenticating first keeps later frames from starting another sign-in
                // while the callback is pending.
                _authStatus = AuthenticationStatus.Authenticating;
                _timeUntilAuthRetry = AUTH_RETRY_TIMEOUT;
                this.Authenticate();
            }
            else
            {
                _timeUntilAuthRetry -= Time.unscaledDeltaTime;
            }
        }
        else if (_authStatus == AuthenticationStatus.Authenticated)
        {
            if (_gameLoadStatus == GameLoadStatus.Unloaded)
            {
                if (_timeUntilGameLoadRetry <= 0f)
                {
                    // Loading blocks a second open until the callbacks move the status to Loaded
                    // or back to Unloaded.
                    _gameLoadStatus = GameLoadStatus.Loading;
                    _timeUntilGameLoadRetry = GAME_LOAD_RETRY_TIMEOUT;
                    this.LoadGameProgress();
                }
                else
                {
                    _timeUntilGameLoadRetry -= Time.unscaledDeltaTime;
                }
            }
            else if (_gameLoadStatus == GameLoadStatus.Loaded)
            {
                if (_isGameProgressDirty)
                {
                    // Cleared before the push, so a failure callback or a new SaveGame call can
                    // set it again.
                    _isGameProgressDirty = false;
                    this.PushGameProgressChanges();
                }

                // Enumerate a copy via .ToArray() because items are removed from the collection
                // while we're going through it.
                foreach (var dirtyAchv in _dirtyAchievements.ToArray())
                {
                    // Removing it here as well as in PushAchievementChange keeps it out of the set
                    // until a failure or a new change adds it back.
                    _dirtyAchievements.Remove(dirtyAchv);
                    this.PushAchievementChange(dirtyAchv);
                }
            }
        }

        // Runs last, so a sign-out noticed on this frame takes effect on the next Update.
        this.PerformChecks();
    }
}
