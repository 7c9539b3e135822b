/*
 * Routes the program's log messages through Unity's Debug, filtered by a bit-flag log level that
 * is saved in PlayerPrefs. Each overload without a prefix forwards to its prefixed twin using the
 * default prefix. The prefixed overload checks WillLog, formats the text as "prefix: message" and
 * passes the context object only when one is given. The level is read lazily once, cached in a
 * nullable field, and written back to PlayerPrefs on change. The Assert helpers run a predicate
 * and report failures or exceptions through the error path.
 */
using System;
using UnityEngine;

namespace Jalvirel
{
    public static class JalvirelDebug
    {
        /// <summary>
        /// Default prefix used by every overload that takes no prefix argument.
        /// </summary>
        private const string prefix = "Jalvirel";

        public enum LogLevel
        {
            /// <summary>
            /// With zero, the AND in WillLog gives zero for every type, so nothing is logged.
            /// </summary>
            Off = 0,
            Errors = (int)LogType.Error,
            /// <summary>
            /// Levels are unions of LogType bits: Errors is 1, ErrorsAndWarnings is 1|2 = 3,
            /// ErrorsWarningsAndMessages is 7, and Verbose is 15, which sets all four bits.
            /// </summary>
            ErrorsAndWarnings = (int)(LogType.Error | LogType.Warning),
            ErrorsWarningsAndMessages = (int)(LogType.Error | LogType.Warning | LogType.Log),
            Verbose = 15  // Calculate the constant explicitly so that it shows up in the inspector
        }


        /// <summary>
        /// Each value is a distinct power of two, so each LogType is one bit that a LogLevel either
        /// includes or not.
        /// </summary>
        [Flags]
        public enum LogType
        {
            Error = 1,
            Warning = 2,
            Log = 4,
            Verbose = 8,
        }

        // Explicitly initialize to null (used as cached value)
        private static LogLevel? _logLevel = null;

        public static LogLevel logLevel
        {
            get
            {
                // After the first successful read, the value is cached and PlayerPrefs is not read
                // again.
                if (!_logLevel.HasValue)
                {
                    try
                    {
                        // PlayerPrefs wrapped in try catch with default so that it can be run in play mode tests,
                        // which don't allow use of PlayerPrefs
                        _logLevel = (LogLevel)PlayerPrefs.GetInt("JalvirelLogLevel", (int)LogLevel.ErrorsWarningsAndMessages);
                    }
                    catch (Exception)
                    {
                        // The fallback is returned without being cached, so the next get tries
                        // PlayerPrefs again.
                        return LogLevel.ErrorsWarningsAndMessages;
                    }
                }

                return _logLevel.Value;
            }

            set
            {
                // Writes to PlayerPrefs only when the level changes; if the cache is still null,
                // any assigned value counts as a change.
                if (_logLevel != value)
                {
                    _logLevel = value;
                    PlayerPrefs.SetInt("JalvirelLogLevel", (int)_logLevel.Value);
                }
            }
        }

        public static void Log(string message, UnityEngine.Object context = null)
        {
            Log(prefix, message, context);
        }

        public static void Log(string prefix, string message, UnityEngine.Object context = null)
        {
            if (WillLog(LogType.Log))
            {
                // When a context object is given, it is handed to Unity so the console entry is
                // tied to that object.
                if (context != null) Debug.Log(prefix + ": " + message, context);
                else Debug.Log(prefix + ": " + message);
            }
        }

        public static void LogVerbose(string message, UnityEngine.Object context = null)
        {
            LogVerbose(prefix, message, context);
        }

        public static void LogVerbose(string prefix, string message, UnityEngine.Object context = null)
        {
            // Verbose output uses Debug.Log like normal messages and differs only in the bit it
            // must pass, which only level 15 includes.
            if (WillLog(LogType.Verbose))
            {
                if (context != null) Debug.Log(prefix + ": " + message, context);
                else Debug.Log(prefix + ": " + message);
            }
        }

        public static void LogWarning(string message, UnityEngine.Object context = null)
        {
            LogWarning(prefix, message, context);
        }

        public static void LogWarning(string prefix, string message, UnityEngine.Object context = null)
        {
            if (WillLog(LogType.Warning))
            {
                if (context != null) Debug.LogWarning(prefix + ": " + message, context);
                else Debug.LogWarning(prefix + ": " + message);
            }
        }

        public static void LogError(string message, UnityEngine.Object context = null)
        {
            LogError(prefix, message, context);
        }

        public static void LogError(string prefix, string message, UnityEngine.Object context = null)
        {
            if (WillLog(LogType.Error))
            {
                if (context != null) Debug.LogError(prefix + ": " + message, context);
                else Debug.LogError(prefix + ": " + message);
            }
        }

        public static void LogException(Exception e, string customMessage = null, UnityEngine.Object context = null)
        {
            LogException(prefix, e, customMessage, context);
        }

        public static void LogException(string prefix, Exception e, string customMessage = null, UnityEngine.Object context = null)
        {
            if (WillLog(LogType.Error))
            {
                string message = prefix + ": ";
                // For example, customMessage "Load failed" with an InvalidOperationException whose
                // message is "bad" gives "Jalvirel: Load failed (InvalidOperationException: bad)",
                // followed by a newline and the stack trace.
                if (customMessage != null) message += customMessage + " (" + e.GetType().Name + ": " + e.Message + ")";
                else message += e.Message;
                message += "\n" + e.StackTrace;

                if (context != null) Debug.LogError(message, context);
                else Debug.LogError(message);
            }
        }

        public static bool Assert(Func<bool> assertion, string failureMessage)
        {
            try
            {
                // Returns true only when the predicate holds; a false result or a thrown exception
                // both return false after an error-level log.
                if (assertion()) return true;
                else LogError("Jalvirel: Assertion failed (this is a bug, please contact the developers.  Info: " + failureMessage);
            }
            catch (Exception e)
            {
                LogException(e, "Jalvirel: Assertion caused exception (please contact the developers.  Info: " + failureMessage);
            }

            return false;
        }

        public static bool Assert<T>(Func<T, bool> assertion, T obj, string failureMessage)
        {
            try
            {
                // The generic form passes obj to the predicate, so one assertion can be reused
                // across different objects.
                if (assertion(obj)) return true;
                else LogError("Jalvirel: Assertion failed (this is a bug, please contact the developers.  Info: " + failureMessage);
            }
            catch (Exception e)
            {
                LogException(e, "Jalvirel: Assertion caused exception (please contact the developers.  Info: " + failureMessage);
            }

            return false;
        }

        public static bool WillLog(LogType logType)
        {
            // Example: at ErrorsAndWarnings (3), Log (4) gives 3 & 4 = 0, so it is suppressed,
            // while Warning (2) gives 3 & 2 = 2, so it is logged.
            return ((int)logLevel & (int)logType) != 0;
        }
    }
}
