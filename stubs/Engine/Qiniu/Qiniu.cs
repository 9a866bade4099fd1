// Stand-in for the Qiniu cloud-storage SDK: the uploaders read the local file in chunks in the calling thread, report progress
// and answer as the service does (200 with {"hash","key"}, the hash being Qiniu's etag of the content); nothing leaves the machine.
using System;
using System.IO;
using System.Security.Cryptography;
using Qiniu.Http;
using Qiniu.IO.Model;

namespace Qiniu.Common
{
    public enum ZoneID { HUADONG }

    public static class Config
    {
        public static ZoneID Zone { get; private set; }
        public static bool UseHttps { get; private set; }
        public static void SetZone(ZoneID zoneId, bool useHttps) { Zone = zoneId; UseHttps = useHttps; }
    }
}

namespace Qiniu.Http
{
    public class HttpResult
    {
        public int Code { get; set; }
        public string Text { get; set; }
        public string RefText { get; set; }
    }
}

namespace Qiniu.IO.Model
{
    // chunk size in KB
    public enum ChunkUnit { U4096K = 4096 }

    public delegate void UploadProgressHandler(long uploadedBytes, long totalBytes);
}

namespace Qiniu.IO
{
    public class UploadManager
    {
        readonly long putThreshold;
        UploadProgressHandler progress;

        public UploadManager(long putThreshold, bool useHttps) { this.putThreshold = putThreshold; }

        public void SetUploadProgressHandler(UploadProgressHandler handler) { progress = handler; }

        // files over the threshold go up in 4 MB chunks, smaller ones in one piece
        public HttpResult UploadFile(string localFile, string saveKey, string token)
        {
            long size = File.Exists(localFile) ? new FileInfo(localFile).Length : 0;
            return Uploader.Upload(localFile, saveKey, token, size > putThreshold ? Uploader.BlockSize : Math.Max(size, 1), progress);
        }
    }

    public class ResumableUploader
    {
        readonly ChunkUnit chunkUnit;

        public ResumableUploader(bool useHttps, ChunkUnit chunkUnit) { this.chunkUnit = chunkUnit; }

        public HttpResult UploadFile(string localFile, string saveKey, string token, string recordFile, UploadProgressHandler progress)
        {
            return Uploader.Upload(localFile, saveKey, token, (long)chunkUnit * 1024, progress);
        }
    }

    internal static class Uploader
    {
        internal const int BlockSize = 4 * 1024 * 1024;

        internal static HttpResult Upload(string localFile, string saveKey, string token, long chunk, UploadProgressHandler progress)
        {
            if (string.IsNullOrEmpty(localFile) || !File.Exists(localFile))
                return new HttpResult { Code = -1, Text = "", RefText = "file not found: " + localFile };
            if (string.IsNullOrEmpty(token))
                return new HttpResult { Code = 401, Text = "{\"error\":\"bad token\"}", RefText = "bad token" };
            byte[] data = File.ReadAllBytes(localFile);
            for (long sent = Math.Min(chunk, data.Length); ; sent = Math.Min(sent + chunk, data.Length))
            {
                progress?.Invoke(sent, data.Length);
                if (sent >= data.Length) break;
            }
            string hash = Etag(data);
            string key = saveKey ?? hash;
            return new HttpResult { Code = 200, Text = "{\"hash\":\"" + hash + "\",\"key\":\"" + key.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}", RefText = "" };
        }

        // Qiniu's etag: SHA-1 of a file of one 4 MB block (prefix 0x16), or of the blocks' SHA-1s (prefix 0x96), url-safe base64
        static string Etag(byte[] data)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                int blocks = Math.Max(1, (data.Length + BlockSize - 1) / BlockSize);
                byte[] digest;
                byte prefix = 0x16;
                if (blocks == 1) digest = sha1.ComputeHash(data);
                else
                {
                    var all = new MemoryStream();
                    for (int i = 0; i < blocks; i++)
                        all.Write(sha1.ComputeHash(data, i * BlockSize, Math.Min(BlockSize, data.Length - i * BlockSize)), 0, 20);
                    digest = sha1.ComputeHash(all.ToArray());
                    prefix = 0x96;
                }
                byte[] tag = new byte[21];
                tag[0] = prefix;
                Array.Copy(digest, 0, tag, 1, 20);
                return Convert.ToBase64String(tag).Replace('+', '-').Replace('/', '_');
            }
        }
    }
}

namespace Qiniu.JSON
{
    public interface IJsonSerializer
    {
        string Serialize<T>(T obj) where T : new();
    }

    public interface IJsonDeserializer
    {
        bool Deserialize<T>(string str, out T obj) where T : new();
    }

    public static class JsonHelper
    {
        public static IJsonSerializer JsonSerializer { get; set; }
        public static IJsonDeserializer JsonDeserializer { get; set; }
    }
}

namespace Qiniu.Util
{
    internal static class NamespaceAnchor { }
}
