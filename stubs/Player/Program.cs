// The player's console: `dotnet run --project stubs/Player [commands-file]` reads commands from the
// file or from standard input and ends at quit, at the end of input or when the game quits.
using System;
using System.IO;

static class Program
{
    static int Main(string[] args)
    {
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        var host = new Host(Console.Out);
        host.Start();
        Console.WriteLine("player ready: scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " (type help for the commands)");
        string line;
        while ((line = input.ReadLine()) != null)
        {
            if (!host.Execute(line)) break;
        }
        Console.WriteLine("player ends");
        return 0;
    }
}
