namespace Torlatix.WelleLia.WebStations.DataVerification.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class TaskXmlSchema {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TaskXmlSchema() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Torlatix.WelleLia.WebStations.DataVerification.Resources.TaskXmlSchema", typeof(TaskXmlSchema).Assembly);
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
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string BatchNameKey {
            get {
                return ResourceManager.GetString("BatchNameKey", resourceCulture);
            }
        }
        
        internal static string BlockRectangleNode {
            get {
                return ResourceManager.GetString("BlockRectangleNode", resourceCulture);
            }
        }
        
        internal static string BooleanValueNode {
            get {
                return ResourceManager.GetString("BooleanValueNode", resourceCulture);
            }
        }
        
        internal static string CharacterRectangleKey {
            get {
                return ResourceManager.GetString("CharacterRectangleKey", resourceCulture);
            }
        }
        
        internal static string ChildrenNode {
            get {
                return ResourceManager.GetString("ChildrenNode", resourceCulture);
            }
        }
        
        internal static string ChoiceValueNode {
            get {
                return ResourceManager.GetString("ChoiceValueNode", resourceCulture);
            }
        }
        
        internal static string ConfirmedStateValue {
            get {
                return ResourceManager.GetString("ConfirmedStateValue", resourceCulture);
            }
        }
        
        internal static string ContextRegionNode {
            get {
                return ResourceManager.GetString("ContextRegionNode", resourceCulture);
            }
        }
        
        internal static string ContextVerificationNode {
            get {
                return ResourceManager.GetString("ContextVerificationNode", resourceCulture);
            }
        }
        
        internal static string CorrectedStateValue {
            get {
                return ResourceManager.GetString("CorrectedStateValue", resourceCulture);
            }
        }
        
        internal static string DateTimeFormat {
            get {
                return ResourceManager.GetString("DateTimeFormat", resourceCulture);
            }
        }
        
        internal static string DateTimeKey {
            get {
                return ResourceManager.GetString("DateTimeKey", resourceCulture);
            }
        }
        
        internal static string DeletedStateValue {
            get {
                return ResourceManager.GetString("DeletedStateValue", resourceCulture);
            }
        }
        
        internal static string DescriptionKey {
            get {
                return ResourceManager.GetString("DescriptionKey", resourceCulture);
            }
        }
        
        internal static string DocumentNode {
            get {
                return ResourceManager.GetString("DocumentNode", resourceCulture);
            }
        }
        
        internal static string DoubleVerificationErrorValue {
            get {
                return ResourceManager.GetString("DoubleVerificationErrorValue", resourceCulture);
            }
        }
        
        internal static string ErrorNode {
            get {
                return ResourceManager.GetString("ErrorNode", resourceCulture);
            }
        }
        
        internal static string ErrorsNode {
            get {
                return ResourceManager.GetString("ErrorsNode", resourceCulture);
            }
        }
        
        internal static string FieldNameKey {
            get {
                return ResourceManager.GetString("FieldNameKey", resourceCulture);
            }
        }
        
        internal static string FieldNode {
            get {
                return ResourceManager.GetString("FieldNode", resourceCulture);
            }
        }
        
        internal static string FlagsKey {
            get {
                return ResourceManager.GetString("FlagsKey", resourceCulture);
            }
        }
        
        internal static string GroupVerificationNode {
            get {
                return ResourceManager.GetString("GroupVerificationNode", resourceCulture);
            }
        }
        
        internal static string HasColorImageKey {
            get {
                return ResourceManager.GetString("HasColorImageKey", resourceCulture);
            }
        }
        
        internal static string HideAreaWithoutVerificationDataKey {
            get {
                return ResourceManager.GetString("HideAreaWithoutVerificationDataKey", resourceCulture);
            }
        }
        
        internal static string IdKey {
            get {
                return ResourceManager.GetString("IdKey", resourceCulture);
            }
        }
        
        internal static string IdPartsSeparator {
            get {
                return ResourceManager.GetString("IdPartsSeparator", resourceCulture);
            }
        }
        
        internal static string InitialStateValue {
            get {
                return ResourceManager.GetString("InitialStateValue", resourceCulture);
            }
        }
        
        internal static string IsVerifiedKey {
            get {
                return ResourceManager.GetString("IsVerifiedKey", resourceCulture);
            }
        }
        
        internal static string MaxSelectedCountKey {
            get {
                return ResourceManager.GetString("MaxSelectedCountKey", resourceCulture);
            }
        }
        
        internal static string MessageKey {
            get {
                return ResourceManager.GetString("MessageKey", resourceCulture);
            }
        }
        
