// The start of the three programs: it registers the scene set-ups of the program named on the
// command line, loads its first scene and runs the commands read from standard input.
using System;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var runner = new CommandRunner(Console.Out);
            if (args.Length == 0 || !runner.Start(args[0]))
            {
                Console.Error.WriteLine("usage: dotnet run --project player -- <lighthouse|noodles|viewer>");
                return 2;
            }
            string line;
            while (!runner.Finished && (line = Console.ReadLine()) is not null) runner.Run(line);
            return 0;
        }
    }
}
