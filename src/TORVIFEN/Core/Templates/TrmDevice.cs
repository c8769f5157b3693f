/*
 * Device template deserialized from JSON: name, channel count and parameter list. ProjectManager
 * finds a template by exact equality of DeviceName with a project device's type.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TORVIFEN.Core.Templates
{
    public class TrmDevice
    {
        [JsonProperty("device")]
        public string DeviceName { get; set; }

        [JsonProperty("channels")]
        public int ChannelsCount { get; set; } = 0;

        [JsonProperty("parameters")]
        public List<DeviceParameter> Parameters { get; set; } = null;

        public static TrmDevice ParseFromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<TrmDevice>(jsonString);
        }
    }
}
