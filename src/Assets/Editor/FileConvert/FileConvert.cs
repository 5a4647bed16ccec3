/*
 * Turns Intel HEX and Motorola S-record text files into one flat byte image plus the address of
 * its first byte. Each converter reads the file line by line and appends each data record's hex
 * digits to one growing string. Gaps between record addresses are padded with 'F' characters.
 * StringToHex then decodes that string into a new array half its length. The remaining helpers
 * render bytes back to hex text and compute the per-record checksum of each format.
 */
using System;
using System.IO;



namespace FileConvert
{
    public   class HexToBin
    {
        #region 全局定义
        // 返回值枚举
        public enum ExecResult
        {
            /// <summary>
            /// Numbering starts at 1, so the later members are 2, 3 and 4 and no member is 0.
            /// </summary>
            ExecOk = 1, 
            ExecError, 
            ExecTimeout, 
            ExecErrorParameter, 
        };
		#endregion
        #region HEX 转换
        /// <summary>
        /// Returns ExecErrorParameter only for an empty path; otherwise it returns ExecOk. destAddr
        /// ends as the full address of the first data record, and binBuffer is replaced by a new
        /// array.
        /// </summary>
        public ExecResult HEX_ConvertBin( string hexPath,  ref uint destAddr,  ref byte[] binBuffer)
        {
            // 参数检查
            if (hexPath == "")
            {
                return ExecResult.ExecErrorParameter;
            }
            string line = "";
            string HexString = "";
            // Holds the upper address bits from the most recent 04 or 02 record and is OR'd into
            // every later data record address; it starts at 0 for files that have neither.
            uint LASTsegmentbaseaddress = 0;
            // 起始地址
            destAddr = 0xFFFFFFFF;
            // 根据HEX文件的路径将其作为一个流来打开
            // 1.打开hex文件
            StreamReader readFile = new StreamReader(hexPath);
            // 2.一行一行的读取hex文件内容
            while (true)
            {
                // 解析前一行 并且是非空的
                line = readFile.ReadLine();

                if (null == line)
                {
                    break;
                }
                // 判断读到数据的第一位是不是 “：“ ， 如果不是，就继续读直到读到第一位为：“：” 为止
                if (line.StartsWith(":"))
                {
                    // 3.读出该行的所有记录，分析数据长度和数据类型 ，其中00表示数据记录，01表示文件结束记录，02表示段基地址记录，04，表示扩展线性地址记录，其他的都无关。 
                    // CC 地址 TT 数据 KK
                    if (line.Substring(7, 2) == "01")//判断如果是01类型，则表示文件结束记录 结束读取HEX文件
                    {
                        break;
                    }
                    else if (line.Substring(7, 2) == "00")//判断如果是00 ，则表示数据记录
                    {
                        // 0xFFFFFFFF marks that no data record has been seen yet, so only the
                        // first data record sets the image's start address.
                        if (0xFFFFFFFF == destAddr)
                        {
                            string destStringAddr = line.Substring(3, 4);
                            destAddr = Convert.ToUInt32(destStringAddr, 16);
                            destAddr |= LASTsegmentbaseaddress; // 加上扩展线性地址记录给出的基地址
                        }
                        // After a 04 record carrying 0800, the base is 0x08000000, so a record at
                        // offset 0010 lands at 0x08000010.
                        uint recordAddr = Convert.ToUInt32(line.Substring(3, 4), 16) | LASTsegmentbaseaddress;
                        // The target length is two characters per byte of distance from destAddr.
                        // With destAddr 0x08000000 and 32 characters (16 bytes) so far, a record
                        // at 0x08000020 pads to 64 characters, i.e. 16 bytes of 0xFF. If the
                        // string is already that long, nothing is added.
                        HexString = HexString.PadRight((int)(recordAddr - destAddr) * 2, 'F'); // 地址不连续时用 FF 填充空隙
                     
                        // Data starts at character 9, and the last two characters are the
                        // checksum. A 16-byte record is 9+32+2 = 43 characters, and 43-11 keeps
                        // the 32 data digits.
                        HexString = HexString + line.Substring(9, line.Length - 11);  // 切割其他的内容，只保留数据部分，一行一行地连接起来

                    }
                    else if (line.Substring(7, 2) == "04")
                    {
                        // 获得线性偏移量之前先获得偏移的地址
                        UInt16 byteCount;//第四位定义的字节数

                        // The record length field, at characters 1-2; for a 04 record it is
                        // normally 2, so four digits are read.
                        byteCount = Convert.ToUInt16((line.Substring(1, 2)), 16);
                        // 截取字符串中第四位定义的字节数。
                        LASTsegmentbaseaddress = Convert.ToUInt32((line.Substring(9, byteCount * 2)), 16);
                        // 基地址左移16位
                        LASTsegmentbaseaddress <<= 16;                    

                    }
                    else if (line.Substring(7, 2) == "02")
                    {
                        // 段基地址左移4位
                        LASTsegmentbaseaddress = Convert.ToUInt32(line.Substring(9, 4), 16) << 4;
                    }
                }
            }
            readFile.Close();

            
            // Two hex digits per byte, so the array holds exactly the decoded image including
            // padding.
            binBuffer =new byte[HexString.Length / 2];
            // 转换成HEX数据
            StringToHex(HexString, ref binBuffer);


            return ExecResult.ExecOk;
        }
        #endregion
        #region SREC 转换

