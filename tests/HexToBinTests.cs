/*
 * Each test writes its text to a temporary file, because the converters read from a path. It then
 * checks the result code, the start address left in destAddr and the bytes in binBuffer. The cases
 * cover Intel HEX address records, all three S-record address widths, gap filling, blank lines,
 * the hex-text helpers, both checksum rules and bad arguments.
 */
using System.IO;
using Xunit;
using FileConvert;

public class HexToBinTests
{
    private static string WriteTemp(string text)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void HexFileGivesLinearAddressAndDataUpToEndRecord()
    {
        // The type-04 record sets the upper address half to 0x0800, so data at 0x1000 lands at
        // 0x08001000. The record after the :00000001FF end record must be ignored, which leaves
        // eight bytes.
        string path = WriteTemp(":020000040800F2\n:0410000001020304E2\n:0410040005060708CE\n:00000001FF\n:04102000AABBCCDDBE\n");
        uint destAddr = 0;
        byte[] binBuffer = null;

        Assert.Equal(HexToBin.ExecResult.ExecOk, new HexToBin().HEX_ConvertBin(path, ref destAddr, ref binBuffer));
        Assert.Equal(0x08001000u, destAddr);
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, binBuffer);
    }

    /// <summary>
    /// S1, S2 and S3 records carry 16-, 24- and 32-bit addresses. The second data record starts
    /// where the first ends, so the six bytes are contiguous.
    /// </summary>
    [Theory]
    [InlineData("S00600004844521B\nS107100001020304DE\nS10510040506DB\nS9031000EC\n", 0x1000u)]
    [InlineData("S00600004844521B\nS20808100001020304D5\nS2060810040506D2\nS804081000E3\n", 0x081000u)]
    [InlineData("S00600004844521B\nS3090800100001020304D4\nS307080010040506D1\nS70508001000E2\n", 0x08001000u)]
    public void SrecFileGivesStartAddressAndData(string text, uint expectedAddr)
    {
        uint destAddr = 0;
        byte[] binBuffer = null;

        Assert.Equal(HexToBin.ExecResult.ExecOk, new HexToBin().SREC_ConvertBin(WriteTemp(text), ref destAddr, ref binBuffer));
        Assert.Equal(expectedAddr, destAddr);
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, binBuffer);
    }

    /// <summary>
    /// Bytes 1 and 2 fill 0x…FFFE–0x…FFFF, 3 sits at the next 64 KiB boundary and 4 sits two bytes
    /// later, so the skipped byte must read 0xFF. The type-02 segment 0x1000 times 16 gives that
    /// boundary, 0x10000.
    /// </summary>
    [Theory]
    [InlineData(":020000040800F2\n:02FFFE000102FE\n\n:020000040801F1\n:0100000003FC\n:0100020004F9\n:00000001FF\n", 0x0800FFFEu)]
    [InlineData(":02FFFE000102FE\n:020000021000EC\n:0100000003FC\n\n:0100020004F9\n:00000001FF\n", 0x0000FFFEu)]
    [InlineData("S20600FFFE0102F9\n\nS20501000003F6\nS20501000204F3\nS80400FFFEFE\n\n", 0x0000FFFEu)]
    public void RecordsLandAtTheirAddressesWithGapsFilledAndBlankLinesSkipped(string text, uint expectedAddr)
    {
        uint destAddr = 0;
        byte[] binBuffer = null;
        HexToBin converter = new HexToBin();

        Assert.Equal(HexToBin.ExecResult.ExecOk, text.StartsWith(":")
            ? converter.HEX_ConvertBin(WriteTemp(text), ref destAddr, ref binBuffer)
            : converter.SREC_ConvertBin(WriteTemp(text), ref destAddr, ref binBuffer));
        Assert.Equal(expectedAddr, destAddr);
        Assert.Equal(new byte[] { 1, 2, 3, 0xFF, 4 }, binBuffer);
    }

    [Fact]
    public void HexTextRoundTrips()
    {
        byte[] hex = new byte[6];
        string str = null;

        // The target array is sized beforehand at one byte per two characters.
        Assert.Equal(HexToBin.ExecResult.ExecOk, HexToBin.StringToHex("FF36C4FD2B29", ref hex));
        Assert.Equal(new byte[] { 0xFF, 0x36, 0xC4, 0xFD, 0x2B, 0x29 }, hex);
        Assert.Equal(HexToBin.ExecResult.ExecOk, HexToBin.HexToString(hex, ref str));
        Assert.Equal("FF36C4FD2B29", str);
    }

    [Fact]
    public void ChecksumsMatchTheRecordsOwnChecksumByte()
    {
        byte[] hexRecord = new byte[8];
        HexToBin.StringToHex("0300300002337A1E", ref hexRecord);
        byte[] srecRecord = new byte[20];
        HexToBin.StringToHex("137AF00A0A0D0000000000000000000000000061", ref srecRecord);

        // Intel HEX uses the two's complement of the byte sum: 0x03+0x00+0x30+0x00+0x02+0x33+0x7A
        // = 0xE2, and negating that gives 0x1E.
        Assert.Equal(0x1E, HexToBin.HEX_Checksum(hexRecord, 0, 7));
        // S-records use the ones' complement of the sum's low byte: 0x19E gives 0x9E, inverted to
        // 0x61.
        Assert.Equal(0x61, HexToBin.SREC_Checksum(srecRecord, 0, 19));
    }

    [Fact]
    public void BadArgumentsGiveErrorResults()
    {
        uint destAddr = 0;
        byte[] binBuffer = null;
        string str = null;

        Assert.Equal(HexToBin.ExecResult.ExecErrorParameter, new HexToBin().HEX_ConvertBin("", ref destAddr, ref binBuffer));
        Assert.Equal(HexToBin.ExecResult.ExecErrorParameter, new HexToBin().SREC_ConvertBin("", ref destAddr, ref binBuffer));
        Assert.Equal(HexToBin.ExecResult.ExecError, HexToBin.StringToHex(null, ref binBuffer));
        Assert.Equal(HexToBin.ExecResult.ExecError, HexToBin.HexToString(null, ref str));
        // A null buffer or a zero length yields 0 rather than an exception.
        Assert.Equal(0, HexToBin.HEX_Checksum(null, 0, 1));
        Assert.Equal(0, HexToBin.HEX_Checksum(new byte[] { 1 }, 0, 0));
        Assert.Equal(0, HexToBin.SREC_Checksum(null, 0, 1));
        Assert.Equal(0, HexToBin.SREC_Checksum(new byte[] { 1 }, 0, 0));
    }
}
