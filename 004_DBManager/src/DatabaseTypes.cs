namespace DBManager
{
    /// <summary>
    /// Kind of database a DBManager works with. SQL and SQLServer (RecordStorage, CameraListSerialization)
    /// are other names of MSSQL, MYSQL of MySQL_Net.
    /// </summary>
    public enum DatabaseTypes
    {
        NONE,
        Firebird,
        MSSQL,
        MySQL_Odbc,
        MySQL_Net,
        SQL = MSSQL,
        SQLServer = MSSQL,
        MYSQL = MySQL_Net
    }

    /// <summary>
    /// Third argument of QuerryExecuteSellect, the command timeout: All waits as long as the select takes.
    /// </summary>
    public enum SELECT_OPTION
    {
        All = 0
    }

    /// <summary>
    /// Third argument of QuerryExecuteVoid, the command timeout: NoTimeout waits as long as the command takes.
    /// </summary>
    public enum QUERRY_OPTION
    {
        NoTimeout = 0
    }
}
