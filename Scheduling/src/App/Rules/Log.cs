namespace App.Rules
{
    using System;
    using System.IO;

    /// <summary>
    /// The engine's message log. Warnings go to Output, which is the console unless a caller
    /// replaces it (the viewer redirects it while a file loads).
    /// </summary>
    internal static class Log
    {
        internal static TextWriter Output = Console.Out;

        internal static void Write(string message)
        {
            TextWriter output = Output;
            if (output != null)
            {
                output.WriteLine(message);
            }
        }
    }
}
