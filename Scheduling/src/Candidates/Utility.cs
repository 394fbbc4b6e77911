/*
 * Supplies two empty marker attributes and console loggers that print a message as one full-width
 * coloured bar. A debug-only assertion reports its failures through the error logger.
 */
#define DEBUG

using System;
using System.Diagnostics;

namespace Candidates
{
    [Marker]
    internal sealed class MarkerAttribute : Attribute
    {
    }

    [Marker]
    internal sealed class FlagAttribute : Attribute
    {
    }

    internal class ConsoleLog
    {

        /// <summary>
        /// The compiler keeps calls only where DEBUG is defined at the call site, so the define
        /// above covers only calls in this file.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void DebugAssert(bool condition, string message)
        {
            if(!condition)
                LogError(message);
        }
        /// <summary>
        /// Pads the message to one column less than the window width, so the red background spans
        /// the line. Any exception, such as from a null message or an unavailable console width, is
        /// swallowed, so logging never throws.
        /// </summary>
        internal static void LogError(string message)
        {
            try
            {
                Console.BackgroundColor = ConsoleColor.Red;
                Console.ForegroundColor = ConsoleColor.Black;
                Console.WriteLine(message.PadRight(Console.WindowWidth - 1));
                Console.ResetColor();
            }
            catch{ }
        }
        /// <summary>
        /// Same as LogError, with a yellow bar.
        /// </summary>
        internal static void LogWarning(string message)
        {
            try
            {
                Console.BackgroundColor = ConsoleColor.Yellow;
                Console.ForegroundColor = ConsoleColor.Black;
                Console.WriteLine(message.PadRight(Console.WindowWidth - 1));
                Console.ResetColor();
            }
            catch{ }
        }
        /// <summary>
        /// Same as LogError, with a green bar.
        /// </summary>
        internal static void LogSuccess(string message)
        {
            try
            {
                Console.BackgroundColor = ConsoleColor.Green;
                Console.ForegroundColor = ConsoleColor.Black;
                Console.WriteLine(message.PadRight(Console.WindowWidth - 1));
                Console.ResetColor();
            }
            catch{ }
        }
    }
}
