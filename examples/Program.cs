// Converts one Intel HEX (.hex) or Motorola S-record file into a .bin file beside it.
using System;
using System.IO;
using FileConvert;

string path = args.Length > 0 ? args[0] : "";
uint destAddr = 0;
byte[] binBuffer = null;
HexToBin converter = new HexToBin();

// Any path not ending in ".hex" is read as S-records, so an empty path also reaches
// SREC_ConvertBin and fails with ExecErrorParameter.
HexToBin.ExecResult result = path.EndsWith(".hex", StringComparison.OrdinalIgnoreCase)
    ? converter.HEX_ConvertBin(path, ref destAddr, ref binBuffer)
    : converter.SREC_ConvertBin(path, ref destAddr, ref binBuffer);
Console.WriteLine(result);
if (result != HexToBin.ExecResult.ExecOk)
{
    return 1;
}

// binBuffer and destAddr are only filled after ExecOk.
File.WriteAllBytes(Path.ChangeExtension(path, ".bin"), binBuffer);
Console.WriteLine("0x{0:X8}", destAddr);
Console.WriteLine(binBuffer.Length);
return 0;
