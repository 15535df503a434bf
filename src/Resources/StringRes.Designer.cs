namespace Torlatix.WelleLia.WebStations.DataVerification.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class StringRes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public StringRes() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Torlatix.WelleLia.WebStations.DataVerification.Resources.StringRes", typeof(StringRes).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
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
        
        public static string BackspaceHotKey {
            get {
                return ResourceManager.GetString("BackspaceHotKey", resourceCulture);
            }
        }
        
        public static string BatchFormat {
            get {
                return ResourceManager.GetString("BatchFormat", resourceCulture);
            }
        }
        
        public static string ChangesSaved {
            get {
                return ResourceManager.GetString("ChangesSaved", resourceCulture);
            }
        }
        
        public static string ClosePrompt {
            get {
                return ResourceManager.GetString("ClosePrompt", resourceCulture);
            }
        }
        
        public static string ClosePromptNoSave {
            get {
                return ResourceManager.GetString("ClosePromptNoSave", resourceCulture);
            }
        }
        
        public static string ConfirmTest {
            get {
                return ResourceManager.GetString("ConfirmTest", resourceCulture);
            }
        }
        
        public static string ConfirmWithFormatErrors {
            get {
                return ResourceManager.GetString("ConfirmWithFormatErrors", resourceCulture);
            }
        }
        
        public static string ConfirmedFormat {
            get {
                return ResourceManager.GetString("ConfirmedFormat", resourceCulture);
            }
        }
        
        public static string ConnectionLost {
            get {
                return ResourceManager.GetString("ConnectionLost", resourceCulture);
            }
        }
        
        public static string ContextHelpUrl {
            get {
                return ResourceManager.GetString("ContextHelpUrl", resourceCulture);
            }
        }
        
        public static string CorrectedFormat {
            get {
                return ResourceManager.GetString("CorrectedFormat", resourceCulture);
            }
        }
        
        public static string CtrlAHotKey {
            get {
                return ResourceManager.GetString("CtrlAHotKey", resourceCulture);
            }
        }
        
        public static string CtrlAltCHotKey {
            get {
                return ResourceManager.GetString("CtrlAltCHotKey", resourceCulture);
            }
        }
        
        public static string CtrlAltFHotKey {
            get {
                return ResourceManager.GetString("CtrlAltFHotKey", resourceCulture);
            }
        }
        
        public static string CtrlAltIHotKey {
            get {
                return ResourceManager.GetString("CtrlAltIHotKey", resourceCulture);
            }
        }
        
        public static string CtrlAltTHotKey {
            get {
                return ResourceManager.GetString("CtrlAltTHotKey", resourceCulture);
            }
        }
        
        public static string CtrlDownHotKey {
            get {
                return ResourceManager.GetString("CtrlDownHotKey", resourceCulture);
            }
        }
        
        public static string CtrlEnterHotKey {
            get {
                return ResourceManager.GetString("CtrlEnterHotKey", resourceCulture);
            }
        }
        
        public static string CtrlLeftHotKey {
            get {
                return ResourceManager.GetString("CtrlLeftHotKey", resourceCulture);
            }
        }
        
        public static string CtrlRightHotKey {
            get {
                return ResourceManager.GetString("CtrlRightHotKey", resourceCulture);
            }
        }
        
        public static string CtrlUpHotKey {
            get {
                return ResourceManager.GetString("CtrlUpHotKey", resourceCulture);
            }
        }
        
        public static string DateFormatError {
            get {
                return ResourceManager.GetString("DateFormatError", resourceCulture);
            }
        }
        
        public static string DateFormatPrimary {
            get {
                return ResourceManager.GetString("DateFormatPrimary", resourceCulture);
            }
        }
        
        public static string DateFormatSecondary {
            get {
                return ResourceManager.GetString("DateFormatSecondary", resourceCulture);
            }
        }
        
        public static string DateTimeFormatError {
            get {
                return ResourceManager.GetString("DateTimeFormatError", resourceCulture);
            }
        }
        
        public static string DateTimeFormatPrimary {
            get {
                return ResourceManager.GetString("DateTimeFormatPrimary", resourceCulture);
            }
        }
        
        public static string DeleteHotKey {
            get {
                return ResourceManager.GetString("DeleteHotKey", resourceCulture);
            }
        }
        
        public static string DownHotKey {
            get {
                return ResourceManager.GetString("DownHotKey", resourceCulture);
            }
        }
        
        public static string EndHotKey {
            get {
                return ResourceManager.GetString("EndHotKey", resourceCulture);
            }
        }
        
        public static string EnterHotKey {
            get {
                return ResourceManager.GetString("EnterHotKey", resourceCulture);
            }
        }
        
        public static string Exception {
            get {
                return ResourceManager.GetString("Exception", resourceCulture);
            }
        }
        
        public static string ExceptionMessage {
            get {
                return ResourceManager.GetString("ExceptionMessage", resourceCulture);
            }
        }
        
        public static string ExceptionStackTrace {
            get {
                return ResourceManager.GetString("ExceptionStackTrace", resourceCulture);
            }
        }
        
        public static string ExceptionType {
            get {
                return ResourceManager.GetString("ExceptionType", resourceCulture);
            }
        }
        
        public static string F2HotKey {
            get {
                return ResourceManager.GetString("F2HotKey", resourceCulture);
            }
        }
        
        public static string FieldCanNotBeEmpty {
            get {
                return ResourceManager.GetString("FieldCanNotBeEmpty", resourceCulture);
            }
        }
        
        public static string GroupHelpUrl {
            get {
                return ResourceManager.GetString("GroupHelpUrl", resourceCulture);
            }
        }
        
        public static string HomeHotKey {
            get {
                return ResourceManager.GetString("HomeHotKey", resourceCulture);
            }
        }
        
        public static string IncreaseQuota {
            get {
                return ResourceManager.GetString("IncreaseQuota", resourceCulture);
            }
        }
        
        public static string InnerException {
            get {
                return ResourceManager.GetString("InnerException", resourceCulture);
            }
        }
        
        public static string InsertHotKey {
            get {
                return ResourceManager.GetString("InsertHotKey", resourceCulture);
            }
        }
        
        public static string InvalidXml {
            get {
                return ResourceManager.GetString("InvalidXml", resourceCulture);
            }
        }
        
        public static string LayoutCycleExceptionMessagePrefix {
            get {
                return ResourceManager.GetString("LayoutCycleExceptionMessagePrefix", resourceCulture);
            }
        }
        
        public static string LeftHotKey {
            get {
                return ResourceManager.GetString("LeftHotKey", resourceCulture);
            }
        }
        
        public static string LocalStorageError {
            get {
                return ResourceManager.GetString("LocalStorageError", resourceCulture);
            }
        }
        
        public static string LocalStorageQuotaCancel {
            get {
                return ResourceManager.GetString("LocalStorageQuotaCancel", resourceCulture);
            }
        }
        
        public static string MessageBoxCaption {
            get {
                return ResourceManager.GetString("MessageBoxCaption", resourceCulture);
            }
        }
        
        public static string NothingToVerify {
            get {
                return ResourceManager.GetString("NothingToVerify", resourceCulture);
            }
        }
        
        public static string NumberFormatError {
            get {
                return ResourceManager.GetString("NumberFormatError", resourceCulture);
            }
        }
        
        public static string OneInfCheckmarkGroupError {
            get {
                return ResourceManager.GetString("OneInfCheckmarkGroupError", resourceCulture);
            }
        }
        
        public static string OneOneCheckmarkGroupError {
            get {
                return ResourceManager.GetString("OneOneCheckmarkGroupError", resourceCulture);
            }
        }
        
        public static string OperatorFormat {
            get {
                return ResourceManager.GetString("OperatorFormat", resourceCulture);
            }
        }
        
        public static string PageDownHotKey {
            get {
                return ResourceManager.GetString("PageDownHotKey", resourceCulture);
            }
        }
        
        public static string PageImageLoadingError {
            get {
                return ResourceManager.GetString("PageImageLoadingError", resourceCulture);
            }
        }
        
        public static string PageUpHotKey {
            get {
                return ResourceManager.GetString("PageUpHotKey", resourceCulture);
            }
        }
        
        public static string PostponedFormat {
            get {
                return ResourceManager.GetString("PostponedFormat", resourceCulture);
            }
        }
        
        public static string ProgressFormat {
            get {
                return ResourceManager.GetString("ProgressFormat", resourceCulture);
            }
        }
        
        public static string ProjectFormat {
            get {
                return ResourceManager.GetString("ProjectFormat", resourceCulture);
            }
        }
        
        public static string RightHotKey {
            get {
                return ResourceManager.GetString("RightHotKey", resourceCulture);
            }
        }
        
        public static string ServerNotFound {
            get {
                return ResourceManager.GetString("ServerNotFound", resourceCulture);
            }
        }
        
        public static string ShiftDownHotKey {
            get {
                return ResourceManager.GetString("ShiftDownHotKey", resourceCulture);
            }
        }
        
        public static string ShiftEndHotKey {
            get {
                return ResourceManager.GetString("ShiftEndHotKey", resourceCulture);
            }
        }
        
        public static string ShiftEnterHotKey {
            get {
                return ResourceManager.GetString("ShiftEnterHotKey", resourceCulture);
            }
        }
        
        public static string ShiftHomeHotKey {
            get {
                return ResourceManager.GetString("ShiftHomeHotKey", resourceCulture);
            }
        }
        
        public static string ShiftLeftHotKey {
            get {
                return ResourceManager.GetString("ShiftLeftHotKey", resourceCulture);
            }
        }
        
        public static string ShiftRightHotKey {
            get {
                return ResourceManager.GetString("ShiftRightHotKey", resourceCulture);
            }
        }
        
        public static string ShiftUpHotKey {
            get {
                return ResourceManager.GetString("ShiftUpHotKey", resourceCulture);
            }
        }
        
        public static string SpaceHotKey {
            get {
                return ResourceManager.GetString("SpaceHotKey", resourceCulture);
            }
        }
        
        public static string StorageError {
            get {
                return ResourceManager.GetString("StorageError", resourceCulture);
            }
        }
        
        public static string TaskCommentFormat {
            get {
                return ResourceManager.GetString("TaskCommentFormat", resourceCulture);
            }
        }
        
        public static string TaskCommentPrompt {
            get {
                return ResourceManager.GetString("TaskCommentPrompt", resourceCulture);
            }
        }
        
        public static string TechSupportUrl {
            get {
                return ResourceManager.GetString("TechSupportUrl", resourceCulture);
            }
        }
        
        public static string TimeFormatError {
            get {
                return ResourceManager.GetString("TimeFormatError", resourceCulture);
            }
        }
        
        public static string TimeFormatPrimary {
            get {
                return ResourceManager.GetString("TimeFormatPrimary", resourceCulture);
            }
        }
        
        public static string TimeFormatSecondary {
            get {
                return ResourceManager.GetString("TimeFormatSecondary", resourceCulture);
            }
        }
        
        public static string UpHotKey {
            get {
                return ResourceManager.GetString("UpHotKey", resourceCulture);
            }
        }
        
        public static string VerificationAborted {
            get {
                return ResourceManager.GetString("VerificationAborted", resourceCulture);
            }
        }
        
        public static string WaitCancelTask {
            get {
                return ResourceManager.GetString("WaitCancelTask", resourceCulture);
            }
        }
        
        public static string WaitCloseTask {
            get {
                return ResourceManager.GetString("WaitCloseTask", resourceCulture);
            }
        }
        
        public static string WaitSaveChanges {
            get {
                return ResourceManager.GetString("WaitSaveChanges", resourceCulture);
            }
        }
        
        public static string WaitSendToExceptions {
            get {
                return ResourceManager.GetString("WaitSendToExceptions", resourceCulture);
            }
        }
        
        public static string ZeroOneCheckmarkGroupError {
            get {
                return ResourceManager.GetString("ZeroOneCheckmarkGroupError", resourceCulture);
            }
        }
    }
}
