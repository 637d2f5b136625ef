using System.Diagnostics;

namespace FTSWTool
{
    /// <summary>
    /// Writes trace messages through System.Diagnostics.Trace. A message is written when its level
    /// is at or below the level set; NotTrace writes none.
    /// </summary>
    static class DebugLog
    {
        public static DebugLevel level = DebugLevel.Error;

        static void Write(DebugLevel messageLevel, string message)
        {
            if (level == DebugLevel.NotTrace || messageLevel > level)
            {
                return;
            }
            Trace.WriteLine(message, messageLevel.ToString());
        }

        public static void TraceInfo(string message)
        {
            Write(DebugLevel.Info, message);
        }

        public static void TraceErr(string message)
        {
            Write(DebugLevel.Error, message);
        }

        public static void TraceDbg(string message)
        {
            Write(DebugLevel.Debug, message);
        }
    }
}
