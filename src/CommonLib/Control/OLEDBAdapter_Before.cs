/*
 * Copies table contents between SQLite files through in-memory rows: Select fills a list with one
 * column-name-to-value map per row, and Insert writes such maps into the same-named table of
 * whichever file was chosen last. CreateDBWithFullPath sets the connection string that every later
 * call reads, so it must run before any other call and again to switch files. The public wrappers
 * only fix a table name or an SQL text and hand off to Select, Insert or Execute, which all go
 * through Run. Run gives each call its own connection and transaction, so a failing call leaves
 * the file unchanged and returns NG.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace CommonLib.Control
{
    /// <summary>
    /// Data layer over one database file. The files are SQLite files (src/schema.sql) opened
    /// through Mono.Data.Sqlite; each table is named after the list it holds. Every call opens and
    /// closes its own connection.
    /// </summary>
    public class OLEDBAdapter_Before
    {
        /// <summary>
        /// Set only by CreateDBWithFullPath and read by Run on every call; an adapter points at one
        /// file at a time, so the tests call CreateDBWithFullPath again to move between source and
        /// targets.
        /// </summary>
        string m_connString;

        /// <summary>
        /// A file that does not exist is never created: every call on it then gives NG.
        /// </summary>
        public RET_TYPE CreateDBWithFullPath(string path)
        {
            // FailIfMissing makes Open throw for an absent path, and Run turns that exception into
            // NG.
            m_connString = new SqliteConnectionStringBuilder { DataSource = path, FailIfMissing = true }.ToString();
            // The empty work still opens the file and commits an empty transaction, so the result
            // tells whether the path can be opened at all.
            return Run(cmd => { });
        }

        #region #### SELECT ####
        /// <summary>
        /// Each wrapper appends to the list it is given without clearing it, so reading twice into
        /// one list holds every row twice.
        /// </summary>
        public RET_TYPE SelectUnitList(ref List<Dictionary<string, object>> list) { return Select("Unit", list); }
        public RET_TYPE SelectMasterServerList(ref List<Dictionary<string, object>> list) { return Select("Master", list); }
        /// <summary>
        /// The only read with a row cap: max_cam becomes the LIMIT, so 3 Storage rows with max_cam
        /// 2 give 2 maps, as the adapter test checks; every other wrapper passes the default -1.
        /// </summary>
        public RET_TYPE SelectStorageServerList(ref List<Dictionary<string, object>> list, int max_cam) { return Select("Storage", list, max_cam); }
        public RET_TYPE SelectStorageDiskList(ref List<Dictionary<string, object>> list) { return Select("StorageDisk", list); }
        public RET_TYPE SelectNetworkDiskList(ref List<Dictionary<string, object>> list) { return Select("NetworkDisk", list); }
        public RET_TYPE SelectDeviceList(ref List<Dictionary<string, object>> list) { return Select("Device", list); }
        public RET_TYPE SelectCameraList(ref List<Dictionary<string, object>> list) { return Select("Camera", list); }
        public RET_TYPE SelectCameraAlarmInList(ref List<Dictionary<string, object>> list) { return Select("CameraAlarmIn", list); }
        public RET_TYPE SelectVideoList(ref List<Dictionary<string, object>> list) { return Select("Video", list); }
        public RET_TYPE SelectAlarmInList(ref List<Dictionary<string, object>> list) { return Select("AlarmIn", list); }
        public RET_TYPE SelectAlarmOutList(ref List<Dictionary<string, object>> list) { return Select("AlarmOut", list); }
        public RET_TYPE SelectUserList(ref List<Dictionary<string, object>> list) { return Select("User", list); }
        public RET_TYPE SelectUserGroupCameraList(ref List<Dictionary<string, object>> list) { return Select("UserGroupCamera", list); }
        public RET_TYPE SelectScheduleList(ref List<Dictionary<string, object>> list) { return Select("Schedule", list); }
        public RET_TYPE SelectScheduleLineList(ref List<Dictionary<string, object>> list) { return Select("ScheduleLine", list); }
        public RET_TYPE SelectHolidayList(ref List<Dictionary<string, object>> list) { return Select("Holiday", list); }
        public RET_TYPE SelectEmailList(ref List<Dictionary<string, object>> list) { return Select("Email", list); }
        public RET_TYPE SelectEmailCameraList(ref List<Dictionary<string, object>> list) { return Select("EmailCamera", list); }
        public RET_TYPE SelectEmailCameraAlarmList(ref List<Dictionary<string, object>> list) { return Select("EmailCameraAlarm", list); }
        public RET_TYPE SelectEmailCCList(ref List<Dictionary<string, object>> list) { return Select("EmailCC", list); }
        public RET_TYPE SelectEmailReceiverList(ref List<Dictionary<string, object>> list) { return Select("EmailReceiver", list); }
        public RET_TYPE SelectEventSoundFileList(ref List<Dictionary<string, object>> list) { return Select("EventSoundFile", list); }
        public RET_TYPE SelectBackupScheduleList(ref List<Dictionary<string, object>> list) { return Select("BackupSchedule", list); }
        public RET_TYPE SelectBackupScheduleCameraList(ref List<Dictionary<string, object>> list) { return Select("BackupScheduleCamera", list); }
        public RET_TYPE SelectScheduleRemoteBackupList(ref List<Dictionary<string, object>> list) { return Select("ScheduleRemoteBackup", list); }
        public RET_TYPE SelectScheduleRemoteBackupLineList(ref List<Dictionary<string, object>> list) { return Select("ScheduleRemoteBackupLine", list); }
        public RET_TYPE SelectArchivingScheduleList(ref List<Dictionary<string, object>> list) { return Select("ArchivingSchedule", list); }
        public RET_TYPE SelectArchivingTaskList(ref List<Dictionary<string, object>> list) { return Select("ArchivingTask", list); }
        public RET_TYPE SelectArchivingScheduleTaskList(ref List<Dictionary<string, object>> list) { return Select("ArchivingScheduleTask", list); }
        public RET_TYPE SelectArchivingScheduleCameraList(ref List<Dictionary<string, object>> list) { return Select("ArchivingScheduleCamera", list); }
        public RET_TYPE SelectAutoRecoveryBackupList(ref List<Dictionary<string, object>> list) { return Select("AutoRecoveryBackup", list); }
        public RET_TYPE SelectBookmarkList(ref List<Dictionary<string, object>> list) { return Select("Bookmark", list); }
        public RET_TYPE SelectLogList(ref List<Dictionary<string, object>> list) { return Select("Log", list); }
        #endregion

        #region #### INSERT ####
        /// <summary>
        /// Each wrapper writes into the same-named table of the current file; a key that is not a
        /// column of that table makes the statement fail, and the whole list is rolled back with
        /// NG.
        /// </summary>
        public RET_TYPE InsertUnitList(List<Dictionary<string, object>> rows) { return Insert("Unit", rows); }
        public RET_TYPE InsertMasterList(List<Dictionary<string, object>> rows) { return Insert("Master", rows); }
        public RET_TYPE InsertStorageList(List<Dictionary<string, object>> rows) { return Insert("Storage", rows); }
        public RET_TYPE InsertStorageDiskList(List<Dictionary<string, object>> rows) { return Insert("StorageDisk", rows); }
        public RET_TYPE InsertNetworkDiskList(List<Dictionary<string, object>> rows) { return Insert("NetworkDisk", rows); }
        public RET_TYPE InsertDeviceList(List<Dictionary<string, object>> rows) { return Insert("Device", rows); }
        public RET_TYPE InsertCameraList(List<Dictionary<string, object>> rows) { return Insert("Camera", rows); }
        public RET_TYPE InsertCameraAlarmInList(List<Dictionary<string, object>> rows) { return Insert("CameraAlarmIn", rows); }
        public RET_TYPE InsertVideoList(List<Dictionary<string, object>> rows) { return Insert("Video", rows); }
        public RET_TYPE InsertAlarmInList(List<Dictionary<string, object>> rows) { return Insert("AlarmIn", rows); }
        public RET_TYPE InsertAlarmOutList(List<Dictionary<string, object>> rows) { return Insert("AlarmOut", rows); }
        public RET_TYPE InsertUserList(List<Dictionary<string, object>> rows) { return Insert("User", rows); }
        public RET_TYPE InsertScheduleList(List<Dictionary<string, object>> rows) { return Insert("Schedule", rows); }
        public RET_TYPE InsertScheduleLineList(List<Dictionary<string, object>> rows) { return Insert("ScheduleLine", rows); }
        public RET_TYPE InsertHolidayList(List<Dictionary<string, object>> rows) { return Insert("Holiday", rows); }
        public RET_TYPE InsertEmailList(List<Dictionary<string, object>> rows) { return Insert("Email", rows); }
        public RET_TYPE InsertEmailCameraList(List<Dictionary<string, object>> rows) { return Insert("EmailCamera", rows); }
        public RET_TYPE InsertEmailCameraAlarmList(List<Dictionary<string, object>> rows) { return Insert("EmailCameraAlarm", rows); }
        public RET_TYPE InsertEmailCCList(List<Dictionary<string, object>> rows) { return Insert("EmailCC", rows); }
        public RET_TYPE InsertEmailReceiverList(List<Dictionary<string, object>> rows) { return Insert("EmailReceiver", rows); }
        public RET_TYPE InsertEventSoundFileList(List<Dictionary<string, object>> rows) { return Insert("EventSoundFile", rows); }
        public RET_TYPE InsertBackupScheduleList(List<Dictionary<string, object>> rows) { return Insert("BackupSchedule", rows); }
        public RET_TYPE InsertBackupScheduleCameraList(List<Dictionary<string, object>> rows) { return Insert("BackupScheduleCamera", rows); }
        public RET_TYPE InsertScheduleRemoteBackupList(List<Dictionary<string, object>> rows) { return Insert("ScheduleRemoteBackup", rows); }
        public RET_TYPE InsertScheduleRemoteBackupLineList(List<Dictionary<string, object>> rows) { return Insert("ScheduleRemoteBackupLine", rows); }
        public RET_TYPE InsertArchivingScheduleList(List<Dictionary<string, object>> rows) { return Insert("ArchivingSchedule", rows); }
        public RET_TYPE InsertArchivingTaskList(List<Dictionary<string, object>> rows) { return Insert("ArchivingTask", rows); }
        public RET_TYPE InsertArchivingScheduleTaskList(List<Dictionary<string, object>> rows) { return Insert("ArchivingScheduleTask", rows); }
        public RET_TYPE InsertArchivingScheduleCameraList(List<Dictionary<string, object>> rows) { return Insert("ArchivingScheduleCamera", rows); }
        public RET_TYPE InsertAutoRecoveryBackupList(List<Dictionary<string, object>> rows) { return Insert("AutoRecoveryBackup", rows); }
        public RET_TYPE InsertBookmarkList(List<Dictionary<string, object>> rows) { return Insert("Bookmark", rows); }
        public RET_TYPE InsertLogList(List<Dictionary<string, object>> rows) { return Insert("Log", rows); }

        /// <summary>
        /// With checkLinks (the master copy) only the rows whose user and camera are in the copied
        /// lists are written; without it every row is.
        /// </summary>
        public RET_TYPE InsertUserGroupCameraList(List<Dictionary<string, object>> rows, List<Dictionary<string, object>> users, List<Dictionary<string, object>> cameras, bool checkLinks)
        {
            // Without link checking the list is written unchanged, including rows that point at
            // users or cameras absent from the given lists.
            if (!checkLinks) return Insert("UserGroupCamera", rows);

            // A link is kept when some user's UID equals its UserUID and some camera's UID equals
            // its CameraUID. object.Equals needs the boxed values to match in type as well as
            // value, which holds when all three lists were read by Select from integer columns.
            // Example: with only camera 20 listed, links (1, camera 20) and (2, camera 21) leave
            // just link 1.
            return Insert("UserGroupCamera", rows.FindAll(r => users.Exists(u => Equals(u["UID"], r["UserUID"]))
                                                          && cameras.Exists(c => Equals(c["UID"], r["CameraUID"]))));
        }
        #endregion

        /// <summary>
        /// Writes only the admin's password from the given user list into this file's admin row.
        /// </summary>
        public RET_TYPE InsertAdminPW(List<Dictionary<string, object>> users)
        {
            // The first map whose ID is the string "admin" is taken; its other columns are
            // ignored.
            Dictionary<string, object> admin = users.Find(u => Equals(u["ID"], "admin"));
            // A list without an admin fails before any file is opened.
            if (admin == null) return RET_TYPE.RT_RESULT_NG;

            // The WHERE matches the target's own admin row, so its UID and other columns stay as
            // they were; if the target has no admin row, nothing changes and the call still
            // returns OK.
            return Execute("UPDATE [User] SET Password = @p0 WHERE ID = 'admin'", admin["Password"]);
        }

        public RET_TYPE UpdateUnitStatusToDB(int uid, UNIT_STATUS status)
        {
            // The enum is stored as its integer, so UNIT_STATUS_OVER_MAX_LICENSE writes 1; values
            // bind in order to @p0 then @p1, and an unknown UID updates nothing yet still gives
            // OK.
            return Execute("UPDATE Unit SET Status = @p0 WHERE UID = @p1", (int)status, uid);
        }

        public RET_TYPE DeleteUnitWithStatus(int status)
        {
            // Takes the raw number, so 1 removes every unit marked over the license limit;
            // matching no rows is still OK.
            return Execute("DELETE FROM Unit WHERE Status = @p0", status);
        }

        /// <summary>
        /// Adds every row of the table to list, one map of column name to value per row. A negative
        /// limit reads all rows.
        /// </summary>
        RET_TYPE Select(string table, List<Dictionary<string, object>> list, int limit = -1)
        {
            return Run(cmd =>
            {
                // A table name cannot be bound as a parameter, so it is formatted in; names come
                // only from the wrappers' literals. No ORDER BY is given, so which rows a cap
                // keeps follows SQLite's scan order.
                cmd.CommandText = string.Format("SELECT * FROM [{0}] LIMIT @limit", table);
                cmd.Parameters.AddWithValue("@limit", limit);
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Dictionary<string, object> row = new Dictionary<string, object>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Keys are the column names from SELECT *, which lets Insert write the
                            // map back unchanged; a NULL column comes back as DBNull.Value, not
                            // null.
                            row[reader.GetName(i)] = reader.GetValue(i);
                        }
                        // Rows are added while reading, so if reading fails midway the list keeps
                        // the rows already added even though the call returns NG.
                        list.Add(row);
                    }
                }
            });
        }

        /// <summary>
        /// Writes each row with its own columns; a row whose UID is already there replaces it.
        /// </summary>
        RET_TYPE Insert(string table, List<Dictionary<string, object>> rows)
        {
            return Run(cmd =>
            {
                // All rows go through one command inside Run's single transaction, so either the
                // whole list is written or none of it is; an empty list writes nothing and returns
                // OK.
                foreach (Dictionary<string, object> row in rows)
                {
                    List<string> columns = new List<string>();
                    List<string> names = new List<string>();
                    // The command is reused, so the previous row's values are dropped before this
                    // row binds its own.
                    cmd.Parameters.Clear();
                    foreach (KeyValuePair<string, object> column in row)
                    {
                        columns.Add("[" + column.Key + "]");
                        // Parameter names follow this row's key order; for example, a row {UID: 1,
                        // Name: "b1"} gives [UID], [Name] and @p0, @p1, bound to 1 and "b1".
                        names.Add("@p" + names.Count);
                        cmd.Parameters.AddWithValue(names[names.Count - 1], column.Value);
                    }
                    // Each row builds its own statement, so rows in one list may carry different
                    // column sets; INSERT OR REPLACE removes any row that conflicts on a unique
                    // key before inserting.
                    cmd.CommandText = string.Format("INSERT OR REPLACE INTO [{0}] ({1}) VALUES ({2})", table, string.Join(", ", columns), string.Join(", ", names));
                    cmd.ExecuteNonQuery();
                }
            });
        }

        RET_TYPE Execute(string sql, params object[] values)
        {
            return Run(cmd =>
            {
                cmd.CommandText = sql;
                // Values bind by position as @p0, @p1 and so on, so the SQL must name them in that
                // order.
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                // Success depends only on the statement running; the number of affected rows is
                // discarded.
                cmd.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Opens the file, runs the work in one transaction and closes it again. Any exception is
        /// reported and gives NG.
        /// </summary>
        RET_TYPE Run(Action<SqliteCommand> work)
        {
            try
            {
                // The connection is opened and closed within this call, so no handle stays open
                // between calls.
                using (SqliteConnection conn = new SqliteConnection(m_connString))
                {
                    conn.Open();
                    using (SqliteTransaction tran = conn.BeginTransaction())
                    using (SqliteCommand cmd = conn.CreateCommand())
                    {
                        cmd.Transaction = tran;
                        // If work throws, Commit is skipped and disposing the transaction rolls it
                        // back before the catch below runs.
                        work(cmd);
                        tran.Commit();
                    }
                }
                return RET_TYPE.RT_RESULT_OK;
            }
            catch (Exception ex)
            {
                // The full exception text goes to the trace output; callers see only NG and must
                // look there for the cause.
                NVRUtil.OutputDebugString("### OLEDBAdapter_Before <" + ex.ToString() + "> ###");
                return RET_TYPE.RT_RESULT_NG;
            }
        }
    }
}
