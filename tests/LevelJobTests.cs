using System.Linq;
using GooglePlayGames;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 11 to 23: the level scenes played with pad commands. Crossroads is opened directly
/// for the gameplay jobs; the player starts there facing north, with the terminal to the east, the
/// booster to the west, the platform to the south and the gate to the north.
/// </summary>
public class LevelJobTests
{
    /// <summary>Commands that play a level once it has started.</summary>
    public static class Moves
    {
        public const string Started = "wait 3.5\n";
        public const string ClimbTutorial = "stick left 0 1 1.0\npress A\nwait 5\n";
        public const string JumpToCrossroadsGoal = "stick left 0.7 0.7 0.15\npress A\nwait 5\n";
        public const string WalkToPlainGoal = "stick left 0 1 1.2\nwait 5\n";
        public const string FaceEast = "stick right 1 0 0.4\n";
        public const string OpenTerminal = FaceEast + "stick left 0 1 0.3\nwait 0.6\n";
        public const string SummaryQuit = "press DPadDown\npress DPadDown\npress A\nwait 0.5\npress A\nwait 3\n";
        public const string Pause = "press Start\nwait 1.5\n";
        public const string GameplayPage = "press DPadDown\npress A\nwait 0.5\n" + "press DPadDown\npress DPadDown\npress DPadDown\npress DPadDown\npress A\nwait 0.5\n";
    }

    [Fact]
    public void Job11_LevelSelectOpensTheTutorialThenMarksItDoneAndOpensTheNext()
    {
        using (var run = GameRun.AtHome())
        {
            string select = run.Run("press A\nwait 1\npress RB\nstick left 1 0 0.1\nwait 0.5\nscreen");
            Assert.Contains("  Previous Chapter (locked)\n  Next Chapter (locked)\n  [x] 1\n  [ ] 2 (locked)\n", select);
            Assert.Contains("  Chapter A\n", select);
            run.Run("press A\nwait 5\n" + Moves.ClimbTutorial + Moves.SummaryQuit);
            Assert.Contains("  [ ] 1  ★\n  [x] 2\n", run.Run("screen"));
            Assert.Contains("  [x] 1  ★\n  [ ] 2\n", run.Run("stick left -1 0 0.1\nwait 0.5\nscreen"));
            run.Run("stick left 1 0 0.1\nwait 0.5\npress A\nwait 5");
            Assert.Equal("crossroads", Level.Instance.LevelName);
            Assert.Equal(LevelState.Started, Level.Instance.State);
        }
    }

    [Fact]
    public void Job12_TutorialHintsFollowThePlayerFromLookingToMovingToJumpingUpToTheGoal()
    {
        using (var run = new GameRun("tutorial"))
        {
            Game.Instance.Config.Gameplay.ShowActions = true;
            string look = run.Run("wait 6\nscreen");
            Assert.Contains("  +\n  ▼\n  Look:  Right Stick\n  Actions\n  0 / 0\n", look);
            Assert.Contains("player: Alive, Positive, at ", look);
            Assert.Contains("  Move:  Left Stick\n", run.Run("stick right 1 0 0.4\nstick right -1 0 0.4\nstick right 0 1 0.2\nwait 2.5\nscreen"));
            string jump = run.Run("stick left 1 0 0.15\nstick left -1 0 0.15\nstick left 0 1 0.4\nwait 2.5\nscreen");
            Assert.Contains("  Jump:  A\n", jump);
            Assert.Contains("tile tile_path", jump);
            Assert.Equal("tile_path", Player.Instance.LastSafeTile.name);
            Assert.True(Vector3.Distance(Camera.main.transform.position * 0.15f + new Vector3(0f, -3f, 0f), Object.FindObjectOfType<BackgroundObject>().transform.position) < 1e-4f);
            Assert.Contains("level: tutorial (A-1), Stopping", run.Run("stick left 0 1 0.5\npress A\nwait 0.5\nscreen"));
        }
    }

    [Fact]
    public void Job13_TheGateSwitchesPlayerCameraMusicAndLooksToNegativeAndBack()
    {
        using (var run = new GameRun("crossroads"))
        {
            string north = run.Run(Moves.Started + "stick left 0 1 1.0\nwait 2\nscreen");
            Assert.Contains("rift crossings 1,", north);
            Assert.Contains("player: Alive, Negative, at ", north);
            Assert.Contains("tile tile_negative_near, looking (0.00, 0.00, 1.00), camera Negative", north);
            Assert.Equal("negative", Player.Instance.GetComponentInChildren<MeshRenderer>().sharedMaterials[0].name);
            Assert.True(MusicManager.Instance.NegativeSource.volume > MusicManager.Instance.PositiveSource.volume);
            string south = run.Run("stick left 0 -1 0.8\nwait 0.5\nscreen");
            Assert.Contains("rift crossings 2,", south);
            Assert.Contains("player: Alive, Positive,", south);
            Assert.Contains("camera Positive", south);
        }
    }

