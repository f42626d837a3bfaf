using System;
using System.Data;
using System.Data.Sql;
using Microsoft.Win32;
using OEMResources;

namespace VideoSource
{
    /// <summary>
    /// Contains names for writing record and other settings in registry
    /// </summary>
    public class RecordSettingsConstants
    {
        /// <summary>
		/// SQL server standard login.
		/// </summary>
		public const string SQLDBLoginDefault = "sa";
		/// <summary>
		/// SQL server standard password.
		/// </summary>
		public const string SQLDBPasswordDefault = "<SQL_PASSWORD>";
		/// <summary>
		/// Name of table that provides sequential access to video records previously stored
		/// in database.
		/// </summary>
		public const string SQLFileListTableName = "VideoArchive";
    	/// <summary>
        /// Database name depending on the OEM
        /// </summary>
        public static string SQLDBName
        {
            get
            {
                // The database name depends on the edition the build is made for. Any edition not
                // named here falls through to the last name.
                if (Items.OemVersion == VersionItems.Karabiner)
                    return "Karabiner";
                else if (Items.OemVersion == VersionItems.Weltator || Items.OemVersion == VersionItems.EVLEFEN)
                    return "SafeRecordCenter";
                return "PeldatroRecordCenter";
            }
        }
        private static string sqlServerInstanceDefaultName = string.Empty;
        /// <summary>
        /// Unknown default SQL server instance name
        /// </summary>
        public const string SQLUnknownServerInstanceName = "unknown";
        /// <summary>
        /// Default SQL server instance name (depend on the installed SQL server instance)
        /// </summary>
        public static string SqlServerInstanceDefaultName
        {
            get
            {
                // An empty string means the name has not been resolved yet. After the first call
                // the result is cached for the life of the process.
                if (sqlServerInstanceDefaultName == string.Empty)
                {
                    bool sqlServerDefined = false;
                    // Enumerating SQL Server sources queries the network and can be slow, so the
                    // caching above matters.
                    DataTable sqlServerInstances;
                    // Mono's SqlClient cannot enumerate servers: none is listed.
                    try { sqlServerInstances = SqlDataSourceEnumerator.Instance.GetDataSources(); }
                    catch (NotImplementedException) { sqlServerInstances = new DataTable(); }
                    foreach (DataRow row in sqlServerInstances.Rows)
                    {
                        // Only a server reported under this machine's own name counts as the local
                        // server.
                        if (row["ServerName"] != DBNull.Value && (string)row["ServerName"] == Environment.MachineName)
                        { 
                            // A missing or empty instance name in the enumeration falls back to
                            // the first instance listed in the registry.
                            string instanceName = row["InstanceName"] != DBNull.Value && !string.IsNullOrEmpty((string)row["InstanceName"]) ? (string)row["InstanceName"] : string.Empty;
                            if (instanceName == string.Empty)
                            {
                                RegistryKey sqlReg =  Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server");
                                string[] instances = sqlReg != null ? (string[])sqlReg.GetValue("InstalledInstances") : null;
                                if (instances != null && instances.Length > 0)
                                {
                                    instanceName = instances[0];
                                }
                            }
                            // MSSQLSERVER is the default instance and is addressed by the server
                            // name alone. A named instance is appended, for example "PC1" plus
                            // "SQLEXPRESS" gives "PC1\SQLEXPRESS".
                            sqlServerInstanceDefaultName = ((string)row["ServerName"] + ((instanceName != string.Empty && instanceName != "MSSQLSERVER" ? "\\"  + instanceName : "")));
                            sqlServerDefined = true;
                            break;
                        }
                    }
                    // If no local server was reported, the bare machine name is used as the
                    // default.
                    if (!sqlServerDefined)
                        sqlServerInstanceDefaultName = Environment.MachineName;
                }
                return sqlServerInstanceDefaultName;
            }
        }
        /// <summary>
        /// Default MySQL server (depend on the installed MySQL server)
        /// </summary>
        public static string MySQLServerInstanceDefaultName = "localhost";
    }
}
