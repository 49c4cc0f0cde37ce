using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds all of the data relevant to the current state of the game from the user's perspective.
/// </summary>
[Serializable]
public class GameProgressData
{
    /// <summary>
    /// The chapter/level in which the user will continue when pressing Continue.
    /// -1 if the user hasn't unlocked any levels.
    /// </summary>
    public int HighestCompletedLevelIndex = -1;

    /// <summary>
    /// True if the user has completed each respective level in a "perfect" way:
    /// 1. Don't undo at all (don't even change your mind).
    /// 2. Don't touch any pipes that you don't end up using as PART of your winning solution.
    /// </summary>
    public bool[] LevelPerfection = new bool[Game.NumLevels];

    /// <summary>
    /// The highest level that the player can start, which is not necessarily the level that 
    /// is configured as the player's progress. For example:
    /// - If you've beaten 5 levels (0..4), then your HighestPlayableLevelIndex is 5, which 
    /// means "level index 5", or more specifically "Chapter 1, level 6" if you prefer.
    /// </summary>
    public int HighestPlayableLevelIndex
    {
        get
        {
            // Skips levels for which IsLevelMade is false. If no later level is made, it falls
            // back to the last completed level, or to 0 when none are completed.
            for (int i = this.HighestCompletedLevelIndex + 1; i < Game.NumLevels; ++i)
            {
                if (Game.Instance.IsLevelMade(i))
                {
                    return i;
                }
            }

            // The Max keeps this at 0 or more, so the -1 checks in the chapter properties below
            // never fire through this path.
            return Mathf.Max(0, this.HighestCompletedLevelIndex);
        }
    }

    /// <summary>
    /// Gets the highest chapter into which the player can navigate, not necessarily the same as
    /// the chapter of the HighestCompletedLevel(!).
    /// </summary>
    public int HighestPlayableChapterIndex
    {
        get
        {
            int ret = this.HighestPlayableLevelIndex;
            if (ret == -1)
            {
                return -1;
            }

            // Chapters hold 8 levels, e.g. level index 13 is chapter 1, level 5.
            return ret / Game.NumLevelsPerChapter;
        }
    }

    /// <summary>
    /// Gets the level index within the highest playable chapter. For instance, if you've beaten
    /// levels 0..6, your HighestCompletedLevelIndex is 6, your HighestPlayableLevelIndex is 7, and
    /// your HighestPlayableChapterLevelIndex is 7.
    /// </summary>
    public int HighestPlayableChapterLevelIndex
    {
        get
        {
            int ret = HighestPlayableLevelIndex;
            if (ret == -1)
            {
                return -1;
            }

            return ret % Game.NumLevelsPerChapter;
        }
    }

    /// <summary>
    /// Gets the highest chapter in which the user has completed a level (not necessarily the same 
    /// as the HighestPlayableChapterIndex).
    /// </summary>
    public int HighestCompletedLevelChapterIndex
    {
        get
        {
            int ret = HighestCompletedLevelIndex;
            if (ret == -1)
            {
                return -1;
            }

            // Also 8 levels per chapter. -1 (nothing completed) is passed through instead of
            // dividing.
            return ret / Game.NumLevelsPerChapter;
        }
    }

    /// <summary>
    /// Gets the level index within the highest completed chapter. For instance, if you've beaten 
    /// levels 0..6, your <see cref="GameProgressData.HighestCompletedLevelIndex"/> is 6, your
    /// <see cref="GameProgressData.HighestPlayableLevelIndex"/> is 7, and your
    /// <see cref="GameProgressData.HighestCompletedChapterLevelIndex"/> is 6.
    /// </summary>
    public int HighestCompletedChapterLevelIndex
    {
        get
        {
            int ret = this.HighestCompletedLevelIndex;
            if (ret == -1)
            {
                return -1;
            }

            return ret % Game.NumLevelsPerChapter;
        }
    }

    /// <summary>
    /// Gets the number of "perfect" levels, which you can read more about in the comment on the
    /// <see cref="GameProgressData.LevelPerfection"/> field.
    /// <see cref="GameProgressData.LevelPerfection"/>
    /// </summary>
    public int NumPerfectLevels
    {
        get { return this.LevelPerfection.Count(b => b); }
    }
}