        /// <summary>
        /// 释义： 传入文件路径SREC转 BIN
        /// </summary>
        /// <param name="srecPath">限制：S0,S1,S9,S2,S8,S3,S7字符串</param>
        /// <param name="destAddr">输出起始地址</param>
        public ExecResult  SREC_ConvertBin( string srecPath,  ref uint destAddr,  ref byte[] binBuffer)
        {
            // Same flow as the HEX converter, but S-record addresses are absolute, so no base
            // address is kept.
            string line = "";
            string HexString = "";

            // 参数检查
            if (srecPath == "")
            {
                return ExecResult.ExecErrorParameter;
            }

            // 起始地址
            destAddr = 0xFFFFFFFF;
            // 根据SREC文件的路径将其作为一个流来打开
            // 1.打开srec文件
            StreamReader readFile = new StreamReader(srecPath);
            // 2.一行一行的读取srec文件内容
            while (true)
            {
                // 解析前一行 并且是非空的
                line = readFile.ReadLine();

                if (null == line)
                {
                    break;
                }
                // 判断读到数据的第一位是不是 “S“ ， 如果不是，就继续读直到读到第一位为：“S” 为止
                if (line.StartsWith("S"))
                {
                    // Stays 0 for any type other than S1, S2 or S3, which makes the block below
                    // skip header and end records.
                    byte OffsetAddressByte = 0;

                    // S0 是块头记录，这里的数据无关 跳过 
                    // S1 16位地址数据记录-地址，则为2
                    if (line.Substring(1, 1) == "1")
                    {
                        OffsetAddressByte = 2;

                    }
                    // S2 24位地址数据记录-地址，则为3
                    else if (line.Substring(1, 1) == "2")
                    {
                        OffsetAddressByte = 3;
                    }
                    // S3 32位地址数据记录-地址，则为4
                    else if (line.Substring(1, 1) == "3")
                    {
                        OffsetAddressByte = 4;
                    }
                   // 上述其中的一种
                    if (OffsetAddressByte!=0)
                    {
                        if (0xFFFFFFFF == destAddr)
                        {
                            // The address follows 'S', the type digit and the two-digit count, so
                            // it starts at character 4 and spans 4, 6 or 8 digits.
                            string destStringAddr = line.Substring(4, OffsetAddressByte*2);
                            destAddr = Convert.ToUInt32(destStringAddr, 16);
                        }
                        HexString = HexString.PadRight((int)(Convert.ToUInt32(line.Substring(4, OffsetAddressByte * 2), 16) - destAddr) * 2, 'F'); // 地址不连续时用 FF 填充空隙
                        // Subtracts the address digits, the 4-character prefix and the 2-character
                        // checksum. An S1 record with 16 data bytes is 4+4+32+2 = 42 characters,
                        // and 42-4-6 = 32.
                        HexString = HexString + line.Substring(4 + OffsetAddressByte * 2,line.Length- OffsetAddressByte * 2 - 6 );  // 切割其他的内容，只保留数据部分，一行一行地连接起来
                    }
                            
                    // S9、S8、S7 是结束记录，其中的数据无关，这里跳过
                }
            }
            readFile.Close();


            binBuffer =new byte[HexString.Length / 2];
            // 转换成HEX数据
            StringToHex(HexString, ref binBuffer);


            return ExecResult.ExecOk;
        }
        #endregion
        
