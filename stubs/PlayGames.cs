// Stand-in for the sign-in, saved-games and achievements service (GooglePlayGames and
// UnityEngine.SocialPlatforms). Sign-in succeeds unless a test says otherwise; one saved game (its
// bytes and played time) and the achievement steps are kept in files under the persistent data
// folder; the achievements screen is printed. Callbacks run at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active { get; set; }
        public static ILocalUser localUser => Active.localUser;
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum UIStatus { Valid = 1 }

    public enum DataSource { ReadCacheOrNetwork }

    public class Achievement
    {
        public int CurrentSteps { get; set; }
    }

    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames() => this;
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus { Success = 1, InternalError = -2 }

    public enum ConflictResolutionStrategy { UseLongestPlaytime }

    public interface ISavedGameMetadata
    {
        TimeSpan TotalTimePlayed { get; }
    }

    public struct SavedGameMetadataUpdate
    {
        internal TimeSpan? PlayedTime;

        public class Builder
        {
            private TimeSpan? _playedTime;

            public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime)
            {
                _playedTime = newPlayedTime;
                return this;
            }

            public SavedGameMetadataUpdate Build() => new SavedGameMetadataUpdate { PlayedTime = _playedTime };
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser, ISavedGameClient
    {
        private static PlayGamesPlatform _instance;
        private bool _authenticated;

        /// <summary>Set by a test to make sign-in fail.</summary>
        public static bool SignInFails;

        /// <summary>Set by a test to make opening the saved game fail.</summary>
        public static bool SavedGameFails;

        public static PlayGamesPlatform Instance => _instance ?? (_instance = new PlayGamesPlatform());

        public ILocalUser localUser => this;
        public bool authenticated => _authenticated;
        public ISavedGameClient SavedGame => this;

        private static string Folder => Application.persistentDataPath;
        private static string SaveFile(string name) => Path.Combine(Folder, "savedgame-" + name + ".bin");
        private static string TimeFile(string name) => Path.Combine(Folder, "savedgame-" + name + ".time");
        private static string AchievementsFile => Path.Combine(Folder, "achievements.txt");

        internal static void Reset()
        {
            _instance = null;
            SignInFails = false;
            SavedGameFails = false;
        }

        /// <summary>
        /// The configuration is not read, so saved games work whether or not EnableSavedGames was
        /// called; the real plugin needs that call.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration) => _instance = new PlayGamesPlatform();

        public static void Activate() => Social.Active = Instance;

        public void Authenticate(Action<bool> callback)
        {
            _authenticated = !SignInFails;
            callback(_authenticated);
        }

        private class Metadata : ISavedGameMetadata
        {
            public string Filename { get; set; }
            public TimeSpan TotalTimePlayed { get; set; }
        }

        /// <summary>
        /// The data source and conflict strategy are ignored; the real client uses them to choose
        /// between conflicting copies of a saved game.
        /// </summary>
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (SavedGameFails || !_authenticated)
            {
                callback(SavedGameRequestStatus.InternalError, null);
                return;
            }
            double seconds = File.Exists(TimeFile(filename)) ? double.Parse(File.ReadAllText(TimeFile(filename)), CultureInfo.InvariantCulture) : 0.0;
            callback(SavedGameRequestStatus.Success, new Metadata { Filename = filename, TotalTimePlayed = TimeSpan.FromSeconds(seconds) });
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            string file = SaveFile(((Metadata)metadata).Filename);
            completedCallback(SavedGameRequestStatus.Success, File.Exists(file) ? File.ReadAllBytes(file) : new byte[0]);
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            Directory.CreateDirectory(Folder);
            string name = ((Metadata)metadata).Filename;
            File.WriteAllBytes(SaveFile(name), updatedBinaryData);
            TimeSpan played = updateForMetadata.PlayedTime ?? metadata.TotalTimePlayed;
            File.WriteAllText(TimeFile(name), played.TotalSeconds.ToString("R", CultureInfo.InvariantCulture));
            callback(SavedGameRequestStatus.Success, new Metadata { Filename = name, TotalTimePlayed = played });
        }

        private static Dictionary<string, int> ReadSteps()
        {
            var steps = new Dictionary<string, int>();
            if (!File.Exists(AchievementsFile)) return steps;
            foreach (string line in File.ReadAllLines(AchievementsFile))
            {
                string[] parts = line.Split('=');
                if (parts.Length == 2) steps[parts[0]] = int.Parse(parts[1], CultureInfo.InvariantCulture);
            }
            return steps;
        }

        /// <summary>Keeps the larger of the stored steps and the given ones.</summary>
        public void SetStepsAtLeast(string achievementId, int steps, Action<bool> callback)
        {
            Dictionary<string, int> all = ReadSteps();
            all[achievementId] = Math.Max(steps, all.TryGetValue(achievementId, out int stored) ? stored : 0);
            Directory.CreateDirectory(Folder);
            File.WriteAllLines(AchievementsFile, all.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value.ToString(CultureInfo.InvariantCulture)));
            // This reports success even when nobody is signed in; the real platform fails such
            // calls.
            callback(true);
        }

        /// <summary>Unlocks a standard achievement: kept as its one step.</summary>
        public void UnlockAchievement(string achievementId, Action<bool> callback) => SetStepsAtLeast(achievementId, 1, callback);

        public Achievement GetAchievement(string achievementId) =>
            new Achievement { CurrentSteps = ReadSteps().TryGetValue(achievementId, out int steps) ? steps : 0 };

        public void ShowAchievementsUI(Action<UIStatus> callback)
        {
            Debug.Log("Achievements:");
            foreach (var pair in ReadSteps().OrderBy(p => p.Key, StringComparer.Ordinal)) Debug.Log("  " + pair.Key + ": " + pair.Value);
            callback(UIStatus.Valid);
        }
    }
}
