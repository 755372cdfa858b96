/*
 * Turns text into GZip-compressed UTF-8 bytes encoded as Base64, and back again, so
 * Decompress(Compress(s)) returns s.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Infra.Service
{
    public class GZipBase64Compressor
    {
        public string Compress(string text)
        {
            var output = new MemoryStream();
            // The GZip stream must be disposed before ToArray so that its final block and trailer
            // reach output; ToArray still works after the dispose closes the MemoryStream.
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                gzip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }

        public string Decompress(string base64)
        {
            // Invalid Base64 throws FormatException, and bytes that are not GZip throw when they
            // are read.
            using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
