// Stand-in for the Unity engine: the image file reading (sizes) and writing (PNG, baseline JPEG) behind Texture2D.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Reads the size of PNG and JPEG files and writes pixels as PNG or baseline JPEG.
    /// Pixels are given bottom row first, as textures hold them; files are written top row first.
    /// </summary>
    internal static class ImageCodec
    {
        private static readonly uint[] CrcTable = BuildCrcTable();

        private static readonly int[] ZigZag =
        {
            0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5,
            12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
            35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51,
            58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63
        };

        // Example quantisation and Huffman tables of the JPEG standard (ITU T.81, annex K).
        private static readonly int[] LuminanceQuantisation =
        {
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55,
            14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92,
            49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99
        };

        private static readonly int[] ChrominanceQuantisation =
        {
            17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99,
            24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99
        };

        private static readonly byte[] LuminanceDcBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        private static readonly byte[] ChrominanceDcBits = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
        private static readonly byte[] DcValues = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        private static readonly byte[] LuminanceAcBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
        private static readonly byte[] ChrominanceAcBits = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };

        private static readonly byte[] LuminanceAcValues =
        {
            0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07,
            0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08, 0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0,
            0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
            0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49,
            0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69,
            0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
            0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7,
            0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5,
            0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
            0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
            0xf9, 0xfa
        };

        private static readonly byte[] ChrominanceAcValues =
        {
            0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71,
            0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91, 0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0,
            0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
            0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48,
            0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68,
            0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
            0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5,
            0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3,
            0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
            0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
            0xf9, 0xfa
        };

        /// <summary>
        /// Reads the pixel size of a PNG or JPEG file from its header.
        /// </summary>
        public static bool ReadSize(byte[] data, out int width, out int height, out bool hasAlpha)
        {
            width = 0;
            height = 0;
            hasAlpha = false;
            if (data == null || data.Length < 24)
            {
                return false;
            }
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = ReadBigEndian(data, 16);
                height = ReadBigEndian(data, 20);
                int colourType = data[25];
                hasAlpha = colourType == 4 || colourType == 6 || FindPngChunk(data, "tRNS");
                return width > 0 && height > 0;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int position = 2;
                while (position + 9 < data.Length)
                {
                    if (data[position] != 0xFF)
                    {
                        position++;
                        continue;
                    }
                    int marker = data[position + 1];
                    // Start-of-frame markers C0..CF, but C4 (Huffman), C8 and CC (arithmetic tables).
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (data[position + 5] << 8) | data[position + 6];
                        width = (data[position + 7] << 8) | data[position + 8];
                        return width > 0 && height > 0;
                    }
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0xFF)
                    {
                        position += marker == 0xFF ? 1 : 2;
                        continue;
                    }
                    position += 2 + ((data[position + 2] << 8) | data[position + 3]);
                }
            }
            return false;
        }

        /// <summary>
        /// Writes 8-bit RGBA pixels as a PNG file.
        /// </summary>
        public static byte[] EncodePng(int width, int height, Color[] pixels)
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + width * 4];
                for (int y = height - 1; y >= 0; y--)
                {
                    row[0] = 0;
                    for (int x = 0; x < width; x++)
                    {
                        Color colour = pixels[y * width + x];
                        row[1 + x * 4] = ToByte(colour.r);
                        row[2 + x * 4] = ToByte(colour.g);
                        row[3 + x * 4] = ToByte(colour.b);
                        row[4 + x * 4] = ToByte(colour.a);
                    }
                    zlib.Write(row, 0, row.Length);
                }
            }

            MemoryStream file = new MemoryStream();
            file.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            WritePngChunk(file, "IHDR", header);
            WritePngChunk(file, "IDAT", raw.ToArray());
            WritePngChunk(file, "IEND", new byte[0]);
            return file.ToArray();
        }

        /// <summary>
        /// Writes pixels as a baseline JPEG file (YCbCr, no subsampling, the standard's example
        /// tables scaled to the quality).
        /// </summary>
        public static byte[] EncodeJpeg(int width, int height, Color[] pixels, int quality)
        {
            quality = Math.Max(1, Math.Min(100, quality));
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            int[] luminanceTable = ScaleTable(LuminanceQuantisation, scale);
            int[] chrominanceTable = ScaleTable(ChrominanceQuantisation, scale);

            MemoryStream file = new MemoryStream();
            WriteMarker(file, 0xD8);
            WriteSegment(file, 0xE0, new byte[] { (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });

            byte[] quantisation = new byte[130];
            quantisation[0] = 0;
            quantisation[65] = 1;
            for (int i = 0; i < 64; i++)
            {
                quantisation[1 + i] = (byte)luminanceTable[ZigZag[i]];
                quantisation[66 + i] = (byte)chrominanceTable[ZigZag[i]];
            }
            WriteSegment(file, 0xDB, quantisation);

            WriteSegment(file, 0xC0, new byte[]
            {
                8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 3,
                1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1
            });

            MemoryStream huffman = new MemoryStream();
            WriteHuffmanTable(huffman, 0x00, LuminanceDcBits, DcValues);
            WriteHuffmanTable(huffman, 0x10, LuminanceAcBits, LuminanceAcValues);
            WriteHuffmanTable(huffman, 0x01, ChrominanceDcBits, DcValues);
            WriteHuffmanTable(huffman, 0x11, ChrominanceAcBits, ChrominanceAcValues);
            WriteSegment(file, 0xC4, huffman.ToArray());

            WriteSegment(file, 0xDA, new byte[] { 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 });

            HuffmanCode[] luminanceDc = BuildCodes(LuminanceDcBits, DcValues);
            HuffmanCode[] luminanceAc = BuildCodes(LuminanceAcBits, LuminanceAcValues);
            HuffmanCode[] chrominanceDc = BuildCodes(ChrominanceDcBits, DcValues);
            HuffmanCode[] chrominanceAc = BuildCodes(ChrominanceAcBits, ChrominanceAcValues);

            BitWriter bits = new BitWriter(file);
            float[] luminance = new float[64];
            float[] blue = new float[64];
            float[] red = new float[64];
            int previousLuminance = 0;
            int previousBlue = 0;
            int previousRed = 0;
            for (int blockY = 0; blockY < height; blockY += 8)
            {
                for (int blockX = 0; blockX < width; blockX += 8)
                {
                    for (int i = 0; i < 64; i++)
                    {
                        int x = Math.Min(width - 1, blockX + (i & 7));
                        int row = Math.Min(height - 1, blockY + (i >> 3));
                        Color colour = pixels[(height - 1 - row) * width + x];
                        float r = ToByte(colour.r);
                        float g = ToByte(colour.g);
                        float b = ToByte(colour.b);
                        luminance[i] = 0.299f * r + 0.587f * g + 0.114f * b - 128f;
                        blue[i] = -0.168736f * r - 0.331264f * g + 0.5f * b;
                        red[i] = 0.5f * r - 0.418688f * g - 0.081312f * b;
                    }
                    previousLuminance = EncodeBlock(bits, luminance, luminanceTable, previousLuminance, luminanceDc, luminanceAc);
                    previousBlue = EncodeBlock(bits, blue, chrominanceTable, previousBlue, chrominanceDc, chrominanceAc);
                    previousRed = EncodeBlock(bits, red, chrominanceTable, previousRed, chrominanceDc, chrominanceAc);
                }
            }
            bits.Flush();
            WriteMarker(file, 0xD9);
            return file.ToArray();
        }

        private struct HuffmanCode
        {
            public int Code;
            public int Length;
        }

        /// <summary>
        /// Writes the bits of the entropy-coded data, stuffing a zero after each 0xFF byte.
        /// </summary>
        private sealed class BitWriter
        {
            private readonly Stream _stream;
            private int _buffer;
            private int _count;

            public BitWriter(Stream stream)
            {
                _stream = stream;
            }

            public void Write(int value, int length)
            {
                for (int i = length - 1; i >= 0; i--)
                {
                    _buffer = (_buffer << 1) | ((value >> i) & 1);
                    _count++;
                    if (_count == 8)
                    {
                        _stream.WriteByte((byte)_buffer);
                        if (_buffer == 0xFF)
                        {
                            _stream.WriteByte(0);
                        }
                        _buffer = 0;
                        _count = 0;
                    }
                }
            }

            public void Flush()
            {
                while (_count != 0)
                {
                    Write(1, 1);
                }
            }
        }

        private static int EncodeBlock(BitWriter bits, float[] block, int[] table, int previousDc, HuffmanCode[] dcCodes, HuffmanCode[] acCodes)
        {
            float[] coefficients = ForwardDct(block);
            int[] quantised = new int[64];
            for (int i = 0; i < 64; i++)
            {
                int natural = ZigZag[i];
                quantised[i] = (int)Math.Round(coefficients[natural] / table[natural]);
            }

            int difference = quantised[0] - previousDc;
            int category = BitLength(difference);
            bits.Write(dcCodes[category].Code, dcCodes[category].Length);
            WriteAmplitude(bits, difference, category);

            int run = 0;
            for (int i = 1; i < 64; i++)
            {
                if (quantised[i] == 0)
                {
                    run++;
                    continue;
                }
                while (run > 15)
                {
                    bits.Write(acCodes[0xF0].Code, acCodes[0xF0].Length);
                    run -= 16;
                }
                category = BitLength(quantised[i]);
                int symbol = (run << 4) | category;
                bits.Write(acCodes[symbol].Code, acCodes[symbol].Length);
                WriteAmplitude(bits, quantised[i], category);
                run = 0;
            }
            if (run > 0)
            {
                bits.Write(acCodes[0].Code, acCodes[0].Length);
            }
            return quantised[0];
        }

        private static float[] ForwardDct(float[] block)
        {
            float[] rows = new float[64];
            float[] result = new float[64];
            for (int y = 0; y < 8; y++)
            {
                for (int u = 0; u < 8; u++)
                {
                    float sum = 0f;
                    for (int x = 0; x < 8; x++)
                    {
                        sum += block[y * 8 + x] * (float)Math.Cos((2 * x + 1) * u * Math.PI / 16);
                    }
                    rows[y * 8 + u] = sum * (u == 0 ? (float)Math.Sqrt(0.125) : 0.5f);
                }
            }
            for (int u = 0; u < 8; u++)
            {
                for (int v = 0; v < 8; v++)
                {
                    float sum = 0f;
                    for (int y = 0; y < 8; y++)
                    {
                        sum += rows[y * 8 + u] * (float)Math.Cos((2 * y + 1) * v * Math.PI / 16);
                    }
                    result[v * 8 + u] = sum * (v == 0 ? (float)Math.Sqrt(0.125) : 0.5f);
                }
            }
            return result;
        }

        private static void WriteAmplitude(BitWriter bits, int value, int category)
        {
            if (category == 0)
            {
                return;
            }
            bits.Write(value < 0 ? value + (1 << category) - 1 : value, category);
        }

        private static int BitLength(int value)
        {
            value = Math.Abs(value);
            int length = 0;
            while (value > 0)
            {
                length++;
                value >>= 1;
            }
            return length;
        }

        private static HuffmanCode[] BuildCodes(byte[] bitCounts, byte[] values)
        {
            HuffmanCode[] codes = new HuffmanCode[256];
            int code = 0;
            int index = 0;
            for (int length = 1; length <= 16; length++)
            {
                for (int i = 0; i < bitCounts[length - 1]; i++)
                {
                    codes[values[index++]] = new HuffmanCode { Code = code, Length = length };
                    code++;
                }
                code <<= 1;
            }
            return codes;
        }

        private static int[] ScaleTable(int[] table, int scale)
        {
            int[] scaled = new int[64];
            for (int i = 0; i < 64; i++)
            {
                scaled[i] = Math.Max(1, Math.Min(255, (table[i] * scale + 50) / 100));
            }
            return scaled;
        }

        private static void WriteHuffmanTable(Stream stream, int classAndId, byte[] bitCounts, byte[] values)
        {
            stream.WriteByte((byte)classAndId);
            stream.Write(bitCounts, 0, bitCounts.Length);
            stream.Write(values, 0, values.Length);
        }

        private static void WriteMarker(Stream stream, int marker)
        {
            stream.WriteByte(0xFF);
            stream.WriteByte((byte)marker);
        }

        private static void WriteSegment(Stream stream, int marker, byte[] content)
        {
            WriteMarker(stream, marker);
            int length = content.Length + 2;
            stream.WriteByte((byte)(length >> 8));
            stream.WriteByte((byte)length);
            stream.Write(content, 0, content.Length);
        }

        private static void WritePngChunk(Stream stream, string type, byte[] content)
        {
            byte[] length = new byte[4];
            WriteBigEndian(length, 0, content.Length);
            stream.Write(length, 0, 4);
            byte[] typeAndContent = new byte[4 + content.Length];
            for (int i = 0; i < 4; i++)
            {
                typeAndContent[i] = (byte)type[i];
            }
            Array.Copy(content, 0, typeAndContent, 4, content.Length);
            stream.Write(typeAndContent, 0, typeAndContent.Length);
            byte[] crc = new byte[4];
            WriteBigEndian(crc, 0, (int)Crc32(typeAndContent));
            stream.Write(crc, 0, 4);
        }

        private static bool FindPngChunk(byte[] data, string type)
        {
            int position = 8;
            while (position + 8 <= data.Length)
            {
                int length = ReadBigEndian(data, position);
                if (data[position + 4] == type[0] && data[position + 5] == type[1] && data[position + 6] == type[2] && data[position + 7] == type[3])
                {
                    return true;
                }
                if (length < 0 || length > data.Length)
                {
                    return false;
                }
                position += 12 + length;
            }
            return false;
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte value in data)
            {
                crc = CrcTable[(crc ^ value) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFF;
        }

        private static uint[] BuildCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255f);
        }

        private static int ReadBigEndian(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }

        private static void WriteBigEndian(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }
    }
}