        internal static string MinSelectedCountKey {
            get {
                return ResourceManager.GetString("MinSelectedCountKey", resourceCulture);
            }
        }
        
        internal static string NameKey {
            get {
                return ResourceManager.GetString("NameKey", resourceCulture);
            }
        }
        
        internal static string NeedVerificationKey {
            get {
                return ResourceManager.GetString("NeedVerificationKey", resourceCulture);
            }
        }
        
        internal static string OperatorNode {
            get {
                return ResourceManager.GetString("OperatorNode", resourceCulture);
            }
        }
        
        internal static string PageIdKey {
            get {
                return ResourceManager.GetString("PageIdKey", resourceCulture);
            }
        }
        
        internal static string PageNode {
            get {
                return ResourceManager.GetString("PageNode", resourceCulture);
            }
        }
        
        internal static string PageVersionKey {
            get {
                return ResourceManager.GetString("PageVersionKey", resourceCulture);
            }
        }
        
        internal static string PostponedStateValue {
            get {
                return ResourceManager.GetString("PostponedStateValue", resourceCulture);
            }
        }
        
        internal static string RectangleNode {
            get {
                return ResourceManager.GetString("RectangleNode", resourceCulture);
            }
        }
        
        internal static string ReferenceStringKey {
            get {
                return ResourceManager.GetString("ReferenceStringKey", resourceCulture);
            }
        }
        
        internal static string RegionNode {
            get {
                return ResourceManager.GetString("RegionNode", resourceCulture);
            }
        }
        
        internal static string RegionsNode {
            get {
                return ResourceManager.GetString("RegionsNode", resourceCulture);
            }
        }
        
        internal static string RoleIdKey {
            get {
                return ResourceManager.GetString("RoleIdKey", resourceCulture);
            }
        }
        
        internal static string SessionIdKey {
            get {
                return ResourceManager.GetString("SessionIdKey", resourceCulture);
            }
        }
        
        internal static string SessionNode {
            get {
                return ResourceManager.GetString("SessionNode", resourceCulture);
            }
        }
        
        internal static string StateKey {
            get {
                return ResourceManager.GetString("StateKey", resourceCulture);
            }
        }
        
        internal static string TaskIdKey {
            get {
                return ResourceManager.GetString("TaskIdKey", resourceCulture);
            }
        }
        
        internal static string TemplateIdKey {
            get {
                return ResourceManager.GetString("TemplateIdKey", resourceCulture);
            }
        }
        
        internal static string TemplateVersionKey {
            get {
                return ResourceManager.GetString("TemplateVersionKey", resourceCulture);
            }
        }
        
        internal static string TextKey {
            get {
                return ResourceManager.GetString("TextKey", resourceCulture);
            }
        }
        
        internal static string TextValueNode {
            get {
                return ResourceManager.GetString("TextValueNode", resourceCulture);
            }
        }
        
        internal static string TitleKey {
            get {
                return ResourceManager.GetString("TitleKey", resourceCulture);
            }
        }
        
        internal static string TypeKey {
            get {
                return ResourceManager.GetString("TypeKey", resourceCulture);
            }
        }
        
        internal static string UserIdKey {
            get {
                return ResourceManager.GetString("UserIdKey", resourceCulture);
            }
        }
        
        internal static string UserNameKey {
            get {
                return ResourceManager.GetString("UserNameKey", resourceCulture);
            }
        }
        
        internal static string ValueKey {
            get {
                return ResourceManager.GetString("ValueKey", resourceCulture);
            }
        }
        
        internal static string VerificationGroupNode {
            get {
                return ResourceManager.GetString("VerificationGroupNode", resourceCulture);
            }
        }
        
        internal static string VerificationModeKey {
            get {
                return ResourceManager.GetString("VerificationModeKey", resourceCulture);
            }
        }
        
        internal static string VerificationObjectNode {
            get {
                return ResourceManager.GetString("VerificationObjectNode", resourceCulture);
            }
        }
        
        internal static string VerifyAlwaysValue {
            get {
                return ResourceManager.GetString("VerifyAlwaysValue", resourceCulture);
            }
        }
        
        internal static string VerifyNeverValue {
            get {
                return ResourceManager.GetString("VerifyNeverValue", resourceCulture);
            }
        }
        
        internal static string VerifyUncertainValue {
            get {
                return ResourceManager.GetString("VerifyUncertainValue", resourceCulture);
            }
        }
        
        internal static string WorkSetNode {
            get {
                return ResourceManager.GetString("WorkSetNode", resourceCulture);
            }
        }
        
        internal static string WorkstationKey {
            get {
                return ResourceManager.GetString("WorkstationKey", resourceCulture);
            }
        }
    }
}