        #region 公开函数
        /// <summary>
        /// 释义 传入的数据是字符串形式的 "FF36C4FD2B29",  ，传出去即为：FF H36H C4H FDH 2BH 29H
        /// </summary>
        public static ExecResult StringToHex(string str, ref byte[] hex)
        {
        	// The caller must size hex to at least str.Length/2; the converters allocate exactly
        	// that.
        	int byteOffset = 0;
        	int i;
        	if (null == str)
        	{
        		return ExecResult.ExecError;
        	}
        	int byteCount = str.Length;
        	for (i = 0; i < byteCount; i += 2, ++byteOffset)
        	{
        		// Each pair of characters, e.g. "2B", becomes one byte 0x2B.
        		hex[byteOffset] = (byte)(ushort.Parse(str.Substring(i, 2),System.Globalization.NumberStyles.HexNumber));
        	}
        	return ExecResult.ExecOk;
        }

        /// <summary>
        /// 释义 传入的数据形式只能 寄存器  FEFE68FF310966707E0000FF0D64707E000001023DFD1E
        /// </summary>
        public static ExecResult HexToString(byte[] hex,ref string str)
        {
        	int i;
        	if (null == hex)
        	{
        		return ExecResult.ExecError;
        	}
        	int hexCount = hex.Length;
        	// Starts from null. Concatenating onto null acts like an empty string, so {0x0A,0xFF}
        	// yields "0AFF" while an empty array leaves str null.
        	str = null;
        	for (i = 0; i < hexCount; ++i)
        	{
        		//Note: X2 converts to capital, x2 converts to lowercase.
        		str += string.Format("{0:X2}", hex[i]);
        	}
        	return ExecResult.ExecOk;
        }

        /// <summary>
        /// SREC 校验和
        /// </summary>
        public static byte SREC_Checksum(byte[] dataBuffer,int offset, int length)
	    {
		    byte data =0;

		    // A null buffer or non-positive length yields 0 instead of a checksum.
		    if(null == dataBuffer || length <= 0)
		    {
                return 0;
		    }

		    for(int i=0;i< length;++i)
		    {
			    // byte addition wraps modulo 256 in the default unchecked context.
			    data += dataBuffer[offset+i];
		    }

		    // Ones' complement of the sum: bytes 03 00 10 sum to 0x13, giving 0xEC.
		    data = (byte)(0xFF-data);

		    return data;
	    }

        /// <summary>
        /// HEX 校验和
        /// </summary>
        public static byte HEX_Checksum(byte[] dataBuffer,int offset,int length)
        {
	        byte data = 0;
	        if (null == dataBuffer || length <= 0)
	        {
                return 0;
            
	        }

	        for (int i = 0; i < length; ++i)
	        {
		        data += dataBuffer[offset+i];
	        }

	        // Two's complement of the sum: 0x13 gives 0xED, and a sum of 0 gives 0x100, which
	        // casts to 0.
	        data = (byte)(0x100-data);
	        return data;
        }


        #endregion
    }
}
