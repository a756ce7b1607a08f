/*
 * Gives typed, read-only access to application-scoped settings: two SOAP service addresses, the
 * FTP host, port and login, and the update server address. Each property reads its value by name
 * from the settings store. When the .config file has no entry, the DefaultSettingValue attribute
 * supplies the value. Default is one shared instance used across the whole application.
 */
using System.Configuration;

namespace JalvaVel.Properties
{
    /// <summary>
    /// The addresses of the outside services that JalvaVel calls; each can be changed in the application's .config file
    /// (applicationSettings/JalvaVel.Properties.Settings).
    /// </summary>
    public sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads from several threads are serialized.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// WebServiceUrl marks this setting as the address of a web reference; the PMS2EMAIL client
        /// takes its Url from it.
        /// </summary>
        [ApplicationScopedSetting]
        [SpecialSetting(SpecialSetting.WebServiceUrl)]
        [DefaultSettingValue("https://services.vendor.example/PMS2EMAIL/PMS2EMAIL.asmx")]
        public string JalvaVel_PMS2EMAIL_PMS2EMAIL
        {
            get { return (string)this["JalvaVel_PMS2EMAIL_PMS2EMAIL"]; }
        }

        [ApplicationScopedSetting]
        [SpecialSetting(SpecialSetting.WebServiceUrl)]
        [DefaultSettingValue("https://services.vendor.example/GuestAPI/GuestAPI.asmx")]
        public string JalvaVel_GuestAPI_GuestAPI
        {
            get { return (string)this["JalvaVel_GuestAPI_GuestAPI"]; }
        }

        /// <summary>
        /// FTPClient builds its download address from this host together with FTPPort.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("ftp-backups.example")]
        public string FTPHost
        {
            get { return (string)this["FTPHost"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("21")]
        public int FTPPort
        {
            // The value is stored as text and converted to int by the settings system, so the
            // default "21" becomes the port 21.
            get { return (int)this["FTPPort"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("ftpuser1")]
        public string FTPUserName
        {
            get { return (string)this["FTPUserName"]; }
        }

        /// <summary>
        /// Application-scoped settings are read-only at run time, so changing the FTP login means
        /// editing the .config file.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("FTP_PASSWORD_PLACEHOLDER")]
        public string FTPPassword
        {
            get { return (string)this["FTPPassword"]; }
        }
        /// <summary>
        /// The vendor's update server: version files, upgrades and the ShVerify.asp support check.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://www.vendor-updates.example/download/")]
        public string UpdateServerURL
        {
            get { return (string)this["UpdateServerURL"]; }
        }
    }
}
