namespace RoleAdmin
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed class MySetttingsFile : global::System.Configuration.ApplicationSettingsBase
    {
        private static MySetttingsFile defaultInstance = ((MySetttingsFile)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new MySetttingsFile())));

        public static MySetttingsFile Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.DefaultSettingValue("")]
        public string LoginUserName
        {
            get
            {
                return ((string)(this["LoginUserName"]));
            }
            set
            {
                this["LoginUserName"] = value;
            }
        }

        [global::System.Configuration.UserScopedSetting()]
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.Configuration.DefaultSettingValue("proddb.example")]
        public string LoginDatabase
        {
            get
            {
                return ((string)(this["LoginDatabase"]));
            }
            set
            {
                this["LoginDatabase"] = value;
            }
        }
    }
}
