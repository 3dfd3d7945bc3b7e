using UnityEngine;
using System;

namespace Soomla.Traceback
{
    /// <summary>
    /// Logging helpers that prefix every message with a tag.
    /// </summary>
    public static class TracebackUtils
    {

        private static bool isDebugBuild = false;
        private static bool isDebugBuildSet;

        /// <summary>
        /// Prints the given message using `Debug.Log` if this is a debug build.
        /// </summary>
        /// <param name="tag">Tag.</param>
        /// <param name="message">Message.</param>
        public static void LogDebug(string tag, string message)
        {
            // Debug.isDebugBuild is read once, and the result is cached for all later calls.
            if (!isDebugBuildSet)
            {
                try
                {
                    isDebugBuild = Debug.isDebugBuild;
                }
                catch (Exception e)
                {
                    // If reading the flag throws, debug logging is turned on and the exception
                    // message is logged under the tag.
                    isDebugBuild = true;
                    Debug.Log(string.Format("{0} {1}", tag, e.Message));
                }
                isDebugBuildSet = true;
            }

            if (isDebugBuild)
            {
                Debug.Log(string.Format("{0} {1}", tag, message));
            }
        }

        /// <summary>
        /// Prints the given message using `Debug.LogError`.
        /// </summary>
        /// <param name="tag">Tag.</param>
        /// <param name="message">Message.</param>
        public static void LogError(string tag, string message)
        {
            Debug.LogError(string.Format("{0} {1}", tag, message));
        }

        /// <summary>
        /// Prints the given message using `Debug.LogWarning`.
        /// </summary>
        /// <param name="tag">Tag.</param>
        /// <param name="message">Message.</param>
        public static void LogWarning(string tag, string message)
        {
            Debug.LogWarning(string.Format("{0} {1}", tag, message));
        }

        /// <summary>
        /// Returns the class name of the given object.
        /// </summary>
        /// <param name='target'>Target.</param>
        public static string GetClassName(System.Object target)
        {
            // A null target throws NullReferenceException.
            return target.GetType().Name;

        }
    }
}
