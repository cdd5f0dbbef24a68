// Stand-in for zlib.net's ZOutputStream (the zlib.net package is not served here).
// Only what ArcAccess calls: each Write holds one whole zlib stream, inflated into the output stream.
using System;
using System.IO;
using System.IO.Compression;

namespace zlib
{
    /// <summary>
    /// The trailing Adler-32 is never checked in this stub, while zlib.net's inflater verifies it.
    /// </summary>
    class ZOutputStream : Stream
    {
        private Stream output;

        /// <summary>
        /// Creates a stream that inflates what is written to it into output
        /// </summary>
        /// <param name="output">Stream to receive the inflated data</param>
        public ZOutputStream(Stream output)
        {
            this.output = output;
        }

        /// <summary>
        /// Inflates one zlib stream into the output
        /// </summary>
        /// <param name="buffer">zlib header, deflate data and checksum</param>
        /// <param name="offset">Start of the zlib stream in buffer</param>
        /// <param name="count">Length of the zlib stream</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // skip the two-byte zlib header, then inflate the deflate data
            using (DeflateStream inflater = new DeflateStream(new MemoryStream(buffer, offset + 2, count - 2), CompressionMode.Decompress))
            {
                inflater.CopyTo(output);
            }
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
