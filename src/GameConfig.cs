/*
 * Holds player settings in five sections, each setting its defaults in Reset from its constructor
 * and offering Load, Save and Apply. GameConfig.Load and Save just call every section in turn.
 * Values persist through PlayerPrefs, and each read passes the current value as its fallback, so a
 * missing key keeps the Reset default. Apply broadcasts an On…ConfigApplied message carrying the
 * section to every GameObject found at that moment; components react by implementing that method,
 * and objects created afterward receive nothing until the next Apply.
 */
using System.Linq;
using UnityEngine;

public class GameConfig
{
	public GameVideoConfig Video = new GameVideoConfig();
	public GameAudioConfig Audio = new GameAudioConfig();
	public GameControlsConfig Controls = new GameControlsConfig();
	public GameGameplayConfig Gameplay = new GameGameplayConfig();
	public GameUIConfig UI = new GameUIConfig();

	public void Load()
	{
		Video.Load();
		Audio.Load();
		Controls.Load();
		Gameplay.Load();
		UI.Load();
	}

	public void Save()
	{
		Video.Save();
		Audio.Save();
		Controls.Save();
		Gameplay.Save();
		UI.Save();
	}
}

public class GameVideoConfig
{
	public bool FullScreen;
	public Resolution Resolution = new Resolution();
	public GameAdvancedVideoConfig Advanced = new GameAdvancedVideoConfig();

	public GameVideoConfig()
	{
		Reset();
	}

	public void Reset()
	{
		// Defaults to the current screen resolution and full screen.
		Resolution = Screen.currentResolution;
		FullScreen = true;
	}

	/// <summary>
	/// Only the advanced section is read, so FullScreen and Resolution keep their Reset values
	/// between runs.
	/// </summary>
	public void Load()
	{
		Advanced.Load();
	}

	public void Save()
	{
		Advanced.Save();
	}

