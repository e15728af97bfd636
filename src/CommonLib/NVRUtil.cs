using System.Diagnostics;

namespace CommonLib
{
    public static class NVRUtil
    {
        /// <summary>
        /// Sends the line to the debugger output (MONO_TRACE_LISTENER=Console.Out shows it under Mono).
        /// </summary>
        public static void OutputDebugString(string msg)
        {
            Trace.WriteLine(msg);
        }
    }
}
