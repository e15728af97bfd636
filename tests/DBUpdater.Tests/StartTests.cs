/*
 * Launches the built updater under mono on three old and three new files with 1 as the last
 * argument, then checks the new files and the day's trace log. The asserts show this run carrying
 * users, units, devices, cameras, bookmarks, storage network disks and logs, while the target's
 * admin row takes the old password. The storage target gets disks 5 and 6 from the storage source,
 * not the master's disk 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DBUpdater.Tests
{
    public class StartTests
    {
        [Fact]
        public void RestoreRunCopiesAllThreeDatabasesAndTracesSuccess()
        {
            Db db = new Db();
            string ms = db.Make("master_old.db", "UPDATE [User] SET Password = 'old'; INSERT INTO [User] VALUES (2, 'op', 'op', 'pw');"
                + "INSERT INTO Unit VALUES (10, 'dvr1', 0, 0), (11, 'dvr2', 0, 0), (20, 'cam1', 10, 0), (21, 'cam2', 11, 0);"
                + "INSERT INTO Device VALUES (10, 'dvr1'), (11, 'dvr2'); INSERT INTO Camera VALUES (20, 'cam1'), (21, 'cam2');"
                + "INSERT INTO NetworkDisk VALUES (1, 'master disk');");
            string ss = db.Make("storage_old.db", "INSERT INTO Bookmark VALUES (1, 'b1'), (2, 'b2'); INSERT INTO NetworkDisk VALUES (5, 'nas1'), (6, 'nas2');");
            string ls = db.Make("log_old.db", "INSERT INTO Log VALUES (1, 'l1'), (2, 'l2');");
            string mt = db.Make("master_new.db"), st = db.Make("storage_new.db"), lt = db.Make("log_new.db");

            // Argument order matches Program's usage text: master, storage and log, each as source
            // then target, then the integer.
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\" \"{4}\" \"{5}\" \"{6}\" 1",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DBUpdater.exe"), ms, mt, ss, st, ls, lt));
            start.UseShellExecute = false;
            // Makes Mono map Windows-style paths and names that differ only in case.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // Fails if the process is still running after two minutes; the exit code is not
                // checked, so the result is judged from the files alone.
                Assert.True(process.WaitForExit(120000));
            }

            Assert.Equal("1,2", Db.Read(mt, "SELECT UID FROM [User] ORDER BY UID"));
            Assert.Equal("old", Db.Read(mt, "SELECT Password FROM [User] WHERE ID = 'admin'"));
            Assert.Equal("10,11,20,21", Db.Read(mt, "SELECT UID FROM Unit ORDER BY UID"));
            Assert.Equal("10,11", Db.Read(mt, "SELECT UID FROM Device ORDER BY UID"));
            Assert.Equal("20,21", Db.Read(mt, "SELECT UID FROM Camera ORDER BY UID"));
            Assert.Equal("1,2", Db.Read(st, "SELECT UID FROM Bookmark ORDER BY UID"));
            Assert.Equal("5,6", Db.Read(st, "SELECT UID FROM NetworkDisk ORDER BY UID"));
            Assert.Equal("1,2", Db.Read(lt, "SELECT UID FROM Log ORDER BY UID"));

            // The trace file sits at the filesystem root and is named by today's date, so a run
            // crossing midnight would look in the next day's file.
            string trace = File.ReadAllText("/DBUpdaterTrace_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            int parameters = trace.IndexOf("DBUpdater Parameters master_source[" + ms + "]");
            Assert.True(parameters >= 0);
            // The success line must come after this run's parameter line, so earlier runs logged
            // in the same file do not count.
            Assert.True(trace.IndexOf("@@@@@ DBUpdater Success!!!! @@@@@", parameters) > parameters);
        }
    }
}
