/*
 * Holds the settings for reaching an external API: its path, user name, password and signing key.
 */
using Newtonsoft.Json;

namespace Infrastructure.Common.IntegrationsAPI.Models
{
    public class DatabaseConfigManager
    {
        public string ApiPath { get; set; }
        public string ApiUsr { get; set; }
        public string ApiPwd { get; set; }
        public string SigningKey { get; set; }
    }
}
