// The start: a console program doing the engine host's part (see README.md).
// Loads the first scene, then reads one command a line from standard input until `quit`,
// end of input or the game's Application.Quit.
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        Engine.Output = Console.WriteLine;
        Host host;
        try
        {
            host = new Host(args);
        }
        catch (Exception e) when (e is ArgumentException || e is FormatException)
        {
            Console.Error.WriteLine(e.Message);
            return 2;
        }
        host.Start();
        string line;
        while (!host.HasQuit && (line = Console.ReadLine()) != null) host.Run(line);
        return 0;
    }
}
