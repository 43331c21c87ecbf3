/*
 * Gives typed access to three user-scoped settings: whether to raise the process priority, the
 * priority class to use, and the network port. The one Default instance is wrapped by
 * ApplicationSettingsBase.Synchronized so its members can be used from several threads. Each
 * property reads and writes the base indexer under its own name, and falls back to the attribute's
 * default when no user value is saved.
 */
namespace DashServer.Properties
{
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseRaisePriority
        {
            get
            {
                return ((bool)(this["UseRaisePriority"]));
            }
            set
            {
                this["UseRaisePriority"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("High")]
        public global::System.Diagnostics.ProcessPriorityClass Priority
        {
            get
            {
                return ((global::System.Diagnostics.ProcessPriorityClass)(this["Priority"]));
            }
            set
            {
                this["Priority"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("28000")]
        public int Port
        {
            get
            {
                // Server reads this value through the indexer as "Port", so that key string must
                // stay equal to this property name.
                return ((int)(this["Port"]));
            }
            set
            {
                this["Port"] = value;
            }
        }
    }
}
