namespace CommonLib
{
    public enum RET_TYPE
    {
        RT_RESULT_OK,
        RT_RESULT_NG,
        RET_SUCCESS = RT_RESULT_OK,
    }

    public enum DB_TYPE
    {
        MasterDB,
        StorageDB,
        LogDB,
        MASTER = MasterDB,
        STORAGE = StorageDB,
        LOG = LogDB,
    }

    public enum TRACE_TYPE
    {
        TYPE_DB,
    }

    /// <summary>
    /// Status column of a Unit row; 0 is a normal unit.
    /// </summary>
    public enum UNIT_STATUS
    {
        UNIT_STATUS_OVER_MAX_LICENSE = 1,
    }
}
