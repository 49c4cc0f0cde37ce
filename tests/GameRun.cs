using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the example's host in this process from a clean start: the game's static fields back to
/// their first values and a data folder of its own (or a given one, to play a restart).
/// </summary>
public sealed class GameRun : IDisposable
{
    private readonly bool _ownsFolder;

    public GameRun(string firstScene = "game", string dataFolder = null)
    {
        ResetStatics();
        _ownsFolder = dataFolder == null;
        DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Host = new Host(DataFolder, Output);
        Host.Start(firstScene);
    }

    public Host Host { get; }
    public StringWriter Output { get; } = new StringWriter();
    public string DataFolder { get; }

    /// <summary>Plays the commands and returns what they printed.</summary>
    public string Run(string script)
    {
        int start = Output.GetStringBuilder().Length;
        Host.Run(script);
        return Output.ToString().Substring(start);
    }

    /// <summary>Boots through both splash screens to the home page.</summary>
    public static GameRun AtHome(string dataFolder = null)
    {
        var run = new GameRun("game", dataFolder);
        run.Run("wait 8");
        Assert.Equal("home", GameMenu.Instance.CurrentPageID);
        return run;
    }

    public void Dispose()
    {
        if (_ownsFolder && Directory.Exists(DataFolder)) Directory.Delete(DataFolder, true);
    }

    /// <summary>Each static field's value as its class initializer left it (a type initializer does not run twice).</summary>
    private static readonly Dictionary<FieldInfo, object> FirstValues = new Dictionary<FieldInfo, object>();

    private static void ResetStatics()
    {
        foreach (Type type in typeof(Game).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition && !t.IsDefined(typeof(CompilerGeneratedAttribute))))
        {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.IsLiteral || field.IsInitOnly) continue;
                if (!FirstValues.TryGetValue(field, out object value)) FirstValues[field] = value = field.GetValue(null);
                // A list starts empty again rather than shared with the last run.
                field.SetValue(null, value is IList ? Activator.CreateInstance(value.GetType()) : value);
            }
        }
    }
}
