/*
 * Copies the contents of one database file into another. A source adapter reads the rows of each
 * object kind into lists of column-name/value dictionaries, and a target adapter inserts those
 * lists into a second file. A caller runs a CopyToDictionaryFromDB method first and then the
 * matching CopyToDBFromDictionary method on the same instance, because the three per-database
 * dictionaries are the only link between the read and write phases. The full pair moves every
 * list, while the _Always pair moves only users (written through InsertAdminPW), bookmarks or log
 * rows. Before a master or storage database is read, units whose status is
 * UNIT_STATUS_OVER_MAX_LICENSE are deleted, and for a master database the unit trees of devices
 * beyond max_cam are first marked with that status.
 */
using CommonLib;
using CommonLib.Control;
using System;
using System.Collections.Generic;
using System.Text;

namespace DBUpdater
{
    /// <summary>
    /// Holds one source adapter, one target adapter and the three dictionaries that carry rows
    /// between them. Each key can be added to a dictionary only once, so a second read of the same
    /// kind into the same instance does not replace lists already stored.
    /// </summary>
    class SystemControl
    {
        /// <summary>
        /// Source database adapter, replaced by InitDB_Before on every read call; all Select,
        /// DeleteUnitWithStatus and UpdateUnitStatusToDB calls go through it.
        /// </summary>
        OLEDBAdapter_Before m_DBManBefore;
        /// <summary>
        /// Target adapter, of the same class as the source, replaced by InitDB_After on every write
        /// call; all Insert calls go through it.
        /// </summary>
        OLEDBAdapter_Before m_DBManAfter;

        // <key object type + name, value object class>
        Dictionary<string, List<Dictionary<string, object>>> m_dicMasterDBObjlist;
        /// <summary>
        /// Filled by AddToDBObjectList when dbType is StorageDB and read by the storage insert
        /// methods; keys are object kind names such as "Unit" or "Bookmark".
        /// </summary>
        Dictionary<string, List<Dictionary<string, object>>> m_dicStorageDBObjlist;
        /// <summary>
        /// Holds only the "Log" key, which the read methods add directly rather than through
        /// AddToDBObjectList; InsertObjListToLogDB reads it.
        /// </summary>
        Dictionary<string, List<Dictionary<string, object>>> m_dicLogDBObjlist;

        /// <summary>
        /// Only the dictionaries are created here; both adapters stay null until a Copy method
        /// calls InitDB_Before or InitDB_After.
        /// </summary>
        public SystemControl()
        {
            m_dicMasterDBObjlist = new Dictionary<string, List<Dictionary<string, object>>>();
            m_dicStorageDBObjlist = new Dictionary<string, List<Dictionary<string, object>>>();
            m_dicLogDBObjlist = new Dictionary<string, List<Dictionary<string, object>>>();
        }

