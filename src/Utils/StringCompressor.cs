/*
 * Compression turns the text into UTF-8 bytes, gzips them into a memory stream and returns base64;
 * decompression reverses each step. The GZip stream must be disposed before ToArray, because it
 * writes its final block then.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Utils
{
    /// <summary>
    /// The save files' format: the text as UTF-8, compressed with GZip, written as base64.
    /// </summary>
    public static class StringCompressor
    {
        public static string CompressToBase64(string text)
        {
            // Null text compresses the same as empty text.
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            using (var output = new MemoryStream())
            {
                // leaveOpen true keeps the memory stream usable after the GZip stream closes, so
                // ToArray can still read it.
                using (var gzip = new GZipStream(output, CompressionMode.Compress, true))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string DecompressFromBase64(string compressed)
        {
            // Surrounding whitespace and line breaks are trimmed first; anything else that is not
            // base64 throws FormatException.
            var bytes = Convert.FromBase64String(compressed.Trim());
            using (var input = new MemoryStream(bytes))
            using (var gzip = new GZipStream(input, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
