namespace Peldatro.RecordStorage {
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
                    resourceMan = new global::System.Resources.ResourceManager("Peldatro.RecordStorage.ErrorMessages", typeof(ErrorMessages).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
        
        internal static string FilesSchemaIsBrokenException { get { return ResourceManager.GetString("FilesSchemaIsBrokenException", resourceCulture); } }
        
        internal static string FormatRecLogIsBrokenException { get { return ResourceManager.GetString("FormatRecLogIsBrokenException", resourceCulture); } }
        
        internal static string GetChannelNameException { get { return ResourceManager.GetString("GetChannelNameException", resourceCulture); } }
        
        internal static string LoadingOfChannelNamesFailedException { get { return ResourceManager.GetString("LoadingOfChannelNamesFailedException", resourceCulture); } }
        
        internal static string NoDateDirsException { get { return ResourceManager.GetString("NoDateDirsException", resourceCulture); } }
        
        internal static string NoIP { get { return ResourceManager.GetString("NoIP", resourceCulture); } }
        
        internal static string RecLogNotFoundException { get { return ResourceManager.GetString("RecLogNotFoundException", resourceCulture); } }
        
        internal static string UnableToCountChannels { get { return ResourceManager.GetString("UnableToCountChannels", resourceCulture); } }
    }
}
