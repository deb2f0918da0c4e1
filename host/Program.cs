using System;
using System.Collections.Generic;
using System.Linq;

namespace Host
{
    /// <summary>
    /// The start program: dotnet run --project host -- [--game ixletra|turing] [--clients N]
    /// [--names A,B,...] [--data folder] [--seed N], then typed commands on standard input (see README).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string game = "ixletra";
            int clients = 1;
            string[] names = null;
            string data = null;
            int? seed = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--game": game = args[i + 1].ToLowerInvariant(); break;
                    case "--clients": clients = int.Parse(args[i + 1]); break;
                    case "--names": names = args[i + 1].Split(','); break;
                    case "--data": data = args[i + 1]; break;
                    case "--seed": seed = int.Parse(args[i + 1]); break;
                    default:
                        Console.Error.WriteLine($"unknown option {args[i]}");
                        return 2;
                }
            }
            List<string> nickNames = Enumerable.Range(1, Math.Max(clients, names?.Length ?? 0))
                .Select(i => names != null && i <= names.Length ? names[i - 1] : "Player" + i).ToList();

            var session = new Session(game, nickNames, data, seed);
            Console.WriteLine($"{game}: {nickNames.Count} client(s): {string.Join(", ", nickNames)}. Type 'help' for the commands.");
            bool echo = Console.IsInputRedirected;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                {
                    break;
                }
                if (echo && line.Trim().Length > 0)
                {
                    Console.WriteLine("> " + line.Trim());
                }
                try
                {
                    string output = line.Trim() == "help" ? Client.Help : session.Run(line);
                    if (output.Length > 0)
                    {
                        Console.WriteLine(output.TrimEnd());
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                }
            }
            return 0;
        }
    }
}
