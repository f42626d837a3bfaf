namespace LogViewer {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ErrorMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("LogViewer.ErrorMessages", typeof(ErrorMessages).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
        
        internal static string LogViewerShowException { get { return ResourceManager.GetString("LogViewerShowException", resourceCulture); } }
        
        internal static string ExportLogException { get { return ResourceManager.GetString("ExportLogException", resourceCulture); } }
        
        internal static string ExcelNotFoundException { get { return ResourceManager.GetString("ExcelNotFoundException", resourceCulture); } }
        
        internal static string ExcelCallException { get { return ResourceManager.GetString("ExcelCallException", resourceCulture); } }
        
        internal static string LogViewerInitException { get { return ResourceManager.GetString("LogViewerInitException", resourceCulture); } }
        
        internal static string LogViewerInitMessageTypeException { get { return ResourceManager.GetString("LogViewerInitMessageTypeException", resourceCulture); } }
        
        internal static string LogViewerInitLogKeeperSettingsException { get { return ResourceManager.GetString("LogViewerInitLogKeeperSettingsException", resourceCulture); } }
        
        internal static string LogViewerInitCamListException { get { return ResourceManager.GetString("LogViewerInitCamListException", resourceCulture); } }
    }
}
