/*
 * Checks the smaller rules that the menu jobs rely on. Numeric rows either stop at their ends or
 * wrap round. The video page locks Apply until something changes, reverts on leaving or on No, and
 * keeps the refresh rate of a kept mode. An OK dialog inherits nothing from the dialog before it,
 * and only certain keys skip a splash. Each test starts a GameRun of its own.
 */
using UnityEngine;
using Xunit;

/// <summary>The rules the menu jobs rest on: numerics, the video page and the splash skip keys.</summary>
public class MenuRuleTests
{
    [Fact]
    public void Numeric_StepPastEitherEndStaysAtThatEnd()
    {
        using (var run = GameRun.AtHome())
        {
            // Right on Master at 5 leaves it at 5. Four Lefts on Music from 3 stop at 0 after
            // three of them.
            string screen = run.Run(Pad.Options(Pad.Audio) + "press DPadRight\npress DPadDown\n" + Pad.Press("DPadLeft", 4) + "screen");
            Assert.Contains("  Master Volume  5\n> Music Volume  0", screen);
            Assert.Equal(1f, Game.Instance.Config.Audio.MasterVolume);
            Assert.Equal(0f, Game.Instance.Config.Audio.MusicVolume);
        }
    }

    [Fact]
    public void Numeric_WrapJumpsToTheOppositeEnd()
    {
        using (var run = GameRun.AtHome())
        {
            // Three Downs reach Colour Scheme, and Left on 1 wraps round to 4.
            Assert.Contains("> Colour Scheme  4", run.Run(Pad.Options(Pad.AdvancedVideo) + Pad.Down(3) + "press DPadLeft\nscreen"));
            // Right on 4 wraps back to 1, and the saved index follows.
            Assert.Contains("> Colour Scheme  1", run.Run("press DPadRight\nscreen"));
            Assert.Equal(1, Game.Instance.Config.Video.Advanced.ColorSchemeIndex);
        }
    }

    [Fact]
    public void VideoPage_OnlyAChangeUnlocksApplyAndLeavingUnappliedRevertsIt()
    {
        using (var run = GameRun.AtHome())
        {
            Assert.Contains("  Apply (locked)", run.Run(Pad.Options(Pad.Video) + "screen"));
            Assert.Contains("  Apply\n", run.Run("press DPadLeft\nscreen"));
            // A change is held in Config before it is applied.
            Assert.Equal(1600, Game.Instance.Config.Video.Resolution.width);
            // Leaving without Apply puts both Config and the screen back to 1920.
            run.Run("press B\nwait 0.5");
            Assert.Equal(1920, Game.Instance.Config.Video.Resolution.width);
            Assert.Equal(1920, Screen.width);
            // A reopens the video page, which is still selected in the options list, and shows the
            // reverted value.
            Assert.Contains("> Resolution  1920 x 1080", run.Run("press A\nwait 0.5\nscreen"));
        }
    }

    [Fact]
    public void VideoPage_NoRevertsTheAppliedModeAtOnce()
    {
        using (var run = GameRun.AtHome())
        {
            // Full Screen is turned off and applied, which leaves the keep dialog open.
            run.Run(Pad.Options(Pad.Video) + Pad.Down(2) + "press A\npress DPadDown\npress A\nwait 0.5");
            Assert.False(Screen.fullScreen);
            // B answers No: the dialog closes, full screen comes back at once and Apply locks
            // again.
            string screen = run.Run("press B\nwait 0.5\nscreen");
            Assert.DoesNotContain("dialog:", screen);
            Assert.Contains("  [x] Full Screen\n> Apply (locked)", screen);
            Assert.True(Screen.fullScreen);
        }
    }

    [Fact]
    public void VideoPage_AKeptModeKeepsItsRefreshRateAndIsWhatALaterNoRevertsTo()
    {
        using (var run = GameRun.AtHome())
        {
            // Refresh Rate is raised to 144 and Resolution moved to 1600 x 900, then both are
            // applied and kept with A.
            run.Run(Pad.Options(Pad.Video) + "press DPadDown\npress DPadRight\npress DPadUp\npress DPadLeft\n" + Pad.Down(3) + "press A\nwait 1\npress A\nwait 1");
            Assert.Equal(144, Game.Instance.Config.Video.Resolution.refreshRate);
            // A later change to 1280 x 720 answered No goes back to the kept 1600 x 900 at 144.
            string screen = run.Run(Pad.Press("DPadUp", 3) + "press DPadLeft\n" + Pad.Down(3) + "press A\nwait 1\npress B\nwait 1\nscreen");
            Assert.Contains("  Resolution  1600 x 900\n  Refresh Rate  144\n", screen);
            Assert.Equal(1600, Screen.width);
        }
    }

    [Fact]
    public void Dialog_AnOKDialogTakesNoCountdownOrActionFromTheDialogBefore()
    {
        using (var run = GameRun.AtHome())
        {
            // A resolution is applied and then refused with B, which leaves no dialog.
            run.Run(Pad.Options(Pad.Video) + "press DPadLeft\n" + Pad.Down(3) + "press A\nwait 1\npress B\nwait 1");
            GameMenu.Instance.ShowOKDialog("new_chapter");
            // Eleven seconds is past the video countdown, yet the OK dialog stays up.
            Assert.Contains("dialog: A new chapter is open!", run.Run("wait 11\nscreen"));
            // A closes the OK dialog. Two Backs reach home, five Downs from Options reach Exit,
            // and the exit dialog opened there is refused with B.
            run.Run("press A\nwait 1\npress B\nwait 1\npress B\nwait 1\n" + Pad.Down(5) + "press A\nwait 1\npress B\nwait 1");
            GameMenu.Instance.ShowOKDialog("new_chapter");
            run.Run("wait 1\npress A\nwait 1");
            // Pressing A on the later OK dialog must not run the exit action from before.
            Assert.False(run.Host.Stopped);
        }
    }

    [Fact]
    public void Splash_OnlyTheSkipKeysEndASplashEarly()
    {
        using (var run = new GameRun())
        {
            // B is not a skip key, so the first splash stays.
            Assert.Contains("scenes: splash1", run.Run("wait 0.5\npress B\nwait 0.1\nscreen"));
            Assert.Contains("scenes: splash2", run.Run("key Return\nwait 0.1\nscreen"));
            Assert.Contains("scenes: menu\npage: home", run.Run("press A\nwait 0.2\nscreen"));
            // Both splashes were skipped well before their own timing would have ended them.
            Assert.True(Time.unscaledTime < 1.5f);
        }
    }
}
