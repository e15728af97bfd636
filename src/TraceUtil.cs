using System;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace DBUpdater
{
    /// <summary>
    /// log文件生成工具类
    /// </summary>
    public sealed class TraceUtil
    {
        /// <summary>
        /// 容许多线程
        /// </summary>
        private static object streamlock = new object();
        /// <summary>
        /// 将日志信息写入指定log文件
        /// </summary>
        /// <param name="log">日志信息</param>
        /// <param name="traceLevel">日志级别</param>
        public static void WriteTraceToFile(string log, int traceLevel)
        {
            string szTrace = "{0}\\DBUpdaterTrace_{1}.log";

            // The first two characters of the system directory give the drive, e.g. "C:", so logs
            // land in the drive root. Where the system directory is shorter (Mono on Linux) the drive
            // part is empty, and under MONO_IOMAP=all the file lands in the root of the file system.
            string szPart = Environment.SystemDirectory.Length < 2 ? "" : Environment.SystemDirectory.Substring(0, 2);
            // The date in the name starts a new file each day, e.g. DBUpdaterTrace_20240105.log.
            string szPath = string.Format(szTrace, szPart, DateTime.Now.ToString("yyyyMMdd"));
            string szMsg = String.Format("[{0}]", DateTime.Now) + log;
            bool isLocked = false;
            try
            {
                // The ref overload sets isLocked only once the lock is held, so the finally block
                // exits only a lock that was taken.
                Monitor.Enter(streamlock ,ref isLocked);
                try
                {
                    File.AppendAllText(szPath, String.Format("{0}{1}", szMsg, Environment.NewLine));
                }
                catch (Exception ex)
                {
                    // Write failures are swallowed so logging never breaks the caller.
                    System.Diagnostics.Debug.WriteLine(ex.ToString());
                }
            }
            finally
            {
                if (isLocked) Monitor.Exit(streamlock);
            }

        }
    }
}
