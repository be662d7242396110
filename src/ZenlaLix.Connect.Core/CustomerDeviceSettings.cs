/*
 * Holds per-customer device settings, currently just the Seaward comment mapping, and converts
 * them to and from JSON. Writing uses camelCase names and camelCase enum strings, while reading
 * uses Newtonsoft defaults.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using ZenlaLix.Connect.Core.Formats.Seaward.Shared;

namespace ZenlaLix.Connect.Core
{
    public class CustomerDeviceSettings
    {
        public SeawardCommentMappingSettings SeawardCommentMapping;

        /// <summary>
        /// Null or empty JSON gives null, not an empty settings object.
        /// </summary>
        public static CustomerDeviceSettings FromJson(string json) => string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<CustomerDeviceSettings>(json);

        public string ToJson() => this != null ? JsonConvert.SerializeObject(this, new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Converters = new[] {new StringEnumConverter {NamingStrategy = new CamelCaseNamingStrategy()}}
        }) : null;
    }
}
