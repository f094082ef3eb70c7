using System;
using System.IO;
using System.Text;

namespace injector.eswrapper.LZFU
{
    /// <summary>
    /// Compressed RTF (MS-OXRTFCP): a 16-byte header (COMPSIZE, RAWSIZE, COMPTYPE, CRC) and LZ77
    /// runs over a 4096-byte dictionary preloaded with common RTF text.
    /// </summary>
    public static class LZFu
    {
        const uint COMPRESSED = 0x75465A4C;   // "LZFu"
        const uint UNCOMPRESSED = 0x414C454D; // "MELA"
        const int DICT_SIZE = 4096;
        const int MAX_MATCH = 17;
        const string INIT_DICT = "{\\rtf1\\ansi\\mac\\deff0\\deftab720{\\fonttbl;}{\\f0\\fnil \\froman \\fswiss \\fmodern \\fscript \\fdecor MS Sans SerifSymbolArialTimes New RomanCourier{\\colortbl\\red0\\green0\\blue0\r\n\\par \\pard\\plain\\f0\\fs20\\b\\i\\u\\tab\\tx";

        static readonly uint[] crcTable = MakeCrcTable();

        static uint[] MakeCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        /// <summary>
        /// CRC-32 of the contents as the header holds it: starts at 0, no final inversion.
        /// </summary>
        static uint Crc(byte[] data, int offset, int count)
        {
            uint crc = 0;
            for (int i = offset; i < offset + count; i++)
                crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        static byte[] InitDictionary()
        {
            byte[] dict = new byte[DICT_SIZE];
            Encoding.ASCII.GetBytes(INIT_DICT, 0, INIT_DICT.Length, dict, 0);
            return dict;
        }

        /// <summary>
        /// Returns the RTF of a complete compressed-RTF blob (compressed or stored uncompressed).
        /// </summary>
        public static byte[] decode(byte[] data)
        {
            if (data == null || data.Length < 16)
                throw new ArgumentException("Compressed RTF is shorter than its header");
            int compSize = BitConverter.ToInt32(data, 0);
            int rawSize = BitConverter.ToInt32(data, 4);
            uint compType = BitConverter.ToUInt32(data, 8);
            uint crc = BitConverter.ToUInt32(data, 12);
            int end = Math.Min(data.Length, compSize + 4);
            if (compType == UNCOMPRESSED)
            {
                byte[] raw = new byte[Math.Min(rawSize, data.Length - 16)];
                Array.Copy(data, 16, raw, 0, raw.Length);
                return raw;
            }
            if (compType != COMPRESSED)
                throw new InvalidDataException("Unknown compressed RTF type");
            if (Crc(data, 16, end - 16) != crc)
                throw new InvalidDataException("Compressed RTF CRC mismatch");

            byte[] dict = InitDictionary();
            int wp = INIT_DICT.Length;
            MemoryStream output = new MemoryStream(rawSize);
            int pos = 16;
            while (pos < end)
            {
                int control = data[pos++];
                for (int bit = 0; bit < 8 && pos < end; bit++)
                {
                    if ((control & (1 << bit)) == 0)
                    {
                        byte b = data[pos++];
                        output.WriteByte(b);
                        dict[wp] = b;
                        wp = (wp + 1) % DICT_SIZE;
                        continue;
                    }
                    if (pos + 1 >= end)
                        throw new InvalidDataException("Compressed RTF ends inside a reference");
                    int reference = (data[pos] << 8) | data[pos + 1];
                    pos += 2;
                    int offset = reference >> 4;
                    int length = (reference & 0x0F) + 2;
                    if (offset == wp)
                        return output.ToArray();
                    for (int i = 0; i < length; i++)
                    {
                        byte b = dict[(offset + i) % DICT_SIZE];
                        output.WriteByte(b);
                        dict[wp] = b;
                        wp = (wp + 1) % DICT_SIZE;
                    }
                }
            }
            return output.ToArray();
        }

        /// <summary>
        /// Compresses raw RTF into a complete compressed-RTF blob, taking the longest dictionary
        /// match (the first one found) at every position.
        /// </summary>
        public static byte[] encode(byte[] rawRtf)
        {
            byte[] dict = InitDictionary();
            int wp = INIT_DICT.Length;
            MemoryStream contents = new MemoryStream();
            byte[] run = new byte[1 + 8 * 2];
            int runLength = 1, bit = 0, i = 0;
            run[0] = 0;
            bool done = false;
            while (!done)
            {
                if (i >= rawRtf.Length)
                {
                    // The end is a reference to the current write position.
                    run[0] |= (byte)(1 << bit);
                    run[runLength++] = (byte)(wp >> 4);
                    run[runLength++] = (byte)((wp & 0x0F) << 4);
                    done = true;
                }
                else
                {
                    int bestOffset = 0, bestLength = 0;
                    int maxLength = Math.Min(MAX_MATCH, rawRtf.Length - i);
                    for (int o = 0; o < DICT_SIZE && bestLength < maxLength; o++)
                    {
                        if (o == wp || dict[o] != rawRtf[i])
                            continue;
                        int k = 1;
                        while (k < maxLength)
                        {
                            // A reference may read bytes that it writes itself.
                            int d = (o + k - wp + DICT_SIZE) % DICT_SIZE;
                            byte b = d < k ? rawRtf[i + d] : dict[(o + k) % DICT_SIZE];
                            if (b != rawRtf[i + k])
                                break;
                            k++;
                        }
                        if (k > bestLength)
                        {
                            bestLength = k;
                            bestOffset = o;
                        }
                    }
                    int count;
                    if (bestLength >= 2)
                    {
                        run[0] |= (byte)(1 << bit);
                        run[runLength++] = (byte)(bestOffset >> 4);
                        run[runLength++] = (byte)(((bestOffset & 0x0F) << 4) | (bestLength - 2));
                        count = bestLength;
                    }
                    else
                    {
                        run[runLength++] = rawRtf[i];
                        count = 1;
                    }
                    for (int n = 0; n < count; n++)
                    {
                        dict[wp] = rawRtf[i++];
                        wp = (wp + 1) % DICT_SIZE;
                    }
                }
                if (++bit == 8 || done)
                {
                    contents.Write(run, 0, runLength);
                    run[0] = 0;
                    runLength = 1;
                    bit = 0;
                }
            }

            byte[] body = contents.ToArray();
            byte[] result = new byte[16 + body.Length];
            BitConverter.GetBytes(body.Length + 12).CopyTo(result, 0);
            BitConverter.GetBytes(rawRtf.Length).CopyTo(result, 4);
            BitConverter.GetBytes(COMPRESSED).CopyTo(result, 8);
            BitConverter.GetBytes(Crc(body, 0, body.Length)).CopyTo(result, 12);
            body.CopyTo(result, 16);
            return result;
        }
    }
}
