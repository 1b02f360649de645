/*
 * Holds one generic setting, kept in ProjectConfiguration.Settings or MclConfiguration.Settings,
 * with its value held as a string.
 */
using System;


namespace valdetor.Engine.ConfigurationLanguage.Configuration
{
	public class SettingsConfiguration
	{
        public Guid ProjectId { get; set; }
        public String SettingKey { get; set; }
        public String SettingName { get; set; }
        public String SettingDescription { get; set; }
        public String SettingValue { get; set; }
        public String SettingType { get; set; }
        public String Category { get; set; }
    }
}
