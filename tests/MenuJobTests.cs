/*
 * Plays ten menu jobs from a fresh start by feeding GameRun text scripts of presses, waits, stick
 * tilts and "screen" dumps, then checks the dumped text and engine state such as audio sources,
 * Screen size and Config. Pad builds those scripts, and its Options helper assumes the selection
 * sits on Play on the home page. Jobs that test saved settings open a second GameRun on the first
 * run's DataFolder, nested inside the first, so the second start reads what the first wrote.
 * ConfigAppliedCounter is attached to a new object to count the gameplay settings broadcasts
 * during one step.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Input scripts for the menu, as a player gives them.</summary>
public static class Pad
{
    /// <summary>
    /// One "press DPadDown" line per time; zero times gives an empty script.
    /// </summary>
    public static string Down(int times) => string.Concat(Enumerable.Repeat("press DPadDown\n", times));

    /// <summary>
    /// Any button name is written as given, one press line per time.
    /// </summary>
    public static string Press(string button, int times) => string.Concat(Enumerable.Repeat("press " + button + "\n", times));

    /// <summary>From the home page with Play selected, opens the options entry at that row.</summary>
    public static string Options(int row) => "press DPadDown\npress A\nwait 0.5\n" + Down(row) + "press A\nwait 0.5\n";

    /// <summary>
    /// Rows below Audio on the options page, used as Options(row): the helper presses Down this
    /// many times after entering, so Audio (0) opens the first entry.
    /// </summary>
    public const int Audio = 0, Video = 1, AdvancedVideo = 2, Controls = 3, Gameplay = 4, Language = 5, Credits = 6;
}

/// <summary>Counts the gameplay settings broadcasts that reach its object.</summary>
public class ConfigAppliedCounter : MonoBehaviour
{
    /// <summary>
    /// Read by the test after the step it counts; it starts at zero on the new component.
    /// </summary>
    public int Count;
    /// <summary>
    /// Received by method name, so the name must match the broadcast message.
    /// </summary>
    private void OnGameplayConfigApplied() => Count++;
}

/// <summary>Jobs 1 to 10, each run from the start on the commands a player would give.</summary>
public class MenuJobTests
{
    [Fact]
    public void Job1_BootsThroughBothSplashesToHomeWithTheTitleMusic()
    {
        // A plain GameRun starts at boot rather than at home, so the splash timing is seen.
        using (var run = new GameRun())
        {
            Assert.Contains("scenes: splash1\n  A game by the studio", run.Run("wait 1\nscreen"));
            // Four seconds in, the first splash has given way to the second.
            Assert.Contains("scenes: splash2\n  Made with care", run.Run("wait 3\nscreen"));
            // Eight seconds in, the menu scene is up with Play selected.
            string home = run.Run("wait 4\nscreen");
            Assert.Contains("scenes: menu\npage: home\n  Main Menu\n> Play", home);
            AudioSource music = MusicManager.Instance.NeutralSource;
            Assert.Equal("title_track", music.clip.name);
            Assert.True(music.isPlaying && music.time > 0f);
            // Compared to three decimal places, as with every float check here.
            Assert.Equal(0.6f, music.volume, 3);
        }
    }

    [Fact]
    public void Job2_MovesPressesGoesBackOpensTheWebsiteAndExitsOnYes()
    {
        using (var run = GameRun.AtHome())
        {
            // One Down moves from Play to Options and A opens that page.
            Assert.Contains("page: options\n  Options\n> Audio", run.Run("press DPadDown\npress A\nwait 1\nscreen"));
            // A stick tilted less than the threshold does not move the selection.
            Assert.Contains("page: options\n  Options\n> Audio", run.Run("stick left 0 -0.25 1\nscreen"));
            // Going back leaves the home selection on Options, where it was.
            Assert.Contains("page: home\n  Main Menu\n  Play\n> Options", run.Run("press B\nwait 1\nscreen"));
            // Three Downs from Options (row 1) reach the website entry (row 4) of the seven home
            // rows.
            Assert.Contains("Opening URL: http://www.studio.example", run.Run(Pad.Down(3) + "press A\nwait 0.5"));
            Assert.Contains("dialog: Exit the game?", run.Run("press DPadDown\npress A\nwait 1\nscreen"));
            // B answers no: the dialog closes, the selection stays on Exit and the host keeps
            // running.
            string no = run.Run("press B\nwait 1\nscreen");
            Assert.DoesNotContain("dialog:", no);
            Assert.Contains("> Exit", no);
            Assert.False(run.Host.Stopped);
            // A opens the exit dialog again and the second A answers yes.
            run.Run("press A\nwait 1\npress A\nwait 1");
            Assert.True(run.Host.Stopped);
        }
    }

    [Fact]
    public void Job3_ColourSchemeCyclesFromHomeAndIsKeptAfterARestart()
    {
        using (var first = GameRun.AtHome())
        {
            // Three Downs from Play reach the colour scheme row, and each A steps the scheme. With
            // four schemes numbered from 1, five presses go 1, 2, 3, 4, 1, 2.
            first.Run(Pad.Down(3) + Pad.Press("A", 5) + "wait 0.5");
            Assert.Equal(2, Game.Instance.Config.Video.Advanced.ColorSchemeIndex);
            using (var again = GameRun.AtHome(first.DataFolder))
            {
                // The index is read back on the second start from the shared data folder.
                Assert.Equal(2, Game.Instance.Config.Video.Advanced.ColorSchemeIndex);
                // The index counts from 1, so index 2 selects array element 1.
                Assert.Same(ColorManager.Instance.ColorSchemes[1], ColorManager.Instance.ActiveColorScheme);
            }
        }
    }

    [Fact]
    public void Job4_AudioVolumesApplyAreKeptAndRestore()
    {
        using (var first = GameRun.AtHome())
        {
            // Master is stepped down twice and Music once. Each step is a fifth of full volume, so
            // Master 5 becomes 3 and Music 3 becomes 2.
            first.Run(Pad.Options(Pad.Audio) + "press DPadLeft\npress DPadLeft\npress DPadDown\npress DPadLeft\nwait 0.5");
            // Master 3 of 5 gives 0.6 on the listener.
            Assert.Equal(0.6f, AudioListener.volume, 3);
            // Music 2 steps of 0.2 gives 0.4.
            Assert.Equal(0.4f, MusicManager.Instance.NeutralSource.volume, 3);
            using (var again = GameRun.AtHome(first.DataFolder))
            {
                Assert.Equal(0.6f, AudioListener.volume, 3);
                Assert.Contains("> Master Volume  3\n  Music Volume  2", again.Run(Pad.Options(Pad.Audio) + "screen"));
                // Two Downs from Master pass Music and reach Restore Defaults, which sets Master
                // back to 5 and Music to 3.
                Assert.Contains("  Master Volume  5\n  Music Volume  3\n> Restore Defaults", again.Run(Pad.Down(2) + "press A\nwait 0.5\nscreen"));
                Assert.Equal(1f, AudioListener.volume, 3);
                Assert.Equal(0.6f, MusicManager.Instance.NeutralSource.volume, 3);
            }
        }
    }

    [Fact]
    public void Job5_AppliedResolutionIsKeptOnYesAndRevertedWhenTheCountdownEnds()
    {
        using (var run = GameRun.AtHome())
        {
            // Left on Resolution picks 1600 x 900 from the 1920 x 1080 default, and three Downs
            // reach Apply. Applying changes the screen at once, before the dialog is answered.
            string asked = run.Run(Pad.Options(Pad.Video) + "press DPadLeft\n" + Pad.Down(3) + "press A\nwait 1\nscreen");
            Assert.Contains("dialog: Keep these video settings?", asked);
            Assert.Equal(1600, Screen.width);
            // A answers yes, which keeps the mode.
            Assert.Contains("  Resolution  1600 x 900", run.Run("press A\nwait 1\nscreen"));

            // B leaves the page and A reopens it with the selection on Apply. Three Ups reach
            // Resolution, where Left picks 1280 x 720, and that is applied without an answer.
            string again = run.Run("press B\nwait 1\npress A\nwait 1\n" + Pad.Press("DPadUp", 3) + "press DPadLeft\n" + Pad.Down(3) + "press A\nwait 1\nscreen");
            Assert.Contains("  Resolution  1280 x 720", again);
            Assert.Equal(1280, Screen.width);
            // About ten seconds later with no answer, the dialog is gone and the mode reverts to
            // the last kept one, 1600 x 900, not to the default.
            string reverted = run.Run("wait 9.5\nscreen");
            Assert.DoesNotContain("dialog:", reverted);
            Assert.Contains("  Resolution  1600 x 900", reverted);
            Assert.Equal(1600, Screen.width);
            Assert.Equal(900, Screen.height);
        }
    }

    [Fact]
    public void Job6_AdvancedVideoSettingsApplyAreKeptAndRestore()
    {
        using (var first = GameRun.AtHome())
        {
            // A toggles Soften, Vignette and Blur Edges in turn. Right then steps Colour Scheme
            // from 1 to 2 and Field of View from 70 to 75.
            first.Run(Pad.Options(Pad.AdvancedVideo) + "press A\npress DPadDown\npress A\npress DPadDown\npress A\npress DPadDown\npress DPadRight\npress DPadDown\npress DPadRight\nwait 0.5");
            // An enabled vignette shows its overlay at full alpha.
            Assert.Equal(1f, GameMenu.Instance.Vignette.GetComponent<CanvasGroup>().alpha);
            using (var again = GameRun.AtHome(first.DataFolder))
            {
                string kept = again.Run(Pad.Options(Pad.AdvancedVideo) + "screen");
                Assert.Contains("> [x] Soften\n  [x] Vignette\n  [x] Blur Edges\n  Colour Scheme  2\n  Field of View  75", kept);
                // Five Downs from Soften reach Restore Defaults on this six-row page.
                string restored = again.Run(Pad.Down(5) + "press A\nwait 0.5\nscreen");
                Assert.Contains("  [ ] Soften\n  [ ] Vignette\n  [ ] Blur Edges\n  Colour Scheme  1\n  Field of View  70", restored);
                Assert.Equal(0f, GameMenu.Instance.Vignette.GetComponent<CanvasGroup>().alpha);
            }
        }
    }

    [Fact]
    public void Job7_LookInputFollowsSensitivityAndInversionKeptAfterARestart()
    {
        using (var first = GameRun.AtHome())
        {
            // Two Rights raise Look Sensitivity to the kept value of 5, and Down then A turns on
            // Invert Look.
            first.Run(Pad.Options(Pad.Controls) + "press DPadRight\npress DPadRight\npress DPadDown\npress A\nwait 0.5");
            using (var again = GameRun.AtHome(first.DataFolder))
            {
                Assert.Contains("> Look Sensitivity  5\n  [x] Invert Look", again.Run(Pad.Options(Pad.Controls) + "screen"));
                // Both axes are set on the host directly, not through a script, and stay held
                // during the run that follows.
                EngineHost.SetAxis("joystick 1 analog 2", 1f);
                EngineHost.SetAxis("joystick 1 analog 3", -1f);
                again.Host.RunSeconds(0.1f);
                // Full tilt right and up, 5 x 75 per second each, the vertical one inverted.
                Assert.Equal(5f * 75f / 60f, Controls.Look.x, 3);
                // The vertical axis is at -1, so the expected value is -6.25 even though inversion
                // is on.
                Assert.Equal(-5f * 75f / 60f, Controls.Look.y, 3);
            }
        }
    }

    [Fact]
    public void Job8_GameplayTogglesAreKeptAndRestoreAndTheVodkaButtonWorksInALevel()
    {
        // Starting in the tutorial level lets Start open the pause menu and lets the look test run
        // in play.
        using (var first = new GameRun("tutorial"))
        {
            // Four A presses toggle the four gameplay rows, and the last Down lands on a fifth
            // row.
            first.Run("wait 3\npress Start\nwait 1.5\n" + Pad.Options(Pad.Gameplay) + "press A\npress DPadDown\npress A\npress DPadDown\npress A\npress DPadDown\npress A\npress DPadDown");
            Assert.Contains("> o_o?", first.Run("screen"));
            // A on that row turns on the drunk state, with its low-pass filter, music pitch and
            // sound clip.
            first.Run("press A\nwait 0.5");
            Assert.True(Controls.IsDrunk);
            Assert.True(Camera.main.GetComponent<AudioLowPassFilter>().enabled);
            Assert.Equal(MusicManager.Instance.DrunkPitch, MusicManager.Instance.PositiveSource.pitch);
            Assert.Contains("drunk", EngineHost.PlayedClips);
            // Back in the level, the look is smoothed: a fifth of a second of full turn gives 15 degrees, 45 sober.
            first.Run("press B\nwait 0.5\npress B\nwait 0.5\npress DPadUp\npress A\nwait 2.5");
            // A 15-degree turn from forward gives a look of (sin 15, 0, cos 15), about (0.26, 0,
            // 0.97).
            Assert.Contains("looking (0.26, 0.00, 0.97)", first.Run("stick right 1 0 0.2\nscreen"));
            using (var again = GameRun.AtHome(first.DataFolder))
            {
                // The page is shown a second time before its settings change.
                string kept = again.Run(Pad.Options(Pad.Gameplay) + "press B\nwait 0.5\npress A\nwait 0.5\nscreen");
                // The counter is created only after the reopen, so it counts just the broadcasts
                // from Restore Defaults.
                ConfigAppliedCounter applied = new GameObject("counter").AddComponent<ConfigAppliedCounter>();
                Assert.Contains("> [ ] Head Bobbing\n  [x] Auto-Jump\n  [x] Show Actions\n  [x] Speedrunner\n  Restore Defaults", kept);
                // Four Downs from Head Bobbing reach Restore Defaults. It turns Head Bobbing on
                // and the other three toggles off.
                Assert.Contains("  [x] Head Bobbing\n  [ ] Auto-Jump\n  [ ] Show Actions\n  [ ] Speedrunner\n> Restore Defaults", again.Run(Pad.Down(4) + "press A\nwait 0.5\nscreen"));
                // Restoring applies once, then once for each toggle it turns.
                Assert.Equal(5, applied.Count);
                Assert.True(Game.Instance.Config.Gameplay.HeadBobbing);
            }
        }
    }

    [Fact]
    public void Job9_SwitchingLanguageRelocalizesEveryText()
    {
        using (var run = GameRun.AtHome())
        {
            // Down moves from English to Français and A picks it. The page's own title is already
            // in French in the same dump.
            Assert.Contains("page: language\n  Langue\n  [ ] English\n> [x] Français\n  Retour", run.Run(Pad.Options(Pad.Language) + "press DPadDown\npress A\nwait 0.5\nscreen"));
            // Two Backs go from the language page to options and then to home, where the selection
            // is still on Options.
            string home = run.Run("press B\nwait 1\npress B\nwait 1\nscreen");
            Assert.Contains("  Menu principal\n  Jouer\n> Options\n  Succès\n  Palette\n  Site web\n  Quitter le jeu", home);
            // Every LocalizedText in the loaded scenes must show the French string for its key,
            // not just the texts on the visible page.
            LocalizedText[] texts = UnityEngine.Object.FindObjectsOfType<LocalizedText>();
            Assert.NotEmpty(texts);
            Assert.All(texts, t => Assert.Equal(Localizer.GetString(t.LocalizationKey, "French"), t.GetComponent<Text>().text));
        }
    }

    [Fact]
    public void Job10_CreditsScrollAndWrap()
    {
        using (var run = GameRun.AtHome())
        {
            // On opening, the list starts with the Design and Music rows under the title.
            Assert.Contains("  Credits\n  Design and code: the studio\n  Music: the studio", run.Run(Pad.Options(Pad.Credits) + "screen"));
            // 40 px rows at 40 px a second: each second the top row goes to the bottom.
            string wrapped = run.Run("wait 2\nscreen");
            // After two seconds, Design and Music have wrapped below Art and Thanks, while the
            // title and Back stay put.
            Assert.Contains("  Credits\n  Art: the studio\n  Thanks for playing\n  Design and code: the studio\n  Music: the studio\n> Back", wrapped);
        }
    }
}
