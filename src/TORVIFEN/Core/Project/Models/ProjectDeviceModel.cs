/*
 * JSON form of one device in a project file, filled from a Device by SaveProject and turned into
 * an AddDeviceForm by LoadProject. Protocol is saved as the enum name and read back as RTU
 * whenever it contains "rtu". SerialSetup is saved without underscores and gets a leading one back
 * on load.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TORVIFEN.Core.Project.Models
{
    public class ProjectDeviceModel
    {
        [JsonProperty("reg")]
        public bool Reg { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("protocol")]
        public string Protocol { get; set; }

        [JsonProperty("port_name")]
        public string PortName { get; set; }

        [JsonProperty("device_type")]
        public string DeviceType { get; set; }

        [JsonProperty("serial_speed")]
        public uint SerialSpeed { get; set; }

        [JsonProperty("serial_setup")]
        public string SerialSetup { get; set; }

        [JsonProperty("address")]
        public uint Address { get; set; }

        [JsonProperty("read_timeout")]
        public uint ReadTimeout { get; set; }

        [JsonProperty("write_timeout")]
        public uint WriteTimeout { get; set; }

        /// <summary>
        /// A file without the "parameters" key keeps this empty list.
        /// </summary>
        [JsonProperty("parameters")]
        public List<ProjectParameterModel> Parameters { get; set; } = new List<ProjectParameterModel>();
    }
}
