/*
 * Holds one log entry: device name, parameter name and value, all optional strings.
 */
namespace Jalmenex_Monitor.Models;

public class LogModel
{
    public string? DeviceName { get; set; }
    public string? ParamName { get; set; }
    public string? ParamValue { get; set; }
}
