using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace PSARC_GUI.Tests
{
    /// <summary>
    /// Writes small PSARC archives for the tests
    /// </summary>
    static class Psarc
    {
        const int BlockSize = 65536;

        /// <summary>
        /// Writes a PSARC whose entry 0 is the names block, followed by the given files
        /// </summary>
        /// <param name="path">Output filename</param>
        /// <param name="compression">Compression field, "zlib" for a readable archive</param>
        /// <param name="files">Name, bytes, and whether the blocks are zlib streams or stored as they are</param>
        static public void write(string path, string compression, params (string name, byte[] data, bool compress)[] files)
        {
            // entry 0 holds the names, joined by end of line markers
            byte[] names = Encoding.ASCII.GetBytes(string.Join("\n", files.Select(f => f.name)));
            // The names entry has no name of its own and is always zlib compressed.
            var entries = new[] { (name: "", data: names, compress: true) }.Concat(files).ToList();

            // cut each entry into blocks, a full block stored as it is has the zLength 0
            var zLengths = new List<int>();
            var zIndexes = new List<int>();
            var offsets = new List<long>();
            MemoryStream blocks = new MemoryStream();
            foreach (var entry in entries)
            {
                // zIndex is the number of zLengths so far, that is, the index of this entry's
                // first block length.
                zIndexes.Add(zLengths.Count);
                offsets.Add(blocks.Length);
                // Empty data adds no block, so its zIndex equals the next entry's.
                for (int start = 0; start < entry.data.Length; start += BlockSize)
                {
                    int count = Math.Min(BlockSize, entry.data.Length - start);
                    byte[] block = entry.compress ? zlibStream(entry.data, start, count) : entry.data.Skip(start).Take(count).ToArray();
                    // A zLength is 2 bytes and 65536 does not fit, so 0 marks a block of exactly
                    // BlockSize bytes.
                    zLengths.Add(block.Length == BlockSize ? 0 : block.Length);
                    blocks.Write(block, 0, block.Length);
                }
            }

            // header, Table of Contents entries, zLengths, then the blocks
            int tocLength = 32 + 30 * entries.Count + 2 * zLengths.Count;
            using (FileStream output = new FileStream(path, FileMode.Create))
            {
                // This writes the low `bytes` bytes of value, most significant first.
                void put(long value, int bytes)
                {
                    for (int shift = 8 * (bytes - 1); shift >= 0; shift -= 8)
                    {
                        output.WriteByte((byte)(value >> shift));
                    }
                }
                output.Write(Encoding.ASCII.GetBytes("PSAR"), 0, 4);
                put(0x00010004, 4);
                output.Write(Encoding.ASCII.GetBytes(compression), 0, 4);
                put(tocLength, 4);
                put(30, 4);
                put(entries.Count, 4);
                put(BlockSize, 4);
                put(0, 4);
                for (int i = 0; i < entries.Count; i++)
                {
                    output.Write(new byte[16], 0, 16);
                    put(zIndexes[i], 4);
                    put(entries[i].data.Length, 5);
                    // Offsets count from the start of the file, and the blocks come after the
                    // whole Table of Contents.
                    put(tocLength + offsets[i], 5);
                }
                zLengths.ForEach(z => put(z, 2));
                blocks.WriteTo(output);
            }
        }

        /// <summary>
        /// Compresses data into a zlib stream: header, deflate data, Adler-32
        /// </summary>
        static byte[] zlibStream(byte[] data, int start, int count)
        {
            MemoryStream stream = new MemoryStream();
            // 0x78DA = 30938 = 31 × 998, so the zlib header check holds.
            stream.WriteByte(0x78);
            stream.WriteByte(0xDA);
            // leaveOpen keeps stream usable, so the Adler-32 can be appended once disposing
            // flushes the last deflate block.
            using (DeflateStream deflater = new DeflateStream(stream, CompressionMode.Compress, true))
            {
                deflater.Write(data, start, count);
            }
            uint a = 1, b = 0;
            for (int i = start; i < start + count; i++)
            {
                // Adler-32 sums modulo 65521 and is written big-endian after the deflate data.
                a = (a + data[i]) % 65521;
                b = (b + a) % 65521;
            }
            uint adler = (b << 16) | a;
            stream.Write(new[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler }, 0, 4);
            return stream.ToArray();
        }
    }
}
