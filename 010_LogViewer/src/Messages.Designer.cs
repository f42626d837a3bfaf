namespace LogViewer {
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
                    resourceMan = new global::System.Resources.ResourceManager("LogViewer.Messages", typeof(Messages).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
        
        internal static string AllEventType { get { return ResourceManager.GetString("AllEventType", resourceCulture); } }
        
        internal static string AllCameras { get { return ResourceManager.GetString("AllCameras", resourceCulture); } }
        
        internal static string DateAfterLesserDateBefore { get { return ResourceManager.GetString("DateAfterLesserDateBefore", resourceCulture); } }
        
        internal static string Warning { get { return ResourceManager.GetString("Warning", resourceCulture); } }
        
        internal static string ChangeLogStoreConfirmMessage { get { return ResourceManager.GetString("ChangeLogStoreConfirmMessage", resourceCulture); } }
        
        internal static string MSExcelDontInstal { get { return ResourceManager.GetString("MSExcelDontInstal", resourceCulture); } }
        
        internal static string ProgressMessage { get { return ResourceManager.GetString("ProgressMessage", resourceCulture); } }
        
        internal static string LogHeaderDateMessage { get { return ResourceManager.GetString("LogHeaderDateMessage", resourceCulture); } }
        
        internal static string LogHeaderDateMessage1 { get { return ResourceManager.GetString("LogHeaderDateMessage1", resourceCulture); } }
    }
}
