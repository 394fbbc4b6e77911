/*
 * LogMessage and LogWarning both pass the text to PrintConsole with a colour pair. Both use a
 * black background, and the foreground is green for messages and yellow for warnings.
 */
using System;

namespace RosterViewerLib.SimpleFramework
{
    public class Log
    {
        public static void LogMessage(string str)
        {
            PrintConsole(
                ConsoleColor.Black,
                ConsoleColor.Green,
                str
                );
        }

        public static void LogWarning(string str)
        {
            PrintConsole(
                ConsoleColor.Black,
                ConsoleColor.Yellow,
                str
                );
        }

        private static void PrintConsole(ConsoleColor background, ConsoleColor foreground, string str)
        {
        }

    }
}
