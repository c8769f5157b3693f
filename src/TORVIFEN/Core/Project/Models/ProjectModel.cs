/*
 * Root of a project file; LoadProject returns false when its devices list is absent.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TORVIFEN.Core.Project.Models
{
    public class ProjectModel
    {
        [JsonProperty("devices")]
        public List<ProjectDeviceModel> Devices { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; } = "1.0"; // Версия 1.0
    }
}