    [Fact]
    public void Job14_AnOpenTerminalSendsThePulseThatFlipsTheBlockAndCountsOneAction()
    {
        using (var run = new GameRun("crossroads"))
        {
            string opening = run.Run(Moves.Started + "press X\n" + Moves.FaceEast + "stick left 0 1 0.3\npress X\nscreen");
            Assert.Contains("  Use:  X\n", opening);
            Assert.Contains("actions 0 / 1,", opening);
            Assert.Contains("actions 1 / 1,", run.Run("wait 0.5\npress X\nwait 0.3\nscreen"));
            Assert.True(Terminal.IsNetworkBusy);
            string flipped = run.Run("wait 1.5\nscreen");
            Assert.Contains("body: block at (5.25, 0.87, 1.00), turned (-0.00, 0.00, 180.00)", flipped);
            Assert.False(Terminal.IsNetworkBusy);
        }
    }

    [Fact]
    public void Job15_TheBoosterLaunchesThePlayerOverTheGapOntoTheLandingTile()
    {
        using (var run = new GameRun("crossroads"))
        {
            string flying = run.Run(Moves.Started + "stick right -1 0 0.4\nstick left 0 1 0.4\nwait 0.4\nscreen");
            Assert.Contains("boosts 1,", flying);
            Assert.True(Player.Instance.IsBoosting);
            Assert.True(Player.Instance.transform.position.y > 1.5f);
            Assert.Contains("tile tile_landing,", run.Run("wait 1.2\nscreen"));
        }
    }

    [Fact]
    public void Job16_DeathsRespawnAtTheCheckpointWithTheBlockAndCountsAsTheyWere()
    {
        using (var run = new GameRun("crossroads"))
        {
            run.Run(Moves.Started + Moves.OpenTerminal + "press X\nstick left 0 1 1.0\nwait 1.7\npress Start\n");
            Assert.Equal(LevelState.Started, Level.Instance.State);
            string back = run.Run("wait 2\nscreen");
            Assert.Contains("actions 0 / 1, deaths 1 (out of bounds 1, laser 0)", back);
            Assert.Contains("player: Alive, Positive, at ", back);
            Assert.Contains("tile tile_east,", back);
            Assert.Contains("body: block at (7.25, 0.88, 1.00), turned (-0.00, 0.00, 0.00)", back);
            string laser = run.Run("stick right -1 0 0.4\nstick left -1 0 0.45\nstick left 0 1 2.5\nwait 3.5\nscreen");
            Assert.Contains("deaths 2 (out of bounds 1, laser 1)", laser);
            Assert.Contains(", Negative, at ", laser);
            Assert.Contains("tile tile_negative_far,", laser);
        }
    }

    [Fact]
    public void Job17_ThePlatformCarriesThePlayerToTheFarTileAndTheSpinnerTurnsThemRound()
    {
        using (var run = new GameRun("crossroads"))
        {
            string boarded = run.Run("wait 1.2\nstick right 1 0 0.8\nstick left 0 1 1.1\nwait 0.5\nscreen");
            Assert.Contains("tile platform,", boarded);
            Assert.Contains("body: platform at (0.00, 0.00, -4.00)", boarded);
            string carried = run.Run("wait 2.5\nscreen");
            Assert.Contains(", 0.68, -10.5", carried);
            Assert.Contains("tile platform,", carried);
            run.Run("wait 1");
            Assert.True(SocialManager.Instance.GetAchievement(AchievementID.NoEscape).IsUnlocked);
            run.Run("stick left 0 1 0.6\nwait 0.2");
            Assert.Equal("spinner", Player.Instance.CurrentTile.name);
            Vector3 facing = Player.Instance.transform.forward;
            run.Run("wait 1");
            Assert.InRange(Vector3.Angle(facing, Player.Instance.transform.forward), 40f, 50f);
        }
    }

    [Fact]
    public void Job18_PauseResumesWithAOrBRetriesAndQuitsThroughTheirDialogs()
    {
        using (var run = new GameRun("crossroads"))
        {
            string paused = run.Run(Moves.Started + Moves.Pause + "screen");
            Assert.Contains("page: pause\n", paused);
            Assert.Contains("  Paused\n  Level\n  A-2\n  Time\n  00:01.4", paused);
            Assert.Equal(0f, Time.timeScale);
            Assert.Contains("level: crossroads (A-2), Started", run.Run("press A\nwait 2.5\nscreen"));
            Assert.Contains("level: crossroads (A-2), Started", run.Run(Moves.Pause + "press B\nwait 2.5\nscreen"));
            Assert.Contains("dialog: Restart this level?", run.Run(Moves.Pause + "press DPadDown\npress DPadDown\npress A\nwait 0.5\nscreen"));
            Assert.Contains("statistics: time 0.", run.Run("press A\nwait 3\nscreen"));
            Assert.Contains("dialog: Quit this level?", run.Run(Moves.Pause + "press DPadDown\npress DPadDown\npress DPadDown\npress A\nwait 0.5\nscreen"));
            Assert.Contains("scenes: menu\npage: play\n", run.Run("press A\nwait 3\nscreen"));
            // The gate's rift camera went with the level.
            Assert.Null(Camera.main.transform.FindChild("rift_camera"));
        }
    }

