using System;

namespace MelraDex.Core
{
    /// <summary>
    /// Writes timed error lines to standard error, where the host keeps them.
    /// </summary>
    public static class Log
    {
        public static void Error(string message)
        {
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} ERROR {message}");
        }

        public static void Error(Exception exception, string message)
        {
            Error(message + Environment.NewLine + exception);
        }
    }
}
