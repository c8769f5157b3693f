/*
 * One parameter entry of a device template read from JSON. ProjectManager matches Name against a
 * project channel's tag and copies Format into ParameterInfo.DeviceDataFormat, where "float32"
 * selects float decoding.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TORVIFEN.Core.Templates
{
    public class DeviceParameter
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("format")]
        public string Format { get; set; }

        [JsonProperty("bits")]
        public List<StatusBit> Bits { get; set; } = null;
    }
}
