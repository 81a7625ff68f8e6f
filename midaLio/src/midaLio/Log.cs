/*
 * Writes formatted lines to the Crestron error log, prefixed with "Zenvatix:" and the calling
 * class and method. Debug lines use the prefix "Zenvatix Debug:" instead. Every writer goes
 * through FormatString, and WriteDebug hands its line to a caller-supplied action rather than to
 * the error log. WriteTrace writes nothing.
 */
using System;
using Crestron.SimplSharp;

namespace midaLio
{
    /// <summary>
    /// Helper class to allow for the logging of Debug messages, or variables to the terminal
    /// The usage of the general charater format {} for string, combined with string,object[] is to allow for a flexible
    /// set of objects to be printed without ignoring them. 
    /// </summary>
    internal static class Log
    {
        /// <summary>
        /// Calls string.Format only when tokens are given, so a message containing braces but no
        /// tokens prints as is instead of throwing FormatException.
        /// </summary>
        private static string FormatString(string aMessage,params object[] aStringFormatTokens)
        {
            if (aStringFormatTokens.Length > 0)
                return string.Format(aMessage, aStringFormatTokens);
            else
                return aMessage;
        }

        public static void WriteDebug(Action<string> aPrintAction, string callerClass, string callerMethod, string aMessage, params object[] stringFormatTokens)
        {
            string formattedString = FormatString(aMessage, stringFormatTokens);
            aPrintAction($"Zenvatix Debug:{callerClass} - {callerMethod}: {formattedString}");
        }

        /// <summary>
        /// When the filter is false nothing is formatted or written, so disabled debug calls cost
        /// little more than the call itself.
        /// </summary>
        public static void WriteDebugIfEnabled(bool aFilter, string callerClass, string callerMethod, string aMessage, params object[] stringFormatTokens)
        {
            if (aFilter)
            {
                string formattedString = FormatString(aMessage, stringFormatTokens);
                ErrorLog.Notice($"Zenvatix Debug:{callerClass} - {callerMethod}: {formattedString}");
            }
        }

        public static void WriteError(string callerClass, string callerMethod, string aMessage, params object[] stringFormatTokens)
        {
            string formattedString = FormatString(aMessage, stringFormatTokens);
            ErrorLog.Error($"Zenvatix:{callerClass} - {callerMethod}: {formattedString}");
        }
        
        public static void WriteWarning(string callerClass, string callerMethod, string aMessage, params object[] stringFormatTokens)
        {
            string formattedString = FormatString(aMessage, stringFormatTokens);
            ErrorLog.Warn($"Zenvatix:{callerClass} - {callerMethod}: {formattedString}");
        }

        public static void WriteNotice(string callerClass, string callerMethod, string aMessage, params object[] stringFormatTokens)
        {
            string formattedString = FormatString(aMessage, stringFormatTokens);
            ErrorLog.Notice($"Zenvatix:{callerClass} - {callerMethod}: {formattedString}");
        }
        
        /// <summary>
        /// Accepts the same arguments as the other writers but produces no output.
        /// </summary>
        public static void WriteTrace(string callerClass, string callerMethod, string aMessage, params object[] stringFormatTokens)
        {
        }
    }
}
