/*
 * Checks ModbusFrame against frames worked out by hand. A read-registers request is wrapped with
 * an RTU CRC or an ASCII LRC, and a wrapped reply unwraps and parses back to its registers. A bad
 * checksum, an exception reply or a reply from another slave throws ModbusException.
 */
using System.Text;
using TORVIFEN.Core.Managment.Protocol.ModbusRtu;
using Xunit;

namespace TORVIFEN.Tests;

public class ModbusFrameTests
{
    /// <summary>
    /// Slave 1, function 3, start register 0, one register.
    /// </summary>
    private static readonly byte[] Request = ModbusFrame.ReadRegistersRequest(1, 3, 0x0000, 1);

    [Fact]
    public void ReadRequest_RtuAndAsciiFramesMatchHandComputedOnes()
    {
        // CRC-16 of 01 03 00 00 00 01 is 0x0A84, sent low byte first
        Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0x84, 0x0A }, ModbusFrame.ToRtu(Request));
        // LRC: 0x100 - (1 + 3 + 1) = 0xFB
        Assert.Equal(":010300000001FB\r\n", Encoding.ASCII.GetString(ModbusFrame.ToAscii(Request)));
    }

    [Fact]
    public void Reply_GoodFramesGiveRegisters()
    {
        // Byte count 4, then two registers, each high byte first.
        var reply = new byte[] { 0x01, 0x03, 0x04, 0xCC, 0xCD, 0x3F, 0x8C };

        Assert.Equal(new ushort[] { 0xCCCD, 0x3F8C }, ModbusFrame.ParseReadRegistersReply(ModbusFrame.FromRtu(ModbusFrame.ToRtu(reply)), 1, 3, 2));
        // TrimEnd drops the trailing CR LF before the text goes to FromAscii.
        Assert.Equal(reply, ModbusFrame.FromAscii(Encoding.ASCII.GetString(ModbusFrame.ToAscii(reply)).TrimEnd()));
    }

    [Fact]
    public void Reply_BadChecksumsAndExceptionRepliesAreErrors()
    {
        var rtu = ModbusFrame.ToRtu(new byte[] { 0x01, 0x03, 0x02, 0x00, 0x2A });
        // Flipping the last CRC byte must fail the check.
        rtu[^1] ^= 0xFF;
        Assert.Equal(ModbusException.BadFrame, Assert.Throws<ModbusException>(() => ModbusFrame.FromRtu(rtu)).Code);
        // Its bytes sum to 0x30, so the LRC would be 0xD0, not the 0xD1 this frame carries.
        Assert.Equal(ModbusException.BadFrame, Assert.Throws<ModbusException>(() => ModbusFrame.FromAscii(":0103022A00D1")).Code);

        // Function 0x83 is function 3 with the exception bit set; the code byte 2 comes back as
        // the exception's Code.
        var exception = ModbusFrame.FromRtu(new byte[] { 0x01, 0x83, 0x02, 0xC0, 0xF1 });
        Assert.Equal(2, Assert.Throws<ModbusException>(() => ModbusFrame.ParseReadRegistersReply(exception, 1, 3, 1)).Code);
        // A reply from another slave is not the answer to this request
        Assert.Equal(ModbusException.BadFrame, Assert.Throws<ModbusException>(() => ModbusFrame.ParseReadRegistersReply(new byte[] { 0x02, 0x03, 0x02, 0x00, 0x2A }, 1, 3, 1)).Code);
    }
}
