using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Page used both when paused and for the level summary. It shows the level, time, actions, deaths,
/// an optional speedrun time and the perfect seal.
/// </summary>
public class PauseOrSummaryPage : MonoBehaviour
{
    public Text LevelText;
    public Text TimeText;
    public Text ActionsText;
    public Text DeathsText;
    public GameObject PerfectSeal;
    public GameObject SpeedrunTime;
    public Text SpeedrunTimeText;
    public AudioClip PerfectSound;

    public void Resume()
    {
        Level.Instance.Unpause();
    }

    public void GoToNextLevel()
    {
        // If we've unlocked a new level and this wasn't part of the final chapter, go to the next level
        // If we didn't unlock anything new or this was the last level, go to the level select screen

        if (Game.Instance.GetNextAvailableLevelIndex(Level.Instance.LevelIndex) < Game.NumLevels)
        {
            // NumLevels - 1 is the index of the last level.
            if (Level.Instance.LevelIndex < Game.NumLevels - 1)
            {
                if (Game.Instance.Config.Gameplay.Speedrunner)
                {
                    Level.Instance.GoToNextLevel();
                }
                else
                {
                    // ChapterLevelIndex is zero-based, so 7 is a chapter's eighth level. The
                    // summary shows it plus one.
                    if (Level.Instance.ChapterLevelIndex < 7)
                    {
                        // It's not an 8th level or final level, so go to the next level
                        Level.Instance.GoToNextLevel();
                    }
                    else
                    {
                        // It's an 8th level or final level, so return to the level select screen
                        Level.Instance.Quit(true);
                    }
                }
            }
            else
            {
                // Was the final level, so return to the level select screen
                Level.Instance.Quit(true);
            }
        }
        else
        {
            // There are no more levels to unlock, so return to the level select screen
            Level.Instance.Quit(true);
        }
    }

    public void Retry()
    {
        GameMenu.Instance.ShowYesNoDialog("retry", Level.Instance.Retry, null, 0f, false);
    }

    public void Quit()
    {
        GameMenu.Instance.ShowYesNoDialog("quit", delegate ()
        {
            // The current page is read when the dialog is confirmed, so Quit gets true only if it
            // came from the summary page.
            Level.Instance.Quit(GameMenu.Instance.CurrentPageID == "summary");
        }, null, 0f, false);
    }

    private void OnPageShown()
    {
        // The chapter level is shown one-based: index 2 in a chapter named "X" reads "X-3".
        LevelText.text = string.Format("{0}-{1}", Game.Instance.GetChapterName(Level.Instance.ChapterIndex), Level.Instance.ChapterLevelIndex + 1);

        TimeSpan playTime = TimeSpan.FromSeconds(Level.Instance.Statistics.PlayTime);
        // Hours appear only from one hour up. Below that, 75.25 s reads "01:15.250", with the
        // milliseconds in smaller rich text.
        if (playTime.TotalSeconds >= 3600)
        {
            TimeText.text = string.Format("{0}:{1:00}:{2:00}.<size=24>{3:000}</size>", playTime.Hours, playTime.Minutes, playTime.Seconds, playTime.Milliseconds);
        }
        else
        {
            TimeText.text = string.Format("{0:00}:{1:00}.<size=24>{2:000}</size>", playTime.Minutes, playTime.Seconds, playTime.Milliseconds);
        }

        ActionsText.text = string.Format("{0} / {1}", Level.Instance.Statistics.NumTerminalActivations, Game.Instance.GetLevelRequiredActions(Level.Instance.LevelIndex));

        DeathsText.text = Level.Instance.Statistics.NumDeaths.ToString();

        // Hidden on every show. Only CheckPerfectAsync can reveal it again.
        if (PerfectSeal != null)
        {
            PerfectSeal.SetActive(false);
        }

        if (SpeedrunTime != null)
        {
            // A speedrun time of exactly zero hides this line.
            if (Game.Instance.Config.Gameplay.Speedrunner && Level.SpeedrunTime != 0.0f)
            {
                SpeedrunTime.SetActive(true);

                TimeSpan speedrunTime = TimeSpan.FromSeconds(Level.SpeedrunTime);

                if (speedrunTime.TotalSeconds >= 3600)
                {
                    SpeedrunTimeText.text = string.Format("{0}:{1:00}:{2:00}.<size=24>{3:000}</size>", speedrunTime.Hours, speedrunTime.Minutes, speedrunTime.Seconds, speedrunTime.Milliseconds);
                }
                else
                {
                    SpeedrunTimeText.text = string.Format("{0:00}:{1:00}.<size=24>{2:000}</size>", speedrunTime.Minutes, speedrunTime.Seconds, speedrunTime.Milliseconds);
                }
            }
            else
            {
                SpeedrunTime.SetActive(false);
            }
        }

        StartCoroutine("CheckPerfectAsync");
    }

    /// <summary>
    /// Waits 0.5 s of unscaled time. Then it shows the seal and plays the sound only if the level
    /// has reached Stopped and the run was perfect.
    /// </summary>
    private IEnumerator CheckPerfectAsync()
    {
        float elapsedTime = 0.0f;

        // Show the perfect seal and play the victory sound halfway-ish through the victory animation

        while (elapsedTime < 0.5f)
        {
            elapsedTime += Time.unscaledDeltaTime;

            yield return null;
        }

        if (Level.Instance.State == LevelState.Stopped)
        {
            if (Level.Instance.WasPerfectRun)
            {
                if (PerfectSeal != null)
                {
                    PerfectSeal.SetActive(Level.Instance.WasPerfectRun);
                }

                if (PerfectSound != null)
                {
                    // Played at the world origin.
                    AudioSource.PlayClipAtPoint(PerfectSound, Vector3.zero);
                }
            }
        }
    }
}
