using System;

namespace MiscUtil.Conversion
{
    /// <summary>
    /// Enum representing the options available for endianness.
    /// </summary>
    public enum Endianness
    {
        /// <summary>
        /// Data is big endian (MSB at lowest index of the byte array)
        /// </summary>
        BigEndian,
        /// <summary>
        /// Data is little endian (MSB at highest index)
        /// </summary>
        LittleEndian,
    }
}
