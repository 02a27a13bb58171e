// Stand-in for the Unity.IO.Compression GZip plug-in, plain: hands on to System.IO.Compression.
// Read fills the buffer as far as the data goes (the game reads its whole text in one call).
using System.IO;

namespace Unity.IO.Compression
{
    public enum CompressionMode { Decompress, Compress }

    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode) : this(stream, mode, false) { }

        public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen)
            : base(stream, mode == CompressionMode.Compress
                ? System.IO.Compression.CompressionMode.Compress
                : System.IO.Compression.CompressionMode.Decompress, leaveOpen) { }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int total = 0, read;
            while (total < count && (read = base.Read(buffer, offset + total, count - total)) > 0)
                total += read;
            return total;
        }
    }
}