    [Fact]
    public void Job19_FinishingShowsTheSummaryAndLeadsOnToTheNewChapterAndTheEndOfTheGame()
    {
        using (var run = new GameRun("crossroads"))
        {
            string summary = run.Run(Moves.Started + Moves.JumpToCrossroadsGoal + "screen");
            Assert.Contains("  Level Complete\n  Level\n  A-2\n  Time\n  00:0", summary);
            Assert.Contains("  Actions\n  0 / 1\n  Deaths\n  0\n  Perfect!\n> Next Level\n  Retry\n  Quit\n", summary);
            Assert.Contains("dialog: A new chapter is open!", run.Run(Moves.SummaryQuit + "screen"));
            run.Run("press A\nwait 5\n" + Moves.WalkToPlainGoal + "press A\nwait 5\n");
            Assert.Contains("  D-8\n", run.Run(Moves.WalkToPlainGoal + "screen"));
            string end = run.Run("press A\nwait 3\nscreen");
            Assert.Contains("dialog: You have finished every level. Thank you for playing!", end);
            Assert.Contains("  [x] 8  ★\n  Chapter D\n", end);
        }
    }

    [Fact]
    public void Job20_ProgressIsSavedAndFoundAgainAfterARestart()
    {
        using (var first = new GameRun("tutorial"))
        {
            first.Run(Moves.Started + Moves.ClimbTutorial);
            using (var second = GameRun.AtHome(first.DataFolder))
            {
                Assert.Equal(0, SocialManager.Instance.GameProgress.HighestCompletedLevelIndex);
                Assert.Contains("  [ ] 1  ★\n  [x] 2\n", second.Run("press A\nwait 1\nscreen"));
            }
        }
    }

    [Fact]
    public void Job21_AchievementsArePushedAsTheyChangeAndListedOnTheAchievementsScreen()
    {
        using (var first = new GameRun("crossroads"))
        {
            first.Run(Moves.Started + "stick left 0 1 1.0\nwait 0.5\nstick left 0 -1 1.0\nwait 0.5\n" + Moves.OpenTerminal + "press X\nwait 1.5\nstick left 0 1 1.0\nwait 3.5\n");
            Assert.Equal(new[] { 1, 1, 1 }, new[] { "ACHIEVEMENT_ID_10", "ACHIEVEMENT_ID_07", "ACHIEVEMENT_ID_11" }.Select(id => PlayGamesPlatform.Instance.GetAchievement(id).CurrentSteps));
            first.Run("stick right -1 0 0.4\nstick left 0 1 0.15\npress A\nwait 5");
            using (var second = GameRun.AtHome(first.DataFolder))
            {
                string screen = second.Run("press DPadDown\npress DPadDown\npress A\nwait 1");
                Assert.Contains("Achievements:\n  ACHIEVEMENT_ID_01: 2\n  ACHIEVEMENT_ID_07: 1\n  ACHIEVEMENT_ID_10: 1\n  ACHIEVEMENT_ID_11: 1\n", screen);
            }
        }
    }

    [Fact]
    public void Job22_TheSpeedrunTimerRunsOnFromTheFirstLevelIntoTheNext()
    {
        using (var run = GameRun.AtHome())
        {
            Assert.Contains("> [x] Speedrunner\n", run.Run(Moves.GameplayPage + "press DPadDown\npress DPadDown\npress DPadDown\npress A\nwait 0.3\nscreen"));
            string first = run.Run("press B\nwait 0.5\npress B\nwait 0.5\npress DPadUp\npress A\nwait 1\npress A\nwait 5\n" + Moves.ClimbTutorial + "screen");
            Assert.Contains("  Speedrun Time\n  00:02.", first);
            // Retrying the first level starts the run again from zero.
            run.Run("press DPadDown\npress A\nwait 0.5\npress A\nwait 5\n" + Moves.ClimbTutorial);
            float tutorial = Level.Instance.Statistics.PlayTime;
            Assert.Equal(tutorial, Level.SpeedrunTime, 3);
            run.Run("press A\nwait 5\n" + Moves.JumpToCrossroadsGoal);
            Assert.Equal(tutorial + Level.Instance.Statistics.PlayTime, Level.SpeedrunTime, 3);
            Assert.Contains("  Speedrun Time\n  00:05.", run.Run("screen"));
        }
    }

    [Fact]
    public void Job23_ALevelNamedOnTheCommandLineOpensThroughTheGameScene()
    {
        using (var run = new GameRun("crossroads"))
        {
            Assert.Equal("game", Application.loadedLevelName);
            string screen = run.Run(Moves.Started + "screen");
            Assert.Contains("scenes: crossroads, menu\n", screen);
            Assert.Contains("level: crossroads (A-2), Started", screen);
            Assert.Contains("player: Alive, Positive, at ", screen);
            Assert.Null(Game.LevelToTest);
        }
    }
}
