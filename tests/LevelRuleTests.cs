/*
 * Checks the rules the game keeps when a level is finished: what counts as a perfect run, when the
 * speedrun timer runs, how achievement steps are set, and how saved progress is loaded after
 * failed sign-ins. Most tests open crossroads, A-2 at index 1, or bridges, B-1 at index 8, and
 * call game methods or set platform failure flags directly instead of playing every step with the
 * pad. The shared Moves strings from LevelJobTests still start and finish the levels.
 */
using System.IO;
using GooglePlayGames;
using UnityEngine;
using Xunit;
using static LevelJobTests.Moves;

/// <summary>A run is perfect with no more terminal uses than required; a death rolls the count back to the checkpoint.</summary>
public class PerfectRunRules
{
    [Fact]
    public void ADeathDuringAFlipRollsTheUseBackSoOneMoreUseStaysPerfect()
    {
        using (var run = new GameRun("crossroads"))
        {
            run.Run(Started);
            Terminal terminal = Level.Instance.Terminals[0];
            // Activates the terminal directly, then the player dies 0.5 s later while the block is
            // still flipping.
            terminal.Activate(true);
            run.Run("wait 0.5");
            Level.Instance.RespawnPlayer(PlayerCauseOfDeath.Laser);
            // The death rolls the count back to zero, so the second use below leaves exactly the
            // one required.
            Assert.Contains("actions 0 / 1,", run.Run("wait 2\nscreen"));
            terminal.Activate(true);
            string summary = run.Run("wait 1.5\n" + JumpToCrossroadsGoal + "screen");
            Assert.Contains("  Actions\n  1 / 1\n  Deaths\n  1\n  Perfect!\n", summary);
            // Index 1 is crossroads.
            Assert.True(SocialManager.Instance.GameProgress.LevelPerfection[1]);
        }
    }

    [Fact]
    public void UsesKeptAtACheckpointBeyondTheRequiredOneAreNotPerfect()
    {
        using (var run = new GameRun("crossroads"))
        {
            run.Run(Started);
            Level.Instance.Terminals[0].Activate(true);
            run.Run("wait 1.5");
            Level.Instance.Terminals[0].Activate(true);
            // Both uses happen before any checkpoint rollback, so 2 of 1 required is not perfect.
            string summary = run.Run("wait 1.5\n" + JumpToCrossroadsGoal + "screen");
            Assert.Contains("  Actions\n  2 / 1\n", summary);
            Assert.DoesNotContain("Perfect!", summary);
            Assert.False(SocialManager.Instance.GameProgress.LevelPerfection[1]);
        }
    }
}

/// <summary>The speedrun timer runs only in an unbroken chain of finished levels from the first one.</summary>
public class SpeedrunRules
{
    [Fact]
    public void AChainStartedPastTheFirstLevelKeepsNoTimeAndSpeedrunningRecordsNoPerfection()
    {
        using (var run = new GameRun("crossroads"))
        {
            Game.Instance.Config.Gameplay.Speedrunner = true;
            // Crossroads is not the first level, so no timer starts, and with Speedrunner on no
            // perfection is recorded even for a 0 of 1 finish.
            string summary = run.Run(Started + JumpToCrossroadsGoal + "screen");
            Assert.Equal(0f, Level.SpeedrunTime);
            Assert.DoesNotContain("Speedrun Time", summary);
            Assert.False(SocialManager.Instance.GameProgress.LevelPerfection[1]);
        }
    }

    [Fact]
    public void QuittingALevelOfTheChainClearsTheTimer()
    {
        using (var run = new GameRun("tutorial"))
        {
            Game.Instance.Config.Gameplay.Speedrunner = true;
            // The final A goes on to crossroads with the timer still running.
            run.Run(Started + ClimbTutorial + "press A\nwait 5");
            Assert.True(Level.SpeedrunTime > 2f);
            // Quitting through the pause menu's dialog ends the chain and zeroes the timer.
            run.Run(Pause + "press DPadDown\npress DPadDown\npress DPadDown\npress A\nwait 0.5\npress A\nwait 3");
            Assert.Equal(0f, Level.SpeedrunTime);
        }
    }
}

