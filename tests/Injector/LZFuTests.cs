using System;
using System.IO;
using System.Text;
using injector.eswrapper.LZFU;
using Xunit;

namespace Tests.Injector
{
    public class LZFuTests
    {
        // MS-OXRTFCP's example: "{\rtf1\ansi\ansicpg1252\pard hello world}\r\n" compressed.
        static readonly byte[] SpecSample =
        {
            0x2d, 0x00, 0x00, 0x00, 0x2b, 0x00, 0x00, 0x00, 0x4c, 0x5a, 0x46, 0x75, 0xf1, 0xc5, 0xc7, 0xa7,
            0x03, 0x00, 0x0a, 0x00, 0x72, 0x63, 0x70, 0x67, 0x31, 0x32, 0x35, 0x42, 0x32, 0x0a, 0xf3, 0x20,
            0x68, 0x65, 0x6c, 0x09, 0x00, 0x20, 0x62, 0x77, 0x05, 0xb0, 0x6c, 0x64, 0x7d, 0x0a, 0x80, 0x0f,
            0xa0
        };
        const string SpecText = "{\\rtf1\\ansi\\ansicpg1252\\pard hello world}\r\n";

        [Fact]
        public void SpecSampleDecodesAndEncodesToTheSameBytes()
        {
            // Decoding must give the exact spec text, including the trailing CR LF.
            Assert.Equal(SpecText, Encoding.ASCII.GetString(LZFu.decode(SpecSample)));
            // Encoding must give these bytes exactly, header included, not just bytes that decode
            // to the same text.
            Assert.Equal(SpecSample, LZFu.encode(Encoding.ASCII.GetBytes(SpecText)));
        }

        [Fact]
        public void RtfTextSurvivesARoundTrip()
        {
            // Long enough to wrap the 4096-byte dictionary, with runs that overlap their own output.
            var rtf = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\\pard\\plain ");
            // About 10000 bytes wraps the 4096-byte dictionary twice, and the run of a's overlaps
            // its own output.
            for (int i = 0; rtf.Length < 10000; i++)
                rtf.Append("Line ").Append(i).Append(" aaaaaaaaaaaaaaaaaaaaaaaaa \\b bold\\b0 \u00e4\\par\r\n");
            rtf.Append('}');
            // Code page 1252 turns the ä into one byte above 0x7F, so not every byte is ASCII.
            byte[] raw = Encoding.GetEncoding(1252).GetBytes(rtf.ToString());

            byte[] packed = LZFu.encode(raw);

            // The repeated lines must shrink to under half the size.
            Assert.True(packed.Length < raw.Length / 2);
            // The first int is the size after that field, which is the whole blob minus 4 bytes.
            // The second int is the size of the raw text.
            Assert.Equal(packed.Length - 4, BitConverter.ToInt32(packed, 0));
            Assert.Equal(raw.Length, BitConverter.ToInt32(packed, 4));
            Assert.Equal(raw, LZFu.decode(packed));
        }

        [Fact]
        public void StoredRtfIsReturnedAndACorruptBlobIsRefused()
        {
            // The header is 16 bytes and the payload is 5 bytes. 17 is the 21 bytes minus the 4
            // bytes of the size field.
            byte[] stored = new byte[16 + 5];
            BitConverter.GetBytes(17).CopyTo(stored, 0);
            BitConverter.GetBytes(5).CopyTo(stored, 4);
            // With MELA at offset 8, the five bytes at offset 16 come back unchanged.
            Encoding.ASCII.GetBytes("MELA").CopyTo(stored, 8);
            Encoding.ASCII.GetBytes("{rtf}").CopyTo(stored, 16);
            Assert.Equal("{rtf}", Encoding.ASCII.GetString(LZFu.decode(stored)));

            byte[] corrupt = (byte[])SpecSample.Clone();
            // One flipped bit past the header must throw InvalidDataException rather than give
            // wrong text.
            corrupt[20] ^= 1;
            Assert.Throws<InvalidDataException>(() => LZFu.decode(corrupt));
        }
    }
}
