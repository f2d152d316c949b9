using System;
using System.IO;

namespace CuteRPGPack.Tests
{
    internal static class TestKit
    {
        /// <summary>Runs the action and returns what it printed (audio plays, URLs, logs).</summary>
        internal static string Capture(Action action)
        {
            // Restored in the finally block even if the action throws, so later tests still print
            // to the real console.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }
    }
}
