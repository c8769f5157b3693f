namespace Registrator.Core.Models;

/// <summary>
/// Serial port a device is connected to, by its system name (COM3, /dev/ttyUSB0).
/// </summary>
public class InterfacePort
{
    public InterfacePort(string portName)
    {
        PortName = portName;
    }

    public string PortName { get; }
}
