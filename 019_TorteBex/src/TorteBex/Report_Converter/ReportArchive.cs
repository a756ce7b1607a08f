/*
 * Stores a ReportModel as gzip-compressed UTF-8 JSON in a caller's stream and reads it back. Both
 * directions use a Json.NET serializer with default settings, so Decompress expects exactly what
 * Compress wrote.
 */
using Infrastructure.Common.Models;
using Newtonsoft.Json;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace TorteBex.ReportConverter
{
    public static class ReportArchive
    {
        public static void Compress(ReportModel pReport, Stream pTarget, CompressionLevel pCompressionLevel = CompressionLevel.Fastest)
        {
            // leaveOpen true keeps pTarget usable after the gzip stream is disposed. The nested
            // disposals flush the JSON and text writers before the gzip stream is closed.
            using (var tGZip = new GZipStream(pTarget, pCompressionLevel, true))
            {
                // UTF8Encoding(false) writes no byte order mark.
                using (var tStreamWriter = new StreamWriter(tGZip, new UTF8Encoding(false)))
                {
                    using (var tJsonWriter = new JsonTextWriter(tStreamWriter))
                    {
                        var tJsonSerializer = new JsonSerializer();
                        tJsonSerializer.Serialize(tJsonWriter, pReport);
                    }
                }
            }
        }

        public static ReportModel Decompress(Stream pSource)
        {
            // The source stream also stays open; the caller keeps ownership of it and of its
            // position.
            using (var tGZip = new GZipStream(pSource, CompressionMode.Decompress, true))
            {
                using (var tStreamReader = new StreamReader(tGZip, Encoding.UTF8))
                {
                    using (var tJsonReader = new JsonTextReader(tStreamReader))
                    {
                        var tJsonSerializer = new JsonSerializer();
                        var tResult = tJsonSerializer.Deserialize<ReportModel>(tJsonReader);
                        return tResult;
                    }
                }
            }
        }
    }
}
