using System;
using System.IO;

/// <summary>
/// The start: hosts the game the way the engine would, beginning with the scene named by the first
/// argument ("game" when none is given), and plays the commands read from standard input.
/// Options: --data FOLDER chooses where settings and progress are kept.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string firstScene = "game";
        string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game-data");
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) dataFolder = args[++i];
            else firstScene = args[i];
        }

        var host = new Host(dataFolder, Console.Out);
        host.Start(firstScene);
        string line;
        while (!host.Stopped && (line = Console.In.ReadLine()) != null)
        {
            host.Execute(line);
        }
        return 0;
    }
}
