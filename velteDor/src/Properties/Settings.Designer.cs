namespace velteDor.Properties
{
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Configuration;

    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.8.0.0")]
    [CompilerGenerated]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("FFMPEG")]
        public string preferedSource
        {
            get
            {
                return (string)this["preferedSource"];
            }
            set
            {
                this["preferedSource"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public StringCollection streamHistory
        {
            get
            {
                return (StringCollection)this["streamHistory"];
            }
            set
            {
                this["streamHistory"] = value;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            get
            {
                return (bool)this["UpgradeRequired"];
            }
            set
            {
                this["UpgradeRequired"] = value;
            }
        }

        /// <summary>
        /// Mono writes a value never assigned (a default, or a collection changed in place) as
        /// empty, so each value is assigned again just before it is saved.
        /// </summary>
        protected override void OnSettingsSaving(object sender, CancelEventArgs e)
        {
            foreach (SettingsPropertyValue value in PropertyValues)
                value.PropertyValue = value.PropertyValue;
            base.OnSettingsSaving(sender, e);
        }
    }
}
