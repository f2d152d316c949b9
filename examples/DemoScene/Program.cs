/*
 * Reads commands from standard input one line at a time and passes each to a DemoHost, which
 * writes its replies to standard output. The loop ends at the end of input or on "quit", and then
 * the engine host is unloaded.
 */
using System;
using UnityEngine;

namespace CuteRPGPack.Demo
{
    /// <summary>Starts the demo: one command a line on standard input, frames run between them.</summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new DemoHost();
            Console.WriteLine("CuteRPGPack demo ready. Commands: wait, key, hold, release, click, clickat, dclickat, drag, scroll, show.");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // The line is trimmed first, so " quit " also ends the loop; "quit" never reaches
                // the host.
                if (line.Trim() == "quit") break;
                try
                {
                    host.Run(line, Console.Out);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
                {
                    // Only argument, format and index errors are reported here, and the loop goes
                    // on. Any other exception propagates out of Main and skips EngineHost.Unload.
                    Console.WriteLine("error: " + e.Message);
                }
            }
            EngineHost.Unload();
        }
    }
}