	public void Apply()
	{
		// Changes the screen mode before notifying listeners of the new values.
		Screen.SetResolution(Resolution.width, Resolution.height, FullScreen, Resolution.refreshRate);
		foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
		{
			go.SendMessage("OnVideoConfigApplied", this, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class GameAdvancedVideoConfig
{
	public int Antialiasing;
	public bool VerticalSync;
	public bool Soften;
	public bool Vignette;
	public bool BlurEdges;
	public int ColorSchemeIndex;
	public float FieldOfView;

	public GameAdvancedVideoConfig()
	{
		Reset();
	}

	public void Reset()
	{
		VerticalSync = false;
		Antialiasing = 4;
		Soften = false;
		Vignette = false;
		BlurEdges = false;
		ColorSchemeIndex = 1;
		FieldOfView = 70;
	}

	/// <summary>
	/// Antialiasing and VerticalSync are not read here and keep their Reset values.
	/// </summary>
	public void Load()
	{
		// Booleans are stored as 1 or 0; any other stored integer reads as false.
		Soften = PlayerPrefs.GetInt("Soften", Soften ? 1 : 0) == 1;
		Vignette = PlayerPrefs.GetInt("Vignette", Vignette ? 1 : 0) == 1;
		BlurEdges = PlayerPrefs.GetInt("BlurEdges", BlurEdges ? 1 : 0) == 1;
		ColorSchemeIndex = PlayerPrefs.GetInt("ColorSchemeIndex", ColorSchemeIndex);
		FieldOfView = PlayerPrefs.GetFloat("FieldOfView", FieldOfView);
	}

	public void Save()
	{
		PlayerPrefs.SetInt("Soften", Soften ? 1 : 0);
		PlayerPrefs.SetInt("Vignette", Vignette ? 1 : 0);
		PlayerPrefs.SetInt("BlurEdges", BlurEdges ? 1 : 0);
		PlayerPrefs.SetInt("ColorSchemeIndex", ColorSchemeIndex);
		PlayerPrefs.SetFloat("FieldOfView", FieldOfView);
	}

	public void Apply()
	{
		foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
		{
			go.SendMessage("OnAdvancedVideoConfigApplied", this, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class GameAudioConfig
{
	public float MasterVolume;
	public float MusicVolume;

	public GameAudioConfig()
	{
		Reset();
	}

	public void Reset()
	{
		MasterVolume = 1f;
		MusicVolume = 0.6f;
	}

	public void Load()
	{
		MasterVolume = PlayerPrefs.GetFloat("MasterVolume", MasterVolume);
		MusicVolume = PlayerPrefs.GetFloat("MusicVolume", MusicVolume);
	}

	public void Save()
	{
		PlayerPrefs.SetFloat("MasterVolume", MasterVolume);
		PlayerPrefs.SetFloat("MusicVolume", MusicVolume);
	}

	public void Apply()
	{
		// Master volume drives the global listener directly, while MusicVolume reaches only
		// receivers of the broadcast.
		AudioListener.volume = MasterVolume;
		foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
		{
			go.SendMessage("OnAudioConfigApplied", this, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class GameControlsConfig
{
	public float LookSensitivity;
	public bool InvertLookY;

	public GameControlsConfig()
	{
		Reset();
	}

	public void Reset()
	{
		LookSensitivity = 3;
		InvertLookY = false;
	}

	public void Load()
	{
		LookSensitivity = PlayerPrefs.GetFloat("LookSensitivity", LookSensitivity);
		InvertLookY = PlayerPrefs.GetInt("InvertLookY", InvertLookY ? 1 : 0) == 1;
	}

	public void Save()
	{
		PlayerPrefs.SetFloat("LookSensitivity", LookSensitivity);
		PlayerPrefs.SetInt("InvertLookY", InvertLookY ? 1 : 0);
	}

	public void Apply()
	{
		foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
		{
			go.SendMessage("OnControlsConfigApplied", this, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class GameGameplayConfig
{
	public bool HeadBobbing;
	public bool AutoJump;
	public bool ShowActions;
	public bool Speedrunner;

	public GameGameplayConfig()
	{
		Reset();
	}

	public void Reset()
	{
		HeadBobbing = true;
		AutoJump = false;
		ShowActions = false;
		Speedrunner = false;
	}

	public void Load()
	{
		HeadBobbing = PlayerPrefs.GetInt("HeadBobbing", HeadBobbing ? 1 : 0) == 1;
		AutoJump = PlayerPrefs.GetInt("AutoJump", AutoJump ? 1 : 0) == 1;
		ShowActions = PlayerPrefs.GetInt("ShowActions", ShowActions ? 1 : 0) == 1;
		Speedrunner = PlayerPrefs.GetInt("Speedrunner", Speedrunner ? 1 : 0) == 1;
	}

	public void Save()
	{
		PlayerPrefs.SetInt("HeadBobbing", HeadBobbing ? 1 : 0);
		PlayerPrefs.SetInt("AutoJump", AutoJump ? 1 : 0);
		PlayerPrefs.SetInt("ShowActions", ShowActions ? 1 : 0);
		PlayerPrefs.SetInt("Speedrunner", Speedrunner ? 1 : 0);
	}

	public void Apply()
	{
		foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
		{
			go.SendMessage("OnGameplayConfigApplied", this, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class GameUIConfig
{
	public string Language;

	public GameUIConfig()
	{
		Reset();
	}

	public void Reset()
	{
		// Uses the system language's enum name, e.g. "French", and falls back to "English" when
		// Localizer does not list it.
		Language = Application.systemLanguage.ToString();
		if (!Localizer.AvailableLanguages.Contains(Language))
		{
			Language = "English";
		}
	}

	/// <summary>
	/// Load and Save do nothing, so Language returns to the Reset value on each run.
	/// </summary>
	public void Load()
	{
	}

	public void Save()
	{
	}

	public void Apply()
	{
		foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
		{
			go.SendMessage("OnUIConfigApplied", this, SendMessageOptions.DontRequireReceiver);
		}
	}
}
