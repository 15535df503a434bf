namespace Torlatix.WelleLia.WebStations.DataVerification.ServerRequests {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.п.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой VS-проект.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class RequestStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal RequestStrings() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Torlatix.WelleLia.WebStations.DataVerification.ServerRequests.RequestStrings", typeof(RequestStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на β.action.
        /// </summary>
        internal static string Action {
            get {
                return ResourceManager.GetString("Action", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на β.batchId.
        /// </summary>
        internal static string BatchId {
            get {
                return ResourceManager.GetString("BatchId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на blackWhitePageImage.
        /// </summary>
        internal static string BlackWhitePageImageStreamName {
            get {
                return ResourceManager.GetString("BlackWhitePageImageStreamName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на colorPageImage.
        /// </summary>
        internal static string ColorPageImageStreamName {
            get {
                return ResourceManager.GetString("ColorPageImageStreamName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на application/octet-stream.
        /// </summary>
        internal static string DefaultContentType {
            get {
                return ResourceManager.GetString("DefaultContentType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на document.
        /// </summary>
        internal static string DocumentStreamName {
            get {
                return ResourceManager.GetString("DocumentStreamName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на β_{I_{{=D0=BE=D1=82=D1=81=D1=83=D1=82=D1=81=D1=82=D0=B2=D1=83=D0=B5=D1=82}}}.
        /// </summary>
        internal static string LoadRequestBodyFormat {
            get {
                return ResourceManager.GetString("LoadRequestBodyFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на multipart/mixed; boundary=&quot;{0}&quot;.
        /// </summary>
        internal static string MultipartContentTypeFormat {
            get {
                return ResourceManager.GetString("MultipartContentTypeFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на id.
        /// </summary>
        internal static string ObjectId {
            get {
                return ResourceManager.GetString("ObjectId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на type.
        /// </summary>
        internal static string ObjectType {
            get {
                return ResourceManager.GetString("ObjectType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на version.
        /// </summary>
        internal static string ObjectVersion {
            get {
                return ResourceManager.GetString("ObjectVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на POST.
        /// </summary>
        internal static string PostMethod {
            get {
                return ResourceManager.GetString("PostMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на β.projectId.
        /// </summary>
        internal static string ProjectId {
            get {
                return ResourceManager.GetString("ProjectId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ruleCheck.
        /// </summary>
        internal static string RuleCheckStreamName {
            get {
                return ResourceManager.GetString("RuleCheckStreamName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на save.
        /// </summary>
        internal static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на β_{I_{eyAqxzpsADtC5fcRX-HXTg}}.
        /// </summary>
        internal static string ServerActionPage {
            get {
                return ResourceManager.GetString("ServerActionPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на object={0}&amp;sessionID={1}&amp;type={2}.
        /// </summary>
        internal static string ServerActionRequestFormat {
            get {
                return ResourceManager.GetString("ServerActionRequestFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на β.sessionID.
        /// </summary>
        internal static string SessionId {
            get {
                return ResourceManager.GetString("SessionId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на streamName.
        /// </summary>
        internal static string StreamName {
            get {
                return ResourceManager.GetString("StreamName", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на $template.
        /// </summary>
        internal static string TemplateStreamName {
            get {
                return ResourceManager.GetString("TemplateStreamName", resourceCulture);
            }
        }
    }
}
