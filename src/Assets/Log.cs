/*
 * Thin wrappers over the Unity console that format a composite-format string with string.Format
 * before logging it as a message or an error.
 */
using UnityEngine;

namespace Assets
{
    class Log
    {
        public static void Debug(string format, params object[] objs)
        {
            UnityEngine.Debug.Log(string.Format(format, objs));
        }

        public static void Error(string format, params object[] objs)
        {
            UnityEngine.Debug.LogError(string.Format(format, objs));
        }

        public static void Error(object obj)
        {
            UnityEngine.Debug.LogError(obj.ToString());
        }
    }
}
