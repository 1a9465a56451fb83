/*
 * Info and Error only choose the level tag; Write holds one lock per call, so threads of this
 * process append whole lines one at a time, and each call opens, appends to and closes the file,
 * creating it when missing.
 */
using System;
using System.IO;

namespace WindowsFormsApp1
{
    /// <summary>
    /// Appends time-stamped lines to log.txt beside the program.
    /// </summary>
    public static class LogHelp
    {
        private static readonly object sync = new object();

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        private static void Write(string level, string message)
        {
            lock (sync)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}{Environment.NewLine}");
            }
        }
    }
}
