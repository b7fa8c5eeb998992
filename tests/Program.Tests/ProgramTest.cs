// A test that runs one of the programs as the player does: through its scene set-ups and the
// player's commands, reading what it prints.
using System.IO;
using Player;
using Xunit;

namespace Program.Tests
{
    public abstract class ProgramTest : EngineTest
    {
        protected readonly StringWriter Output = new();
        protected readonly CommandRunner Player;

        protected ProgramTest() { Player = new CommandRunner(Output); }

        protected void Start(string program) => Assert.True(Player.Start(program));

        /// <summary>Runs the commands and returns what they printed.</summary>
        protected string Run(params string[] commands)
        {
            int start = Output.GetStringBuilder().Length;
            foreach (string command in commands) Player.Run(command);
            return Output.ToString().Substring(start);
        }

        /// <summary>No message, coroutine or event handler has thrown so far.</summary>
        protected void AssertNoExceptions() => Assert.DoesNotContain("Exception: ", Output.ToString());
    }
}