        /// <summary>
        /// Prepares the source database and reads only the reduced set: "User" for MasterDB,
        /// "Bookmark" for StorageDB and "Log" for LogDB. Returns NG at the first failing step, and
        /// any lists already stored stay in the dictionaries.
        /// </summary>
        public RET_TYPE CopyToDictionaryFromDB_Always(string dbname, DB_TYPE dbType, int max_cam)
        {
            // Every read call hands the named file to a new source adapter, so the previous one is
            // no longer used.
            InitDB_Before(dbname);

            // Leftover units with UNIT_STATUS_OVER_MAX_LICENSE are removed from master and storage
            // databases before anything is read; LogDB skips unit handling entirely.
            if (dbType == DB_TYPE.MasterDB || dbType == DB_TYPE.StorageDB)
            {
                if (DeleteGarbageUnitFromDB_Before() != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
            }

            if (dbType == DB_TYPE.MasterDB)
            {
                // Only a master database enforces the camera limit. It runs after the purge above
                // and purges again itself, so the units it marks are deleted before the lists are
                // read below.
                if (SetUnitStatusOverMaxCamera(max_cam) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
            }

            // A type that is neither MasterDB nor LogDB falls into the bookmark branch of this
            // read.
            if (GetObjectListFromDB_Before_Always(dbType, max_cam) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;

            return RET_TYPE.RT_RESULT_OK;
        }

        /// <summary>
        /// Same preparation as the _Always variant, but then reads every list; pair it with
        /// CopyToDBFromDictionary on the same instance.
        /// </summary>
        public RET_TYPE CopyToDictionaryFromDB(string dbname, DB_TYPE dbType, int max_cam)
        {
            InitDB_Before(dbname);

            if (dbType == DB_TYPE.MasterDB || dbType == DB_TYPE.StorageDB)
            {
                if (DeleteGarbageUnitFromDB_Before() != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
            }

            if (dbType == DB_TYPE.MasterDB)
            {
                if (SetUnitStatusOverMaxCamera(max_cam) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
            }

            // Here max_cam is also used to select the storage server list.
            if (GetObjectListFromDB_Before(dbType, max_cam) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;

            return RET_TYPE.RT_RESULT_OK;
        }

        /// <summary>
        /// Creates the source adapter and passes dbname to CreateDBWithFullPath. It must run before
        /// any method that uses m_DBManBefore.
        /// </summary>
        void InitDB_Before(string dbname)
        {
            m_DBManBefore = new OLEDBAdapter_Before();
            m_DBManBefore.CreateDBWithFullPath(dbname);
        }

        /// <summary>
        /// Writes the reduced set read by CopyToDictionaryFromDB_Always; the matching dictionary
        /// key must already exist on this instance.
        /// </summary>
        public RET_TYPE CopyToDBFromDictionary_Always(string dbname, DB_TYPE dbType)
        {
            InitDB_After(dbname);

            if (SetDB_AfterFromObjList_Always(dbType) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;

            return RET_TYPE.RT_RESULT_OK;
        }

        /// <summary>
        /// Writes the full set read by CopyToDictionaryFromDB into the target file, returning NG at
        /// the first failed insert.
        /// </summary>
        public RET_TYPE CopyToDBFromDictionary(string dbname, DB_TYPE dbType)
        {
            InitDB_After(dbname);

            if (SetDB_AfterFromObjList(dbType) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;

            return RET_TYPE.RT_RESULT_OK;
        }

        /// <summary>
        /// All insert methods below depend on this having run on the same instance.
        /// </summary>
        void InitDB_After(string dbname)
        {
            m_DBManAfter = new OLEDBAdapter_Before();
            m_DBManAfter.CreateDBWithFullPath(dbname);
        }

        /// <summary>
        /// Keeps the units of the first max_cam devices, in the order SelectDeviceList returns
        /// them, and marks the unit trees of the rest. For example, 20 devices and max_cam 16 visit
        /// indices 19, 18, 17 and 16, so four devices and their descendant units get
        /// UNIT_STATUS_OVER_MAX_LICENSE and are then removed by DeleteGarbageUnitFromDB_Before.
        /// </summary>
        RET_TYPE SetUnitStatusOverMaxCamera(int max_cam)
        {
            try
            {
                List<Dictionary<string, object>> lstDevice = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectDeviceList(ref lstDevice) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;

                // A value of -16 is treated the same as 16, so both keep sixteen devices.
                if (max_cam == -16)
                {
                    max_cam = 16;
                }

                // With max_cam devices or fewer, nothing is marked and the unit list is not read.
                if (lstDevice.Count > max_cam)
                {
                    List<Dictionary<string, object>> lstUnit = new List<Dictionary<string, object>>();
                    // The unit list is read once and shared by every recursive call below;
                    // statuses change in the database, not in this list.
                    if (m_DBManBefore.SelectUnitList(ref lstUnit) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;

                    // Walks from the last device down to index max_cam, so indices 0 to max_cam-1
                    // are untouched.
                    for (int d = lstDevice.Count - 1; d > max_cam - 1; d--)
                    {
                        // The device's UID is the root of a unit tree. Unboxing with (int) needs
                        // the column value stored as an int; otherwise the cast throws and the
                        // catch returns NG.
                        if (UpdateUnitFamilyStatus((int)lstDevice[d]["UID"], lstUnit, UNIT_STATUS.UNIT_STATUS_OVER_MAX_LICENSE) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                    }
                    // Deletes all the marked units in one call, after every tree has been marked.
                    if (DeleteGarbageUnitFromDB_Before() != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                }

                return RET_TYPE.RT_RESULT_OK;
            }
            catch (Exception ex)
            {
                // Any exception, including a failed cast or key lookup inside a row, is logged
                // with its full text and reported as NG.
                OutputDebugString("SetUnitStatusOverMaxCamera", ex.ToString());
                return RET_TYPE.RT_RESULT_NG;
            }
        }

        /// <summary>
        /// Depth-first: every unit whose ParentPID equals uid is handled recursively before uid
        /// itself is updated, so children get the status before their parent. For example, device 5
        /// with unit 9 under it and unit 12 under 9 updates 12, then 9, then 5.
        /// </summary>
        RET_TYPE UpdateUnitFamilyStatus(int uid, List<Dictionary<string, object>> lstUnit, UNIT_STATUS status)
        {
            try
            {
                // Scans the whole unit list for each uid, from the end backwards. The list itself
                // is never modified, so the direction only changes the update order among
                // siblings.
                for (int i = lstUnit.Count - 1; i > -1; i--)
                {
                    if ((int)lstUnit[i]["ParentPID"] == uid)
                    {
                        // A failure anywhere in a subtree aborts the rest of the walk, and rows
                        // already updated keep their new status.
                        if (UpdateUnitFamilyStatus((int)lstUnit[i]["UID"], lstUnit, status) == RET_TYPE.RT_RESULT_NG) return RET_TYPE.RT_RESULT_NG;
                    }
                }

                // The uid passed in is updated even when it has no children, so the device's own
                // UID is written as well.
                if (UpdateUnitStatusToDB(uid, status) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;

                return RET_TYPE.RT_RESULT_OK;
            }
            catch (Exception ex)
            {
                OutputDebugString("UpdateUnitFamilyStatus", ex.ToString());
                return RET_TYPE.RT_RESULT_NG;
            }
        }

        /// <summary>
        /// Thin wrapper that maps any non-OK adapter result to NG.
        /// </summary>
        RET_TYPE UpdateUnitStatusToDB(int uid, UNIT_STATUS status)
        {
            if (m_DBManBefore.UpdateUnitStatusToDB(uid, status) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;

            return RET_TYPE.RT_RESULT_OK;
        }

        /// <summary>
        /// Deletes units whose status is UNIT_STATUS_OVER_MAX_LICENSE through the source adapter;
        /// the enum is cast because the adapter takes the status as an int.
        /// </summary>
        RET_TYPE DeleteGarbageUnitFromDB_Before()
        {
            if (m_DBManBefore.DeleteUnitWithStatus((int)UNIT_STATUS.UNIT_STATUS_OVER_MAX_LICENSE) == RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_OK;

            return RET_TYPE.RT_RESULT_NG;
        }

        /// <summary>
        /// Reduced read: exactly one list is stored per call, under "Log", "User" or "Bookmark"
        /// depending on dbType.
        /// </summary>
        RET_TYPE GetObjectListFromDB_Before_Always(DB_TYPE dbType, int max_cam)
        {
            if (dbType == DB_TYPE.LogDB)
            {
                List<Dictionary<string, object>> lstLog = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectLogList(ref lstLog) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                // Dictionary.Add throws if "Log" is already present and nothing in this method
                // catches it, so only one LogDB read can be done per instance.
                m_dicLogDBObjlist.Add("Log", lstLog);
                return RET_TYPE.RT_RESULT_OK;
            }
            else if (dbType == DB_TYPE.MasterDB)
            {
                List<Dictionary<string, object>> lstUser = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectUserList(ref lstUser) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "User", lstUser);

                return RET_TYPE.RT_RESULT_OK;
            }
            else
            {
                List<Dictionary<string, object>> lstBookmark = new List<Dictionary<string, object>>();
                // The bookmark result is not checked, so whatever list the adapter leaves,
                // possibly empty, is stored and the method still returns OK.
                m_DBManBefore.SelectBookmarkList(ref lstBookmark);
                // Any type other than MasterDB and LogDB lands here, but AddToDBObjectList stores
                // the list only for StorageDB.
                AddToDBObjectList(dbType, "Bookmark", lstBookmark);

                return RET_TYPE.RT_RESULT_OK;
            }
        }

        /// <summary>
        /// Full read: lists are selected and stored one kind at a time in a fixed order. The first
        /// checked select that fails returns NG, and the lists stored before it stay in the
        /// dictionary.
        /// </summary>
        RET_TYPE GetObjectListFromDB_Before(DB_TYPE dbType, int max_cam)
        {
            if (dbType == DB_TYPE.LogDB)
            {
                List<Dictionary<string, object>> lstLog = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectLogList(ref lstLog) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                // The same single-use rule for the "Log" key applies as in the reduced read.
                m_dicLogDBObjlist.Add("Log", lstLog);
                return RET_TYPE.RT_RESULT_OK;
            }
            else
            {
                List<Dictionary<string, object>> lstUnit = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectUnitList(ref lstUnit) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                // Each list is stored under the key the insert methods look up later, so renaming
                // a key here needs the same change there.
                AddToDBObjectList(dbType, "Unit", lstUnit);

                List<Dictionary<string, object>> lstMaster = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectMasterServerList(ref lstMaster) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "Master", lstMaster);

                List<Dictionary<string, object>> lstStorage = new List<Dictionary<string, object>>();
                // The storage server query is the only one in the full read that takes max_cam.
                if (m_DBManBefore.SelectStorageServerList(ref lstStorage, max_cam) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "Storage", lstStorage);               

                List<Dictionary<string, object>> lstStorageDisk = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectStorageDiskList(ref lstStorageDisk) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "StorageDisk", lstStorageDisk);

                List<Dictionary<string, object>> lstNetworkDisk = new List<Dictionary<string, object>>();
                // The network disk result is not checked. Like the other unchecked selects below
                // (user-group cameras, remote backup and archiving lists), its list is stored even
                // if the select did not succeed.
                m_DBManBefore.SelectNetworkDiskList(ref lstNetworkDisk);
                AddToDBObjectList(dbType, "NetworkDisk", lstNetworkDisk);

                List<Dictionary<string, object>> lstDevice = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectDeviceList(ref lstDevice) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "Device", lstDevice);

                List<Dictionary<string, object>> lstCamera = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectCameraList(ref lstCamera) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "Camera", lstCamera);

                List<Dictionary<string, object>> lstCameraAlarmIn = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectCameraAlarmInList(ref lstCameraAlarmIn) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "CameraAlarmIn", lstCameraAlarmIn);

                List<Dictionary<string, object>> lstVideo = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectVideoList(ref lstVideo) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "Video", lstVideo);

                List<Dictionary<string, object>> lstAlarmIn = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectAlarmInList(ref lstAlarmIn) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "AlarmIn", lstAlarmIn);

                List<Dictionary<string, object>> lstAlarmOut = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectAlarmOutList(ref lstAlarmOut) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "AlarmOut", lstAlarmOut);

                List<Dictionary<string, object>> lstUser = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectUserList(ref lstUser) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "User", lstUser);

                List<Dictionary<string, object>> lstUserGroupCamera = new List<Dictionary<string, object>>();
                m_DBManBefore.SelectUserGroupCameraList(ref lstUserGroupCamera);
                AddToDBObjectList(dbType, "UserGroupCamera", lstUserGroupCamera);

                List<Dictionary<string, object>> lstSchedule = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectScheduleList(ref lstSchedule) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "Schedule", lstSchedule);

                List<Dictionary<string, object>> lstScheduleLine = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectScheduleLineList(ref lstScheduleLine) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "ScheduleLine", lstScheduleLine);

                List<Dictionary<string, object>> lstHoliday = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectHolidayList(ref lstHoliday) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "Holiday", lstHoliday);

                List<Dictionary<string, object>> lstEmail = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectEmailList(ref lstEmail) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "Email", lstEmail);

                List<Dictionary<string, object>> lstEmailCamera = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectEmailCameraList(ref lstEmailCamera) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "EmailCamera", lstEmailCamera);

                List<Dictionary<string, object>> lstEmailCameraAlarm = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectEmailCameraAlarmList(ref lstEmailCameraAlarm) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "EmailCameraAlarm", lstEmailCameraAlarm);
                
