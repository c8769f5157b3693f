/*
 * Pairs a bit number, 0 when the JSON omits it, with its description.
 */
using Newtonsoft.Json;

namespace TORVIFEN.Core.Templates
{
    public class StatusBit
    {
        [JsonProperty("bit")]
        public int Bit { get; set; } = 0;

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
