/*
 * Reads and checks a firmware image file. Read parses a 116-byte header at a caller-given offset
 * into Header and then verifies the whole file. The file must be at least Header.Length bytes
 * long, and its 32-bit word sum must be zero. ReadCodeSigBoot reads a separate 32-bit value at a
 * fixed offset without touching Header. Numbers are decoded with BitConverter in host byte order.
 */
using System;
using ModbusLib;
using System.IO;

namespace Firmware
{
    public class ProgramFile
    {
        public class HeaderInfomation
        {
            public UInt32 Length;
            public UInt32 Crc;
            public UInt32 CodeSignature;
            public UInt32 CodeVersion;
            public string CodeVersionString;
            public UInt32 PackDate;
            public DateTime PackDateW;
            public string ProjectName;
            public string CompileDate;
            public string CompileTime;
            public string CopyRight;
        }
        public HeaderInfomation Header = new HeaderInfomation();
        /// <summary>
        /// 0x74 = 116 bytes: five 32-bit values (20 bytes) plus text fields of 16, 16, 16 and 48
        /// bytes (96 bytes).
        /// </summary>
        private const int HEADER_SIZE = 0x74;

        private void ReadHeader(string filePath, int headerOffset)
        {
            byte[] data = new byte[headerOffset + HEADER_SIZE];
            int index = 0;

            using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The file must be strictly longer than headerOffset + 116 bytes; the header bytes
                // land at the start of data, so parsing starts at index 0.
                if (fs.Length > headerOffset + HEADER_SIZE)
                { 
                    fs.Position=headerOffset;
                    fs.Read(data, 0, HEADER_SIZE);
                }
                else
                {
                    throw new InvalidFlashFileException("corrupt flash file.... (file is too small)");
                }
            }
  
            Header.Length = this.ReadU32(data, ref index);
            Header.Crc = this.ReadU32(data, ref index);
            Header.CodeSignature = this.ReadU32(data, ref index);
            Header.CodeVersion = this.ReadU32(data, ref index);
            Header.CodeVersionString = ToVersionString(Header.CodeVersion);
            Header.PackDate = this.ReadU32(data, ref index);
            // PackDate is taken as seconds since the Unix epoch.
            Header.PackDateW = ToCSharpTime(Header.PackDate);
            Header.ProjectName = ReadString(data, ref index, 16);
            Header.CompileDate = ReadString(data, ref index, 16);
            Header.CompileTime = ReadString(data, ref index, 16);
            Header.CopyRight = ReadString(data, ref index, 48);
        }

        public void Read(String filePath, int headerOffset)
        {
            this.ReadHeader(filePath, headerOffset);
            Verify(filePath);
        }
        public UInt32 ReadCodeSigBoot(string filePath)
        {
            // Reads only the first 0x134 bytes and returns the 32-bit value at byte offset 0x130.
            byte[] data = new byte[0x134];
            using FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            fs.Read(data, 0, 0x134);
            int index = 0x130;
            return ReadU32(data, ref index);
        }

        private void Verify(string filePath)
        {
            using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Header.Length comes from ReadHeader, so the header must be read before this
                // check.
                if (fs.Length < Header.Length)
                {
                    throw new InvalidFlashFileException("corrupt flash file.... (header length does not match file length)");
                }
                if (this.CalcCrc(fs) != 0)
                {
                    throw new InvalidFlashFileException("corrupt flash file.... (crc not correct)");
                }
            }
        }

        /// <summary>
        /// Sums from the stream's current position as 32-bit words in the default unchecked
        /// context, so the total wraps. A tail of 1 to 3 bytes goes into the low bytes and is
        /// masked. For example, a 10-byte file adds two full words, then its last 2 bytes masked
        /// with 0xFFFF.
        /// </summary>
        private UInt32 CalcCrc(FileStream fs)
        {
            byte[] data = new byte[4];
            int shift = (int)(fs.Length % 4);
            Int64 maxRootFile = fs.Length - shift;
            UInt32 checksumme = 0;

            while (maxRootFile != fs.Position)
            {
                fs.Read(data, 0, 4);
                checksumme += BitConverter.ToUInt32(data, 0);
            }

            if (shift > 0)
            {
                Array.Clear(data, 0, data.Length);
                fs.Read(data, 0, shift);
                UInt32 mask = 0;
                switch (shift)
                {
                    case 1: mask = 0xFF; break;
                    case 2: mask = 0xFFFF; break;
                    case 3: mask = 0xFFFFFF; break;
                    default: break;
                }
                checksumme += BitConverter.ToUInt32(data, 0) & mask;
            }

            return checksumme;
        }

        protected UInt32 ReadU32(Byte[] data, ref int idx)
        {
            UInt32 v = BitConverter.ToUInt32(data, idx);
            idx += 4;
            return v;
        }

        private static string ReadString(Byte[] data, ref int idx, Int32 size)
        {
            // Each byte becomes the char with the same code, and idx always advances by the full
            // size whatever the text length.
            char[] Bez = new char[size];

            for (int i = 0; i < size; i++)
            {
                Bez[i] = (char)data[idx++];
            }

            string retValue = new string(Bez);
            // Strings are cut at the first NUL; a field with no NUL keeps its whole width.
            return retValue.Split('\0')[0];
        }

        protected static string ToVersionString(UInt32 version)
        {
            // Upper 16 bits become the major part and lower 16 bits a two-digit minor part:
            // 0x00020003 gives "2.03".
            return (version >> 16).ToString() + "." + ((version & 0xFFFF).ToString("D2"));
        }

        protected static DateTime ToCSharpTime(UInt64 unixTime)
        {
            // Adds the seconds to the Unix epoch; 86400 gives one day after it.
            return new DateTime(1970, 1, 1).AddSeconds(unixTime);
        }
    }
}
