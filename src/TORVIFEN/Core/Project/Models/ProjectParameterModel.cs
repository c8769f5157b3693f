using Newtonsoft.Json;

namespace TORVIFEN.Core.Project.Models
{
    /// <summary>
    /// One parameter of a project device. Address is a number here and a hex string in memory.
    /// </summary>
    public class ProjectParameterModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("address")]
        public uint Address { get; set; }

        [JsonProperty("tag")]
        public string Tag { get; set; } // Тэг, присвоенный параметру на пр-ме

        [JsonProperty("hex_color")]
        public string HexColor { get; set; } // Цвет параметра в формате hex

        [JsonProperty("channel_number")]
        public int ChannelNumber { get; set; }

        [JsonProperty("mul")]
        public double Mul { get; set; } // Множитель для отображения

        /// <summary>
        /// Only the JSON key matters for files. The property name can change freely.
        /// </summary>
        [JsonProperty("measure_value")]
        public string MesaureValue { get; set; } // Единица измерения
    }
}
