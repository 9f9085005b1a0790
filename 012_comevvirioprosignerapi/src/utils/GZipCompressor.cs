/*
 * Compresses and decompresses whole byte arrays with gzip, entirely in memory.
 */
using System.IO;
using System.IO.Compression;

namespace com.evvirio.prosigner.api.utils
{
    /// <summary>
    /// Plain gzip of the file buffers that signfile sends and returns.
    /// </summary>
    public static class GZipCompressor
    {
        public static byte[] Compress(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            // The gzip stream must be disposed before ToArray so its last block and trailer reach
            // output; ToArray still works on the closed MemoryStream.
            using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
                gzip.Write(data, 0, data.Length);
            return output.ToArray();
        }

        public static byte[] Decompress(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                gzip.CopyTo(output);
            return output.ToArray();
        }
    }
}