                List<Dictionary<string, object>> lstEmailCC = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectEmailCCList(ref lstEmailCC) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "EmailCC", lstEmailCC);

                List<Dictionary<string, object>> lstEmailReceiver = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectEmailReceiverList(ref lstEmailReceiver) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "EmailReceiver", lstEmailReceiver);


                List<Dictionary<string, object>> lstEventSoundFile = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectEventSoundFileList(ref lstEventSoundFile) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "EventSoundFile", lstEventSoundFile);

                List<Dictionary<string, object>> lstBackupSchedule = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectBackupScheduleList(ref lstBackupSchedule) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "BackupSchedule", lstBackupSchedule);

                List<Dictionary<string, object>> lstBackupScheduleCamera = new List<Dictionary<string, object>>();
                if (m_DBManBefore.SelectBackupScheduleCameraList(ref lstBackupScheduleCamera) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                AddToDBObjectList(dbType, "BackupScheduleCamera", lstBackupScheduleCamera);

                List<Dictionary<string, object>> lstScheduleRemoteBackup = new List<Dictionary<string, object>>();
                m_DBManBefore.SelectScheduleRemoteBackupList(ref lstScheduleRemoteBackup);
                AddToDBObjectList(dbType, "ScheduleRemoteBackup", lstScheduleRemoteBackup);

                List<Dictionary<string, object>> lstScheduleRemoteBackupLine = new List<Dictionary<string, object>>();
                m_DBManBefore.SelectScheduleRemoteBackupLineList(ref lstScheduleRemoteBackupLine);
                AddToDBObjectList(dbType, "ScheduleRemoteBackupLine", lstScheduleRemoteBackupLine);

                List<Dictionary<string, object>> lstArchivingSchedule = new List<Dictionary<string, object>>();
                m_DBManBefore.SelectArchivingScheduleList(ref lstArchivingSchedule);
                AddToDBObjectList(dbType, "ArchivingSchedule", lstArchivingSchedule);

                List<Dictionary<string, object>> lstArchivingTask = new List<Dictionary<string, object>>();
                m_DBManBefore.SelectArchivingTaskList(ref lstArchivingTask);
                AddToDBObjectList(dbType, "ArchivingTask", lstArchivingTask);

                List<Dictionary<string, object>> lstArchivingScheduleTask = new List<Dictionary<string, object>>();
                m_DBManBefore.SelectArchivingScheduleTaskList(ref lstArchivingScheduleTask);
                AddToDBObjectList(dbType, "ArchivingScheduleTask", lstArchivingScheduleTask);

                List<Dictionary<string, object>> lstArchivingScheduleCamera = new List<Dictionary<string, object>>();
                m_DBManBefore.SelectArchivingScheduleCameraList(ref lstArchivingScheduleCamera);
                AddToDBObjectList(dbType, "ArchivingScheduleCamera", lstArchivingScheduleCamera);

                // AutoRecoveryBackup is read only for a storage database. InsertObjListToStorageDB
                // is the only insert method that looks it up.
                if (dbType == DB_TYPE.StorageDB)
                {
                    List<Dictionary<string, object>> lstAutoRecoveryBackup = new List<Dictionary<string, object>>();
                    m_DBManBefore.SelectAutoRecoveryBackupList(ref lstAutoRecoveryBackup);
                    AddToDBObjectList(dbType, "AutoRecoveryBackup", lstAutoRecoveryBackup);
                }                
                return RET_TYPE.RT_RESULT_OK;
            }
        }

        /// <summary>
        /// Routes a list into the master or storage dictionary; for LogDB or any other type nothing
        /// is stored. A duplicate key makes Add throw, which is logged with the key and swallowed,
        /// so the first stored list stays.
        /// </summary>
        void AddToDBObjectList(DB_TYPE dbType, string key, List<Dictionary<string, object>> value)
        {
            try
            {
                if (dbType == DB_TYPE.MasterDB)
                {
                    m_dicMasterDBObjlist.Add(key, value);
                }
                else if (dbType == DB_TYPE.StorageDB)
                {
                    m_dicStorageDBObjlist.Add(key, value);
                }                
            }
            catch (Exception ex)
            {
                OutputDebugString(string.Format("AddToDBObjectList Key[{0}]", key), ex.ToString());
            }
        }
        
        /// <summary>
        /// Dispatches the full write by type; an unrecognised type returns NG without touching the
        /// target.
        /// </summary>
        RET_TYPE SetDB_AfterFromObjList(DB_TYPE dbType)
        {
            if (dbType == DB_TYPE.MasterDB)
            {
                return InsertObjListToMasterDB();
            }
            else if (dbType == DB_TYPE.StorageDB)
            {
                return InsertObjListToStorageDB();
            }
            else if (dbType == DB_TYPE.LogDB)
            {
                return InsertObjListToLogDB();
            }
            
            return RET_TYPE.RT_RESULT_NG;
        }

        /// <summary>
        /// For master, only the user list is written, via InsertAdminPW; for storage, only
        /// bookmarks; log data uses the same full insert as the normal path.
        /// </summary>
        RET_TYPE SetDB_AfterFromObjList_Always(DB_TYPE dbType)
        {
            if (dbType == DB_TYPE.MasterDB)
            {
                return InsertObjListToMasterDB_Always();
            }
            else if (dbType == DB_TYPE.StorageDB)
            {
                return InsertObjListToStorageDB_Always();
            }
            else if (dbType == DB_TYPE.LogDB)
            {
                return InsertObjListToLogDB();
            }

            return RET_TYPE.RT_RESULT_NG;
        }
        #region #### INSERT TO DB ####
        /// <summary>
        /// Inserts every master list in a fixed order and stops at the first non-OK result. A
        /// missing key makes the indexer throw KeyNotFoundException, which the catch turns into NG,
        /// so the full read must have run on this instance.
        /// </summary>
        RET_TYPE InsertObjListToMasterDB()
        {
            try
            {
                if (m_DBManAfter.InsertUnitList(m_dicMasterDBObjlist["Unit"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertMasterList(m_dicMasterDBObjlist["Master"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertStorageList(m_dicMasterDBObjlist["Storage"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertStorageDiskList(m_dicMasterDBObjlist["StorageDisk"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertNetworkDiskList(m_dicMasterDBObjlist["NetworkDisk"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertDeviceList(m_dicMasterDBObjlist["Device"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertCameraList(m_dicMasterDBObjlist["Camera"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertCameraAlarmInList(m_dicMasterDBObjlist["CameraAlarmIn"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertVideoList(m_dicMasterDBObjlist["Video"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertAlarmInList(m_dicMasterDBObjlist["AlarmIn"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertAlarmOutList(m_dicMasterDBObjlist["AlarmOut"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertUserList(m_dicMasterDBObjlist["User"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                // User-group camera rows are inserted together with the user and camera lists, and
                // this master path passes true where the storage path passes false.
                if (m_DBManAfter.InsertUserGroupCameraList(m_dicMasterDBObjlist["UserGroupCamera"]
                    , m_dicMasterDBObjlist["User"]
                    , m_dicMasterDBObjlist["Camera"]
                    , true) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertScheduleList(m_dicMasterDBObjlist["Schedule"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertScheduleLineList(m_dicMasterDBObjlist["ScheduleLine"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertHolidayList(m_dicMasterDBObjlist["Holiday"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertEmailList(m_dicMasterDBObjlist["Email"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertEmailCameraList(m_dicMasterDBObjlist["EmailCamera"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertEmailCameraAlarmList(m_dicMasterDBObjlist["EmailCameraAlarm"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertEmailCCList(m_dicMasterDBObjlist["EmailCC"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertEmailReceiverList(m_dicMasterDBObjlist["EmailReceiver"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertEventSoundFileList(m_dicMasterDBObjlist["EventSoundFile"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertBackupScheduleList(m_dicMasterDBObjlist["BackupSchedule"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertBackupScheduleCameraList(m_dicMasterDBObjlist["BackupScheduleCamera"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertScheduleRemoteBackupList(m_dicMasterDBObjlist["ScheduleRemoteBackup"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertScheduleRemoteBackupLineList(m_dicMasterDBObjlist["ScheduleRemoteBackupLine"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertArchivingScheduleList(m_dicMasterDBObjlist["ArchivingSchedule"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertArchivingTaskList(m_dicMasterDBObjlist["ArchivingTask"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertArchivingScheduleTaskList(m_dicMasterDBObjlist["ArchivingScheduleTask"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertArchivingScheduleCameraList(m_dicMasterDBObjlist["ArchivingScheduleCamera"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;

                return RET_TYPE.RT_RESULT_OK;
            }
            catch (Exception ex)
            {
                OutputDebugString("InsertObjListToMasterDB", ex.ToString());
                return RET_TYPE.RT_RESULT_NG;
            }
        }

        /// <summary>
        /// Needs the "User" key from a MasterDB read on this instance. There is no try block, so a
        /// missing key throws KeyNotFoundException to the caller instead of returning NG.
        /// </summary>
        RET_TYPE InsertObjListToMasterDB_Always()
        {
            if (m_DBManAfter.InsertAdminPW(m_dicMasterDBObjlist["User"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;

            return RET_TYPE.RT_RESULT_OK;
        }

        /// <summary>
        /// Needs the "Bookmark" key from a StorageDB reduced read; a missing key likewise throws
        /// out of this method.
        /// </summary>
        RET_TYPE InsertObjListToStorageDB_Always()
        {
            if (m_DBManAfter.InsertBookmarkList(m_dicStorageDBObjlist["Bookmark"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;

            return RET_TYPE.RT_RESULT_OK;
        }

        /// <summary>
        /// Follows the master insert order up to BackupScheduleCamera, then adds
        /// AutoRecoveryBackup, which only a StorageDB read stores.
        /// </summary>
        RET_TYPE InsertObjListToStorageDB()
        {
            try
            {
                if (m_DBManAfter.InsertUnitList(m_dicStorageDBObjlist["Unit"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertMasterList(m_dicStorageDBObjlist["Master"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertStorageList(m_dicStorageDBObjlist["Storage"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertStorageDiskList(m_dicStorageDBObjlist["StorageDisk"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertNetworkDiskList(m_dicStorageDBObjlist["NetworkDisk"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertDeviceList(m_dicStorageDBObjlist["Device"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertCameraList(m_dicStorageDBObjlist["Camera"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertCameraAlarmInList(m_dicStorageDBObjlist["CameraAlarmIn"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertVideoList(m_dicStorageDBObjlist["Video"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertAlarmInList(m_dicStorageDBObjlist["AlarmIn"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertAlarmOutList(m_dicStorageDBObjlist["AlarmOut"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertUserList(m_dicStorageDBObjlist["User"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertUserGroupCameraList(m_dicStorageDBObjlist["UserGroupCamera"]
                    , m_dicStorageDBObjlist["User"]
                    , m_dicStorageDBObjlist["Camera"]
                    , false) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertScheduleList(m_dicStorageDBObjlist["Schedule"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertScheduleLineList(m_dicStorageDBObjlist["ScheduleLine"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertHolidayList(m_dicStorageDBObjlist["Holiday"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertEmailList(m_dicStorageDBObjlist["Email"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertEmailCameraList(m_dicStorageDBObjlist["EmailCamera"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertEmailCameraAlarmList(m_dicStorageDBObjlist["EmailCameraAlarm"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertEmailCCList(m_dicStorageDBObjlist["EmailCC"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertEmailReceiverList(m_dicStorageDBObjlist["EmailReceiver"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertEventSoundFileList(m_dicStorageDBObjlist["EventSoundFile"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertBackupScheduleList(m_dicStorageDBObjlist["BackupSchedule"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertBackupScheduleCameraList(m_dicStorageDBObjlist["BackupScheduleCamera"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                if (m_DBManAfter.InsertAutoRecoveryBackupList(m_dicStorageDBObjlist["AutoRecoveryBackup"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;

                return RET_TYPE.RT_RESULT_OK;
            }
            catch (Exception ex)
            {
                OutputDebugString("InsertObjListToStorageDB", ex.ToString());
                return RET_TYPE.RT_RESULT_NG;
            }
        }

        /// <summary>
        /// Shared by both write paths; needs the "Log" key from a LogDB read on this instance.
        /// </summary>
        RET_TYPE InsertObjListToLogDB()
        {
            try
            {
                if (m_DBManAfter.InsertLogList(m_dicLogDBObjlist["Log"]) != RET_TYPE.RT_RESULT_OK) return RET_TYPE.RT_RESULT_NG;
                
                return RET_TYPE.RT_RESULT_OK;
            }
            catch (Exception ex)
            {
                OutputDebugString("InsertObjListToLogDB", ex.ToString());
                return RET_TYPE.RT_RESULT_NG;
            }
        }
        #endregion

        /// <summary>
        /// Builds one line: "### DBUpdater::SystemControl::Method &lt;message&gt;", then " [value]"
        /// for each element of aParam, then " ###" and a newline. It sends that line both to the
        /// debug output and to the trace file. A null aParam makes the foreach throw.
        /// </summary>
        void OutputDebugString(string strMethod, string strMsg, List<object> aParam)
        {
            StringBuilder sbMsg = new StringBuilder(string.Format("### DBUpdater::SystemControl::{0} <{1}>", strMethod, strMsg));
            foreach (object param in aParam)
            {
                sbMsg.Append(string.Format(" [{0}]", param));
            }
            sbMsg.Append(" ###\n");

            NVRUtil.OutputDebugString(sbMsg.ToString());
            TraceUtil.WriteTraceToFile(sbMsg.ToString(), 1);
        }

        /// <summary>
        /// Two-argument form used by every catch block here. It writes the same prefix and message,
        /// without the parameter list or the closing marker.
        /// </summary>
        void OutputDebugString(string strMethod, string strMsg)
        {
            NVRUtil.OutputDebugString(string.Format("### DBUpdater::SystemControl::{0} <{1}>", strMethod, strMsg));
            TraceUtil.WriteTraceToFile(string.Format("### DBUpdater::SystemControl::{0} <{1}>", strMethod, strMsg), 1);
        }
    }
}
