using System.Collections.Generic;
using TORVIFEN.Core.Models.Template;

namespace Registrator.Core.Models.Managment;

/// <summary>
/// What the add and edit dialogs and the project file hand to the device manager.
/// </summary>
public class AddDeviceForm
{
    public string Name { get; set; }
    public Protocol Protocol { get; set; }
    public InterfacePort InterfacePort { get; set; }
    public uint SerialSpeed { get; set; }
    public SerialSetup SerialSetup { get; set; }
    public uint Address { get; set; }
    public List<ParameterInfo> Parameters { get; set; }
    public string DeviceType { get; set; }
    public uint ReadTimeout { get; set; }
    public bool Reg { get; set; }
}
