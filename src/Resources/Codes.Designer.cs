namespace ObtaTro.Resources {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Codes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Codes() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ObtaTro.Resources.Codes", typeof(Codes).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AlreadyUpToDate {
            get {
                return ResourceManager.GetString("AlreadyUpToDate", resourceCulture);
            }
        }
        
        public static string DownloadCompleted {
            get {
                return ResourceManager.GetString("DownloadCompleted", resourceCulture);
            }
        }
        
        public static string GarsalixWinNGNotInstalled {
            get {
                return ResourceManager.GetString("GarsalixWinNGNotInstalled", resourceCulture);
            }
        }
        
        public static string GarsalixWinNGNotInstalledDescription {
            get {
                return ResourceManager.GetString("GarsalixWinNGNotInstalledDescription", resourceCulture);
            }
        }
        
        public static string ResultCode_CustomMessage_PathDoesNotExist {
            get {
                return ResourceManager.GetString("ResultCode.CustomMessage.PathDoesNotExist", resourceCulture);
            }
        }
        
        public static string ResultCode_Message_IsUpToDate {
            get {
                return ResourceManager.GetString("ResultCode.Message.IsUpToDate", resourceCulture);
            }
        }
        
        public static string ResultCode_Message_NotInstalled {
            get {
                return ResourceManager.GetString("ResultCode.Message.NotInstalled", resourceCulture);
            }
        }
        
        public static string ResultCode_Message_UrlNotReachable {
            get {
                return ResourceManager.GetString("ResultCode.Message.UrlNotReachable", resourceCulture);
            }
        }
        
        public static string ResultCode_Title_IsUpToDate {
            get {
                return ResourceManager.GetString("ResultCode.Title.IsUpToDate", resourceCulture);
            }
        }
        
        public static string ResultCode_Title_NotInstalled {
            get {
                return ResourceManager.GetString("ResultCode.Title.NotInstalled", resourceCulture);
            }
        }
        
        public static string ResultCode_Title_PathDoesNotExist {
            get {
                return ResourceManager.GetString("ResultCode.Title.PathDoesNotExist", resourceCulture);
            }
        }
        
        public static string ResultCode_Title_UrlNotReachable {
            get {
                return ResourceManager.GetString("ResultCode.Title.UrlNotReachable", resourceCulture);
            }
        }
        
        public static string UpdateSuccess {
            get {
                return ResourceManager.GetString("UpdateSuccess", resourceCulture);
            }
        }
        
        public static string UpdateSuccessDescription {
            get {
                return ResourceManager.GetString("UpdateSuccessDescription", resourceCulture);
            }
        }
    }
}
