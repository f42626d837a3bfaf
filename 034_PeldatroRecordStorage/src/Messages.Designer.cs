namespace Peldatro.RecordStorage {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Peldatro.RecordStorage.Messages", typeof(Messages).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
        
        internal static string CantConnectFolder { get { return ResourceManager.GetString("CantConnectFolder", resourceCulture); } }
        
        internal static string CleanFoldersList { get { return ResourceManager.GetString("CleanFoldersList", resourceCulture); } }
        
        internal static string DataBaseAccessError { get { return ResourceManager.GetString("DataBaseAccessError", resourceCulture); } }
        
        internal static string DataBaseReadError { get { return ResourceManager.GetString("DataBaseReadError", resourceCulture); } }
        
        internal static string DbSuccessfulyTested { get { return ResourceManager.GetString("DbSuccessfulyTested", resourceCulture); } }
        
        internal static string HeaderError { get { return ResourceManager.GetString("HeaderError", resourceCulture); } }
        
        internal static string HeaderSuccess { get { return ResourceManager.GetString("HeaderSuccess", resourceCulture); } }
        
        internal static string HeaderWarning { get { return ResourceManager.GetString("HeaderWarning", resourceCulture); } }
        
        internal static string InvalidSQLServerName { get { return ResourceManager.GetString("InvalidSQLServerName", resourceCulture); } }
        
        internal static string InvalidSQLUserName { get { return ResourceManager.GetString("InvalidSQLUserName", resourceCulture); } }
        
        internal static string InvalidSQLUserPass { get { return ResourceManager.GetString("InvalidSQLUserPass", resourceCulture); } }
        
        internal static string NoDirSettingsData { get { return ResourceManager.GetString("NoDirSettingsData", resourceCulture); } }
        
        internal static string NoRegFilesSettingsData { get { return ResourceManager.GetString("NoRegFilesSettingsData", resourceCulture); } }
        
        internal static string SuchFolderAlreadyExist { get { return ResourceManager.GetString("SuchFolderAlreadyExist", resourceCulture); } }
        
        internal static string UnableToRollback { get { return ResourceManager.GetString("UnableToRollback", resourceCulture); } }
        
        internal static string AddDirTitle { get { return ResourceManager.GetString("AddDirTitle", resourceCulture); } }
        
        internal static string ChangeDirTitle { get { return ResourceManager.GetString("ChangeDirTitle", resourceCulture); } }
        
        internal static string DeleteDirTitle { get { return ResourceManager.GetString("DeleteDirTitle", resourceCulture); } }
        
        internal static string MergeDirsTitle { get { return ResourceManager.GetString("MergeDirsTitle", resourceCulture); } }
        
        internal static string ChannelsListTitle { get { return ResourceManager.GetString("ChannelsListTitle", resourceCulture); } }
        
        internal static string SynchronizationTitle { get { return ResourceManager.GetString("SynchronizationTitle", resourceCulture); } }
        
        internal static string Folder { get { return ResourceManager.GetString("Folder", resourceCulture); } }
        
        internal static string Login { get { return ResourceManager.GetString("Login", resourceCulture); } }
        
        internal static string Password { get { return ResourceManager.GetString("Password", resourceCulture); } }
        
        internal static string DeleteRecordedFiles { get { return ResourceManager.GetString("DeleteRecordedFiles", resourceCulture); } }
        
        internal static string Synchronize { get { return ResourceManager.GetString("Synchronize", resourceCulture); } }
        
        internal static string SynchronizationDone { get { return ResourceManager.GetString("SynchronizationDone", resourceCulture); } }
    }
}