/// <summary>How finishing levels sets the chapter, blank and perfect achievements and what reaches the service.</summary>
public class AchievementStepRules
{
    [Fact]
    public void FinishingAChapterOpeningLevelFillsEarlierChaptersAndStartsItsOwn()
    {
        using (var run = new GameRun("bridges"))
        {
            run.Run(Started);
            bool[] perfection = SocialManager.Instance.GameProgress.LevelPerfection;
            // Every level but bridges is already perfect, so finishing bridges perfectly completes
            // the set.
            for (int i = 0; i < perfection.Length; i++) perfection[i] = i != 8;
            run.Run(WalkToPlainGoal);
            SocialManager social = SocialManager.Instance;
            // Finishing B-1 fills the chapter A achievement to 8 steps, starts chapter B's at 1
            // and leaves the next chapter's at 0.
            Assert.Equal(new[] { 8, 1, 0 }, new[] { social.GetAchievement(AchievementID.SimpleAsBlackAndWhite).Steps,
                social.GetAchievement(AchievementID.ConfidenceBoost).Steps, social.GetAchievement(AchievementID.ShockingDevelopment).Steps });
            // The service holds the same 8 steps as the local achievement.
            Assert.Equal(8, PlayGamesPlatform.Instance.GetAchievement("ACHIEVEMENT_ID_01").CurrentSteps);
            Assert.True(social.GetAchievement(AchievementID.Perfect).IsUnlocked);
            Assert.False(social.GetAchievement(AchievementID.Blank).IsUnlocked);
        }
    }

    [Fact]
    public void BlankIsForAFinishWithoutHalfASecondOfSoberWalking()
    {
        using (var run = new GameRun("bridges"))
        {
            Controls.ToggleDrunk();
            // Drunk controls throughout the walk mean the finish never had half a second of sober
            // walking.
            run.Run(Started + "stick left 0 1 2\nwait 5");
            Assert.Equal(LevelState.Stopped, Level.Instance.State);
            Assert.Equal(1, PlayGamesPlatform.Instance.GetAchievement("ACHIEVEMENT_ID_12").CurrentSteps);
        }
    }

    [Fact]
    public void OnlyFocusedTerminalUsesCountTowardTheirAchievement()
    {
        using (var run = new GameRun("crossroads"))
        {
            // The first use comes from pressing X at the focused terminal; the second is a direct
            // Activate call.
            run.Run(Started + OpenTerminal + "press X\nwait 1.5");
            Level.Instance.Terminals[0].Activate(true);
            run.Run("wait 1.5");
            Assert.Equal(2, Level.Instance.Statistics.NumTerminalActivations);
            // Both uses count as activations, but only the focused one adds an achievement step.
            Assert.Equal(1, SocialManager.Instance.GetAchievement(AchievementID.TerminalIllness).Steps);
        }
    }
}

/// <summary>Progress loads once signed in; a failed sign-in or load is tried again 5 s later.</summary>
public class SavedGameRules
{
    [Fact]
    public void FailedSignInAndLoadAreRetriedUntilTheSavedProgressArrives()
    {
        using (var first = new GameRun("tutorial"))
        {
            first.Run(Started + ClimbTutorial);
            // The tutorial finish has written this file in the shared data folder.
            byte[] saved = File.ReadAllBytes(Path.Combine(first.DataFolder, "savedgame-default.bin"));
            using (var second = new GameRun("game", first.DataFolder))
            {
                // Sign-in fails during the first second of the restarted run.
                PlayGamesPlatform.SignInFails = true;
                second.Run("wait 1");
                PlayGamesPlatform.SignInFails = false;
                PlayGamesPlatform.SavedGameFails = true;
                // Sign-in now succeeds, but loading the saved game fails, so progress stays at its
                // empty value of -1.
                second.Run("wait 5");
                Assert.True(Social.localUser.authenticated);
                Assert.Equal(-1, SocialManager.Instance.GameProgress.HighestCompletedLevelIndex);
                PlayGamesPlatform.SavedGameFails = false;
                // Five seconds after the failed load it is tried again and now brings back the
                // tutorial finish.
                second.Run("wait 5");
                Assert.Equal(0, SocialManager.Instance.GameProgress.HighestCompletedLevelIndex);
                // Loading leaves the saved file's bytes unchanged.
                Assert.Equal(saved, File.ReadAllBytes(Path.Combine(first.DataFolder, "savedgame-default.bin")));
            }
        }
    }
}
