/*
 * Checks how raw Modbus registers become parameter values. ModbusDataConverter turns registers
 * into numbers under a byte order and a word order. DeviceParameter applies the format and
 * multiplier of its ParameterInfo to give a double and a string, with markers for no data, NaN and
 * a short reply.
 */
using MiscUtil.Conversion;
using Registrator.Core.Common;
using TORVIFEN.Core.Models;
using TORVIFEN.Core.Models.Template;
using Xunit;

namespace TORVIFEN.Tests;

public class ModbusDataConverterTests
{
    // 1.1f = 0x3F8CCCCD: the low word first, each register as it comes off the line
    private static readonly ushort[] Float11 = { 0xCCCD, 0x3F8C };

    /// <summary>
    /// Wraps one ParameterInfo in a Device with a default config and returns its only parameter.
    /// </summary>
    private static DeviceParameter Parameter(string format, double multiplier = 1)
    {
        var device = new Device(new DeviceConfig(), new List<ParameterInfo> { new("p") { DeviceDataFormat = format, Multiplier = multiplier } });
        return device.Parameters[0];
    }

    [Fact]
    public void RegistersDecodeInTheOrderDeviceParameterAsks()
    {
        // The first order is for the bytes inside each register and the second is for the order of
        // the registers: low word first here.
        Assert.Equal(1.1f, ModbusDataConverter.ToFloat(Float11, Endianness.BigEndian, Endianness.LittleEndian));
        Assert.Equal(1.1f, ModbusDataConverter.ToFloat(new ushort[] { 0x3F8C, 0xCCCD }, Endianness.BigEndian, Endianness.BigEndian));
        // Both orders are reversed here: each register's bytes are swapped and the low word comes
        // first.
        Assert.Equal(1.1f, ModbusDataConverter.ToFloat(new ushort[] { 0xCDCC, 0x8C3F }, Endianness.LittleEndian, Endianness.LittleEndian));
        Assert.Equal(258, ModbusDataConverter.ToUint16(new ushort[] { 0x0102 }, Endianness.BigEndian, Endianness.LittleEndian));

        var temperature = Parameter("float32", 10);
        temperature.Update(Float11);
        // 1.1 times the multiplier 10 gives 11, shown without decimals.
        Assert.Equal(("11", 11.0), (temperature.GetStringValue(), temperature.GetDoubleValue()));
        var status = Parameter("uint16");
        status.Update(new ushort[] { 0x0102 });
        Assert.Equal(258, status.GetDoubleValue());
    }

    [Fact]
    public void StringValueMarksNoDataNaNAndBadData()
    {
        var parameter = Parameter("float32");
        Assert.Equal("--", parameter.GetStringValue());

        // 0x7FC00000 is a float NaN, shown as "|--|".
        parameter.Update(new ushort[] { 0x0000, 0x7FC0 });
        Assert.Equal("|--|", parameter.GetStringValue());

        // One register is too short for float32.
        parameter.Update(new ushort[] { 0x0000 });
        Assert.Equal("ERR", parameter.GetStringValue());

        parameter.UpdateError(2);
        Assert.Equal(("--", true), (parameter.GetStringValue(), parameter.IsError));
    }
}
