/*
 * Boots the game, holds the loaded settings and the level table, and runs every scene change from
 * one persistent singleton. Awake publishes the instance, reads the level table into two parallel
 * arrays indexed by global level index, and loads the config. Start then applies the settings and
 * either jumps straight to a test level or plays two splash scenes before the menu. A global level
 * index is chapter * 8 + position, and the helpers convert between that index, chapter/position
 * pairs and names. Level loads and restarts run as coroutines that close the wiper, show the
 * loading screen, load the scene asynchronously and reopen the wiper, with _isLoadingLevel
 * blocking overlapping loads.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public class Game : MonoBehaviour
{
	/// <summary>
	/// Registry arrays are sized from these, giving NumLevels = 4 * 8 = 32 entries.
	/// </summary>
	public const int NumChapters = 4;
	public const int NumCoreChapters = 4;
	public const int NumLevelsPerChapter = 8;

	/// <summary>
	/// When non-null at Start, the splash screens and menu are skipped and this level is loaded
	/// directly; GoToLevelAsync clears it after the first load.
	/// </summary>
	public static string LevelToTest;
	public static bool JustCompletedNewLevel;
	/// <summary>
	/// -1 stands for no level.
	/// </summary>
	public static int JustCompletedLevelIndex = -1;

	private GameConfig _config;
	/// <summary>
	/// Entries stay null when the levels text has fewer lines than NumLevels.
	/// </summary>
	private string[] _levelNameRegistry;
	/// <summary>
	/// Entries stay 0 for lines with no second column.
	/// </summary>
	private int[] _levelActionsRegistry;
	private GameObject _loadingScreen;
	/// <summary>
	/// Set while GoToLevelAsync or RestartLevelAsync runs, so a second request exits at once;
	/// StartAsync also polls it to wait for the test level.
	/// </summary>
	private bool _isLoadingLevel;

	private static Game _instance;
	public static Game Instance
	{
		get {
			return _instance;
		}
	}

	public string ConfigPath
	{
		get {
			// On macOS this resolves inside the data folder; elsewhere it is the bare relative
			// name.
			return GetPlatformSpecificFolder(string.Empty) + "Parallax.ini";
		}
	}

	public GameConfig Config
	{
		get {
			return _config;
		}
	}

	public string[] LevelNameRegistry
	{
		get {
			return _levelNameRegistry;
		}
	}

	public int[] LevelActionsRegistry
	{
		get {
			return _levelActionsRegistry;
		}
	}

	public static int NumLevels
	{
		get {
			return NumChapters * NumLevelsPerChapter;
		}
	}

	public static int NumCoreLevels
	{
		get {
			return NumCoreChapters * NumLevelsPerChapter;
		}
	}

	/// <summary>
	/// Returns the folder with a trailing separator so a file name can be appended directly, e.g.
	/// "Saves" gives "Saves/" off macOS; an empty base gives "" off macOS and the data folder on
	/// macOS.
	/// </summary>
	public static string GetPlatformSpecificFolder(string pathBase)
	{
		if (Application.platform == RuntimePlatform.OSXPlayer)
		{
			if (pathBase == string.Empty)
			{
				return Application.dataPath + Path.DirectorySeparatorChar;
			}
			else
			{
				return Application.dataPath + Path.DirectorySeparatorChar + pathBase + Path.DirectorySeparatorChar;
			}
		}
		else
		{
			if (pathBase == string.Empty)
			{
				return string.Empty;
			}
			else
			{
				return pathBase + Path.DirectorySeparatorChar;
			}
		}
	}

	void Awake()
	{
		// Assigned first so the objects touched below can reach Game.Instance.
		_instance = this;
		LoadLevelRegistries();
		// Keeps this object and the main camera alive across the splash, menu and level scene
		// loads.
		DontDestroyOnLoad(this);
		DontDestroyOnLoad(Camera.main);
		// Must run before new GameConfig(), because GameUIConfig's constructor reads
		// Localizer.AvailableLanguages.
		Localizer.Initialize();
		_config = new GameConfig();
		_config.Load();
		// Requires a child named loading_screen.
		_loadingScreen = transform.FindChild("loading_screen").gameObject;
	}

	private void LoadLevelRegistries()
	{
		_levelNameRegistry = new string[NumLevels];
		_levelActionsRegistry = new int[NumLevels];
		int index = 0;
		// Splitting on both CR and LF with empty entries removed handles either line ending and
		// skips blank lines; lines starting with "[" are skipped and do not advance the index, so
		// more than NumLevels remaining lines throws.
		foreach (string line in Resources.Load<TextAsset>("levels").text.Split( new char[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries).Where(s => !s.StartsWith("[")))
		{
			// Column 0 is the level name, optional column 1 the required action count parsed
			// culture-invariantly.
			string[] split = line.Split(new char[] { '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
			_levelNameRegistry[index] = split[0];
			if (split.Length >= 2)
			{
				_levelActionsRegistry[index] = int.Parse(split[1], CultureInfo.InvariantCulture);
			}
			++index;
		}
	}

	void Start()
	{
		StartCoroutine("StartAsync");
	}

	private IEnumerator StartAsync()
	{
		_config.Video.Apply();
		_config.Video.Advanced.Apply();
		_config.UI.Apply();
		// Waits one frame after the video and UI settings before any scene change.
		yield return null;

		Cursor.lockState = CursorLockMode.Locked;
		if (LevelToTest != null)
		{
			Camera.main.GetComponent<ColorManager>().enabled = true;
			// GoToLevelAsync sets _isLoadingLevel before its first yield, so the loop below sees
			// it already true.
			GoToLevel(LevelToTest);
			while (_isLoadingLevel) {
				yield return null;
			}
			// Audio and gameplay are applied after the target scene exists, because Apply only
			// messages GameObjects present at call time.
			_config.Audio.Apply();
			_config.Gameplay.Apply();
		}
		else
		{
			Camera.main.GetComponent<ColorManager>().enabled = false;
			Application.LoadLevel("splash1");
			// LoadLevel takes effect at frame end, so one frame passes before polling for the
			// splash's SplashScreen instance.
			yield return null;
			while (SplashScreen.Instance) {
				yield return null;
			}
			yield return null;
			Camera.main.GetComponent<ColorManager>().enabled = true;
			Application.LoadLevel("splash2");
			yield return null;
			while (SplashScreen.Instance) {
				yield return null;
			}
			Application.LoadLevel("menu");
			yield return null;
			_config.Audio.Apply();
			_config.Gameplay.Apply();
			GameMenu.Instance.Show("home");
			Wiper.Instance.Open();
		}
	}

	/// <summary>
	/// Indices below NumChapters map to 'A'..'D'; later ones start at 'X', e.g. 4 gives 'X' and 5
	/// gives 'Y'.
	/// </summary>
	public char GetChapterName(int chapterIndex)
	{
		if (chapterIndex < NumChapters)
		{
			return (char)('A' + chapterIndex);
		}
		return (char)('X' + chapterIndex - NumChapters);
	}

	public int GetLevelIndex(int chapterIndex, int chapterLevelIndex)
	{
		// Chapter 2, level 3 gives 2 * 8 + 3 = 19.
		return (chapterIndex * NumLevelsPerChapter) + chapterLevelIndex;
	}

	public int GetLevelIndex(string levelName)
	{
		// Returns -1 for an unknown name.
		return System.Array.IndexOf(_levelNameRegistry, levelName);
	}

	public string GetLevelName(int chapterIndex, int chapterLevelIndex)
	{
		return GetLevelName(GetLevelIndex(chapterIndex, chapterLevelIndex));
	}

	public string GetLevelName(int levelIndex)
	{
		return _levelNameRegistry[levelIndex];
	}

	public int GetLevelRequiredActions(int levelIndex)
	{
		return _levelActionsRegistry[levelIndex];
	}

	public int GetLevelRequiredActions(int chapterIndex, int chapterLevelIndex)
	{
		return GetLevelRequiredActions(GetLevelIndex(chapterIndex, chapterLevelIndex));
	}

	public int GetLevelRequiredActions(string levelName)
	{
		return GetLevelRequiredActions(GetLevelIndex(levelName));
	}

	public int GetChapterIndex(int levelIndex)
	{
		// Index 19 gives 19 / 8 = chapter 2.
		return levelIndex / NumLevelsPerChapter;
	}

	public int GetChapterLevelIndex(int levelIndex)
	{
		// Index 19 gives 19 % 8 = level 3 within its chapter.
		return levelIndex % NumLevelsPerChapter;
	}

	/// <summary>
	/// Scans forward past unmade or locked levels; -1 means none remains.
	/// </summary>
	public int GetNextAvailableLevelIndex(int currentLevelIndex)
	{
		for (int nextLevelIndex = currentLevelIndex + 1; nextLevelIndex < NumLevels; ++nextLevelIndex)
		{
			if (IsLevelAvailable(nextLevelIndex))
			{
				return nextLevelIndex;
			}
		}
		return -1;
	}

	/// <summary>
	/// Scans backward the same way; -1 means none before index 0.
	/// </summary>
	public int GetPreviousAvailableLevelIndex(int currentLevelIndex)
	{
		for (int previousLevelIndex = currentLevelIndex - 1; previousLevelIndex >= 0; --previousLevelIndex)
		{
			if (IsLevelAvailable(previousLevelIndex))
			{
				return previousLevelIndex;
			}
		}
		return -1;
	}

	public bool IsLevelMade(string levelName)
	{
		// A name starting with "-" or ending with ")" marks a level not yet made; a null name from
		// an unfilled slot throws here.
		return !(levelName.StartsWith("-") || levelName.EndsWith(")"));
	}

	public bool IsLevelMade(int levelIndex)
	{
		return IsLevelMade(GetLevelName(levelIndex));
	}

	public bool IsLevelMade(int chapterIndex, int chapterLevelIndex)
	{
		return IsLevelMade(GetLevelIndex(chapterIndex, chapterLevelIndex));
	}

	public bool IsLevelAvailable(string levelName)
	{
		// Unlocked means at or below the player's highest playable index; an unknown name yields
		// -1 and passes that test.
		return GetLevelIndex(levelName) <= SocialManager.Instance.GameProgress.HighestPlayableLevelIndex && IsLevelMade(levelName);
	}

	public bool IsLevelAvailable(int levelIndex)
	{
		return IsLevelAvailable(GetLevelName(levelIndex));
	}

	public bool IsLevelAvailable(int chapterIndex, int chapterLevelIndex)
	{
		return IsLevelAvailable(GetLevelIndex(chapterIndex, chapterLevelIndex));
	}

	public void GoToLevel(int levelIndex)
	{
		GoToLevel(GetLevelName(levelIndex));
	}

	public void GoToLevel(int chapterIndex, int chapterLevelIndex)
	{
		GoToLevel(chapterIndex * NumLevelsPerChapter + chapterLevelIndex);
	}

	public void GoToLevel(string levelName)
	{
		StartCoroutine("GoToLevelAsync", levelName);
	}

	/// <summary>
	/// Runs the level transition: broadcast OnGoToLevel, close the wiper, show the loading screen,
	/// load the scene, then reopen.
	/// </summary>
	private IEnumerator GoToLevelAsync(string levelName)
	{
		if (_isLoadingLevel)
		{
			yield break;
		}
		_isLoadingLevel = true;
		bool isTesting = LevelToTest != null;
		if (GameMenu.Instance != null)
		{
			GameMenu.Instance.Lock();
		}
		foreach (GameObject go in FindObjectsOfType<GameObject>())
		{
			go.SendMessage("OnGoToLevel", SendMessageOptions.DontRequireReceiver);
		}
		// The extra wait lets the music fade finish, e.g. wipe 1 s and fade 2 s give 2.5 s,
		// leaving 1.5 s after the wipe.
		float remainingWaitTime = Mathf.Max(Wiper.Instance.WipeDuration, MusicManager.Instance.FadeDuration) + 0.5f;
		if (!isTesting)
		{
			Wiper.Instance.Close();
			yield return new WaitForSeconds(Wiper.Instance.WipeDuration);
			remainingWaitTime -= Wiper.Instance.WipeDuration;
		}
		else
		{
			// Test loads skip both waits and clear LevelToTest, so later loads use the normal
			// transition.
			Wiper.Instance.ForceClose();
			LevelToTest = null;
		}
		yield return null;
		_loadingScreen.SetActive(true);
		if (!isTesting && remainingWaitTime > 0f)
		{
			yield return new WaitForSeconds(remainingWaitTime);
		}
		AsyncOperation loadJob = Application.LoadLevelAsync(levelName);
		// Yielding the AsyncOperation resumes only once the scene has loaded.
		yield return loadJob;
		_loadingScreen.SetActive(false);
		yield return null;
		Wiper.Instance.Open();
		_isLoadingLevel = false;
	}

	public void GoHome()
	{
		StartCoroutine("GoHomeAsync");
	}

	/// <summary>
	/// Unlike level loads, this does not check or set _isLoadingLevel.
	/// </summary>
	private IEnumerator GoHomeAsync()
	{
		Wiper.Instance.Close();
		yield return new WaitForSeconds(Wiper.Instance.WipeDuration);
		GameMenu.Instance.Hide();
		yield return null;
		AsyncOperation loadJob = Application.LoadLevelAsync("menu");
		yield return loadJob;
		yield return null;
		// Reopens the menu on its play page once the menu scene exists.
		GameMenu.Instance.Show("home", "play");
		Wiper.Instance.Open();
	}

	public void RestartLevel()
	{
		StartCoroutine("RestartLevelAsync");
	}

	/// <summary>
	/// Reloads the current scene without the OnGoToLevel broadcast or the music-fade wait.
	/// </summary>
	private IEnumerator RestartLevelAsync()
	{
		if (_isLoadingLevel)
		{
			yield break;
		}
		_isLoadingLevel = true;
		Wiper.Instance.Close();
		yield return new WaitForSeconds(Wiper.Instance.WipeDuration);
		yield return null;
		_loadingScreen.SetActive(true);
		AsyncOperation loadJob = Application.LoadLevelAsync(Application.loadedLevelName);
		yield return loadJob;
		_loadingScreen.SetActive(false);
		yield return null;
		Wiper.Instance.Open();
		_isLoadingLevel = false;
	}

	public void GoToNextLevel()
	{
		// Falls back to the menu when no later level is both made and unlocked.
		int nextLevelIndex = GetNextAvailableLevelIndex(Level.Instance.LevelIndex);
		if (nextLevelIndex != -1)
		{
			GoToLevel(nextLevelIndex);
		}
		else
		{
			GoHome();
		}
	}
}
