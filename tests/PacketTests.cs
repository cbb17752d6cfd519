/*
 * Round-trips a status packet through Pack and Unpack, checking its header, its length and every
 * field. Also checks that a corrupted byte is reported on standard error and raised as an
 * exception, and pins the CRC helper's check value.
 */
using System;
using System.IO;
using AgvServer;
using Xunit;

public class PacketTests
{
    /// <summary>
    /// Swaps Console.Error for a StringWriter and restores it in finally, even when the action
    /// throws, then returns whatever was written.
    /// </summary>
    private static string StdErrOf(Action action)
    {
        TextWriter old = Console.Error;
        var err = new StringWriter();
        Console.SetError(err);
        try { action(); } finally { Console.SetError(old); }
        return err.ToString();
    }

    [Fact]
    public void Pack_ThenUnpack_ReadsEveryFieldBack()
    {
        // unchecked lets the constant 0x80000021, which is above int.MaxValue, wrap to a negative
        // int, so the sign bit is exercised.
        var sent = new CommandEF
        {
            CarID = 7, DataPkgID = 100, SystemTime = 0x123456, TopCameraAngle = 90, TopXbias = -12,
            TopYbias = 34, LowerCameraAngle = 180, LowerXbias = -5, LowerYbias = -300,
            ObstacleDistance = 1500, GyroscopeZpalstance = -77, RotaryTopSwitch = 1,
            RotaryLowerSwitch = 2, SystemError = unchecked((int)0x80000021), SystemVoltage = 245,
        };
        byte[] packet = sent.Pack();
        Assert.Equal(42, packet.Length);
        // Three 0x7F bytes, the type 0xEF, then 0x29 = 41, one less than the 42-byte total.
        Assert.Equal(new byte[] { 0x7F, 0x7F, 0x7F, 0xEF, 0x29 }, packet[..5]);

        var got = new CommandEF();
        Assert.Equal("", StdErrOf(() => got.Unpack(packet)));
        Assert.Equal((0xEF, 41), (got.PkgType, got.PkgLen));
        Assert.Equal((sent.CarID, sent.DataPkgID, sent.SystemTime, sent.TopCameraAngle, sent.TopXbias, sent.TopYbias),
            (got.CarID, got.DataPkgID, got.SystemTime, got.TopCameraAngle, got.TopXbias, got.TopYbias));
        Assert.Equal((sent.LowerCameraAngle, sent.LowerXbias, sent.LowerYbias, sent.ObstacleDistance, sent.GyroscopeZpalstance),
            (got.LowerCameraAngle, got.LowerXbias, got.LowerYbias, got.ObstacleDistance, got.GyroscopeZpalstance));
        Assert.Equal((sent.RotaryTopSwitch, sent.RotaryLowerSwitch, sent.SystemError, sent.SystemVoltage),
            (got.RotaryTopSwitch, got.RotaryLowerSwitch, got.SystemError, got.SystemVoltage));
    }

    [Fact]
    public void Unpack_OfAChangedByte_LogsAndThrowsCrcError()
    {
        byte[] packet = new CommandEF { CarID = 7, SystemVoltage = 245 }.Pack();
        // Flipping the low bit of the byte at index 6 leaves the header intact but makes the
        // computed checksum differ.
        packet[6] ^= 0x01;
        Assert.Contains("CRC校验失败！", StdErrOf(() => Assert.Throws<InvalidDataException>(() => new CommandEF().Unpack(packet))));
    }

    [Fact]
    public void CheckCodeCRC_OfCheckString_IsF4()
    {
        Assert.Equal(0xF4, Utils.CheckCodeCRC(System.Text.Encoding.ASCII.GetBytes("123456789"), 9));
    }
}
