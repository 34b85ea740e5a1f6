/*
 * Prefixes each message with a tag in brackets. An object tag is replaced by the name of its type.
 */
using System;

namespace syverel.Util
{
    /// <summary>
    /// Writes the app's log lines to System.Diagnostics.Debug.
    /// </summary>
    public static class Log
    {
        public static void Debug(string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine($"[{tag}] {msg}");
        }

        public static void Debug(object tag, string msg)
        {
            // A null object passes a null string tag, which the interpolation prints as empty,
            // giving "[] msg".
            Debug(tag?.GetType().Name, msg);
        }

        public static void Exception(string tag, string msg, Exception e)
        {
            // The exception goes in through its ToString, which includes its type and stack trace.
            Debug(tag, $"{msg} {e}");
        }
    }
}
