using System;
using MiscUtil.Conversion;

namespace Registrator.Core.Common;

/// <summary>
/// Turns Modbus registers, as they come off the line (the first byte of each register is its
/// high byte), into values.
/// </summary>
public static class ModbusDataConverter
{
    /// <summary>
    /// Two registers to a float32.
    /// <para><paramref name="byteOrder"/> is the byte order inside a register: BigEndian keeps the
    /// register as read, LittleEndian swaps its two bytes.</para>
    /// <para><paramref name="wordOrder"/> is the order of the two registers: BigEndian means the
    /// first register holds the high word, LittleEndian that it holds the low word.</para>
    /// </summary>
    public static float ToFloat(ushort[] registers, Endianness byteOrder, Endianness wordOrder)
    {
        var high = wordOrder == Endianness.BigEndian ? registers[0] : registers[1];
        var low = wordOrder == Endianness.BigEndian ? registers[1] : registers[0];
        var bits = ((uint)OrderBytes(high, byteOrder) << 16) | OrderBytes(low, byteOrder);
        return BitConverter.UInt32BitsToSingle(bits);
    }

    /// <summary>
    /// One register to an unsigned 16-bit value. <paramref name="byteOrder"/> is the byte order
    /// inside the register, as for <see cref="ToFloat"/>; <paramref name="wordOrder"/> does not
    /// change a single register.
    /// </summary>
    public static ushort ToUint16(ushort[] registers, Endianness byteOrder, Endianness wordOrder)
    {
        return OrderBytes(registers[0], byteOrder);
    }

    private static ushort OrderBytes(ushort register, Endianness byteOrder)
    {
        return byteOrder == Endianness.BigEndian ? register : (ushort)((register << 8) | (register >> 8));
    }
}
