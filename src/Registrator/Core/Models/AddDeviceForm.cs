/*
 * Serial framing choices (data bits, parity letter, stop bits) and two Modbus variants.
 */
namespace Registrator.Core.Models;

public enum SerialSetup
{
    /// <summary>
    /// The leading underscore exists because C# identifiers cannot begin with a digit.
    /// </summary>
    _8N1,
    _8N2,
    _8O1,
    _8O2,
    _8E1,
    _8E2
}

public enum Protocol
{
    ModbusRTU,
    ModbusASCII
}
