/*
 * Sends informational messages to standard output and errors to standard error, one line each.
 */
using System;

namespace AgvServer
{
    internal static class Log
    {
        public static void Info(string msg)
        {
            Console.WriteLine(msg);
        }
        public static void Error(string msg)
        {
            Console.Error.WriteLine(msg);
        }
    }
}
