/*
 * Two read-only application settings, the database server and the update site, read through one
 * synchronized shared instance.
 */
using System.Configuration;
namespace tbkey.Properties
{
    public sealed class Settings : ApplicationSettingsBase
    {
        public static readonly Settings Default = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The default uses SqlClient's host,port form.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("127.0.0.1,7533")]
        public string SqlServer
        {
            get { return (string)this["SqlServer"]; }
        }

        [ApplicationScopedSetting, DefaultSettingValue("127.0.0.1:8000/soft/tbkey")]
        public string UpdateSite
        {
            get { return (string)this["UpdateSite"]; }
        }
    }
}
