/*
 * Runs SystemControl's copy steps and the adapter directly on temp files. Each write in the Always
 * pair takes only a target path, so it depends on the read of the same DB_TYPE made just before on
 * the same instance. The tests check which tables that path carries, the license trim applied
 * while reading a master file, the refusal of a missing source, and the adapter's link filter and
 * storage cap.
 */
using System.Collections.Generic;
using System.IO;
using CommonLib;
using CommonLib.Control;
using Xunit;

namespace DBUpdater.Tests
{
    public class SystemControlTests
    {
        [Fact]
        public void AlwaysPartCopiesBookmarksAndAdminPasswordOnly()
        {
            Db db = new Db();
            string ss = db.Make("storage_old.db", "INSERT INTO Bookmark VALUES (1, 'b1'), (2, 'b2');");
            // The old master has a second user and a device, so the asserts can show that neither
            // reaches the target.
            string ms = db.Make("master_old.db", "UPDATE [User] SET Password = 'old'; INSERT INTO [User] VALUES (2, 'op', 'op', 'pw');"
                + "INSERT INTO Unit VALUES (10, 'dvr', 0, 0); INSERT INTO Device VALUES (10, 'dvr');");
            string st = db.Make("storage_new.db"), mt = db.Make("master_new.db");
            SystemControl sysCtrl = new SystemControl();

            Assert.Equal(RET_TYPE.RET_SUCCESS, sysCtrl.CopyToDictionaryFromDB_Always(ss, DB_TYPE.STORAGE, 512));
            Assert.Equal(RET_TYPE.RET_SUCCESS, sysCtrl.CopyToDBFromDictionary_Always(st, DB_TYPE.STORAGE));
            Assert.Equal(RET_TYPE.RET_SUCCESS, sysCtrl.CopyToDictionaryFromDB_Always(ms, DB_TYPE.MASTER, 512));
            // The master write runs after the master read; the storage pair before it used a
            // different DB_TYPE.
            Assert.Equal(RET_TYPE.RET_SUCCESS, sysCtrl.CopyToDBFromDictionary_Always(mt, DB_TYPE.MASTER));

            Assert.Equal("1,2", Db.Read(st, "SELECT UID FROM Bookmark ORDER BY UID"));
            // Only the schema's admin row 1 exists in the target, now holding the source password
            // 'old'; user 2 is not copied.
            Assert.Equal("1:old", Db.Read(mt, "SELECT UID || ':' || Password FROM [User]"));
            // Device 10 from the source is not carried, so the result is empty.
            Assert.Equal("", Db.Read(mt, "SELECT UID FROM Device"));
        }

        [Fact]
        public void LicenceTrimDeletesMarkedUnitsAndDevicesOverTheLimitWithTheirCameras()
        {
            Db db = new Db();
            // Unit 99 carries status 1, the over-license mark; devices 10 to 13 each have one
            // camera, 20 to 23, whose third Unit column points at them.
            string ms = db.Make("master_old.db", "INSERT INTO Unit VALUES (99, 'marked', 0, " + (int)UNIT_STATUS.UNIT_STATUS_OVER_MAX_LICENSE + ");"
                + "INSERT INTO Unit VALUES (10, 'd', 0, 0), (11, 'd', 0, 0), (12, 'd', 0, 0), (13, 'd', 0, 0);"
                + "INSERT INTO Unit VALUES (20, 'c', 10, 0), (21, 'c', 11, 0), (22, 'c', 12, 0), (23, 'c', 13, 0);"
                + "INSERT INTO Device VALUES (10, 'd'), (11, 'd'), (12, 'd'), (13, 'd');"
                + "INSERT INTO Camera VALUES (20, 'c'), (21, 'c'), (22, 'c'), (23, 'c');");

            // The read itself edits the source file, with 2 as the device limit.
            Assert.Equal(RET_TYPE.RET_SUCCESS, new SystemControl().CopyToDictionaryFromDB(ms, DB_TYPE.MASTER, 2));

            // Unit 99 is gone, and of the four devices only 10 and 11 remain along with their
            // cameras 20 and 21.
            Assert.Equal("10,11,20,21", Db.Read(ms, "SELECT UID FROM Unit ORDER BY UID"));
            Assert.Equal("10,11", Db.Read(ms, "SELECT UID FROM Device ORDER BY UID"));
            Assert.Equal("20,21", Db.Read(ms, "SELECT UID FROM Camera ORDER BY UID"));
        }

        [Fact]
        public void MissingSourceFailsAndIsNotCreated()
        {
            // A path in a fresh, empty folder, so the file surely does not exist.
            string missing = Path.Combine(new Db().Dir, "missing.db");

            Assert.Equal(RET_TYPE.RT_RESULT_NG, new SystemControl().CopyToDictionaryFromDB_Always(missing, DB_TYPE.MASTER, 512));
            // The failed read must not leave an empty database behind.
            Assert.False(File.Exists(missing));
        }

        [Fact]
        public void AdapterFiltersUserGroupCamerasOnlyForMasterAndLimitsStorageServers()
        {
            Db db = new Db();
            // Link 1 joins user 2 with camera 20; link 2 points at camera 21, which has no Camera
            // row, and Storage has three rows for the cap.
            string source = db.Make("old.db", "INSERT INTO [User] VALUES (2, 'op', 'op', 'pw'); INSERT INTO Camera VALUES (20, 'c');"
                + "INSERT INTO UserGroupCamera VALUES (1, 'g', 2, 20), (2, 'g', 2, 21);"
                + "INSERT INTO Storage VALUES (1, 's'), (2, 's'), (3, 's');");
            OLEDBAdapter_Before adapter = new OLEDBAdapter_Before();
            // The return value is not checked here; the call only points the adapter at the
            // source.
            adapter.CreateDBWithFullPath(source);
            List<Dictionary<string, object>> users = new List<Dictionary<string, object>>(), cameras = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> links = new List<Dictionary<string, object>>(), storages = new List<Dictionary<string, object>>();
            adapter.SelectUserList(ref users);
            adapter.SelectCameraList(ref cameras);
            adapter.SelectUserGroupCameraList(ref links);

            // The cap of 2 cuts the three Storage rows to two.
            Assert.Equal(RET_TYPE.RT_RESULT_OK, adapter.SelectStorageServerList(ref storages, 2));
            Assert.Equal(2, storages.Count);

            string master = db.Make("master_new.db"), storage = db.Make("storage_new.db");
            adapter.CreateDBWithFullPath(master);
            // With link checking, link 2 is dropped because camera 21 is not in the camera list.
            Assert.Equal(RET_TYPE.RT_RESULT_OK, adapter.InsertUserGroupCameraList(links, users, cameras, true));
            adapter.CreateDBWithFullPath(storage);
            // Without it, both links are written to the storage file.
            Assert.Equal(RET_TYPE.RT_RESULT_OK, adapter.InsertUserGroupCameraList(links, users, cameras, false));

            Assert.Equal("1", Db.Read(master, "SELECT UID FROM UserGroupCamera"));
            Assert.Equal("1,2", Db.Read(storage, "SELECT UID FROM UserGroupCamera ORDER BY UID"));
        }
    }
}
