using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The game's own pieces the menu jobs load: strings, the level registry and the wipe.</summary>
public class GamePiecesTests
{
    [Fact]
    public void UJeli_ReadsEveryShippedStringsFileIntoTheSameKeysForEachLanguage()
    {
        using (var run = new GameRun())
        {
            Assert.Equal(new[] { "English", "French" }, Localizer.AvailableLanguages);
            string[] englishKeys = null;
            foreach (string language in Localizer.AvailableLanguages)
            {
                UJeli[] entries = Resources.LoadAll<TextAsset>("Localization/" + language + "/Strings")
                    .SelectMany(asset => UJeli.Parse(asset.text).Children).ToArray();
                Assert.All(entries, e => Assert.Equal(e.Value.Replace("\\n", "\n"), Localizer.GetString(e.Name, language)));
                string[] keys = entries.Select(e => e.Name).OrderBy(k => k, StringComparer.Ordinal).ToArray();
                Assert.Equal(keys.Distinct().Count(), keys.Length);
                Assert.Equal(englishKeys ?? keys, keys);
                englishKeys = keys;
            }
            Assert.Contains("message.exit", englishKeys);
            Assert.Equal("You have finished every level.\nThank you for playing!", Localizer.GetString("message.game_over", "English"));
        }
    }

    [Fact]
    public void UJeli_RejectsALineThatIsNoEntryNamingItsLine()
    {
        UJeli root = UJeli.Parse("# comment\n\nlink = a = b\n\tchild = \n");
        UJeli link = root.Children.Single();
        Assert.Equal("a = b", link.Value);
        Assert.Equal(("child", ""), (link.Children.Single().Name, link.Children.Single().Value));

        FormatException error = Assert.Throws<FormatException>(() => UJeli.Parse("title.home = Home\nno value here\n"));
        Assert.Contains("Line 2", error.Message);
    }

    [Fact]
    public void LevelRegistry_HoldsFourChaptersOfMadeAndPlaceholderSlotsWithTheirActions()
    {
        using (var run = new GameRun())
        {
            Game game = Game.Instance;
            Assert.Equal(32, game.LevelNameRegistry.Length);
            Assert.DoesNotContain(game.LevelNameRegistry, name => name == null);
            int[] made = Enumerable.Range(0, Game.NumLevels).Where(i => game.IsLevelMade(i)).ToArray();
            // B-1 and D-8; every other slot is a placeholder.
            Assert.Equal(new[] { 0, 1, 8, 31 }, made);
            Assert.Equal("tutorial", game.GetLevelName(0, 0));
            Assert.All(Enumerable.Range(0, Game.NumLevels).Except(made), i => Assert.StartsWith("-", game.GetLevelName(i)));
            Assert.True(game.GetLevelRequiredActions(0, 1) > 0);
        }
    }

    [Fact]
    public void Wiper_ClosesAndOpensOverItsDurationWhileTimeIsStopped()
    {
        using (var run = GameRun.AtHome())
        {
            Time.timeScale = 0f;
            Image cover = Wiper.Instance.transform.Find("wipe").GetComponent<Image>();
            Wiper.Instance.Close();
            run.Host.RunSeconds(Wiper.Instance.WipeDuration / 2f);
            Assert.Equal(0.5f, cover.color.a, 1);
            run.Host.RunSeconds(Wiper.Instance.WipeDuration / 2f);
            Assert.Contains("view: covered", run.Host.Screen());
            Wiper.Instance.Open();
            run.Host.RunSeconds(Wiper.Instance.WipeDuration);
            Assert.Equal(0f, cover.color.a);
        }
    }
}
