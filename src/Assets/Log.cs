using UnityEngine;

namespace Assets
{
    class Log
    {
        public static void Debug(string formmater, params object[] objs)
        {
            UnityEngine.Debug.Log(string.Format(formmater, objs));
        }

        public static void Error(string formmater, params object[] objs)
        {
            UnityEngine.Debug.LogError(string.Format(formmater, objs));
        }

        public static void Error(object obj)
        {
            UnityEngine.Debug.LogError(obj.ToString());
        }
    }
}
