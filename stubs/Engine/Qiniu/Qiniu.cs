// Stand-in for the Qiniu cloud-storage SDK: the uploaders read the local file in chunks in the calling thread, report progress
// and answer as the service does (200 with {"hash","key"}, the hash being Qiniu's etag of the content); nothing leaves the machine.
// A chunked upload reads each block's answer ({"ctx","checksum","offset","host"}) and keeps its record file (the blocks done,
// from which an upload resumes) through the JSON helpers that the app installs (JsonHelper).
using System;
using System.IO;
using System.Security.Cryptography;
using Qiniu.Http;
using Qiniu.IO.Model;
using Qiniu.JSON;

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

    // a block's answer: its context, checksum and the bytes of the file up to its end
    public class ResumeContext
    {
        public string Ctx { get; set; }
        public string Checksum { get; set; }
        public long Offset { get; set; }
        public string Host { get; set; }
    }

    // the record file of a chunked upload: the blocks done so far and their contexts
    public class ResumeInfo
    {
        public long FileSize { get; set; }
        public int BlockIndex { get; set; }
        public int BlockCount { get; set; }
        public string[] Contexts { get; set; }
    }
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
            return Uploader.Upload(localFile, saveKey, token, size > putThreshold ? Uploader.BlockSize : Math.Max(size, 1), progress, size > putThreshold, null);
        }
    }

    public class ResumableUploader
    {
        readonly ChunkUnit chunkUnit;

        public ResumableUploader(bool useHttps, ChunkUnit chunkUnit) { this.chunkUnit = chunkUnit; }

        public HttpResult UploadFile(string localFile, string saveKey, string token, string recordFile, UploadProgressHandler progress)
        {
            return Uploader.Upload(localFile, saveKey, token, (long)chunkUnit * 1024, progress, true, recordFile);
        }
    }

    internal static class Uploader
    {
        internal const int BlockSize = 4 * 1024 * 1024;

        internal static HttpResult Upload(string localFile, string saveKey, string token, long chunk, UploadProgressHandler progress, bool chunked, string recordFile)
        {
            if (string.IsNullOrEmpty(localFile) || !File.Exists(localFile))
                return new HttpResult { Code = -1, Text = "", RefText = "file not found: " + localFile };
            if (string.IsNullOrEmpty(token))
                return new HttpResult { Code = 401, Text = "{\"error\":\"bad token\"}", RefText = "bad token" };
            byte[] data = File.ReadAllBytes(localFile);
            if (chunked) return UploadBlocks(data, saveKey, chunk, progress, recordFile);
            for (long sent = Math.Min(chunk, data.Length); ; sent = Math.Min(sent + chunk, data.Length))
            {
                progress?.Invoke(sent, data.Length);
                if (sent >= data.Length) break;
            }
            return Done(data, saveKey);
        }

        // block by block from where the record file says the upload stopped; each block's answer read, the record kept after it
        static HttpResult UploadBlocks(byte[] data, string saveKey, long chunk, UploadProgressHandler progress, string recordFile)
        {
            int count = (int)Math.Max(1, (data.Length + chunk - 1) / chunk);
            ResumeInfo info = null;
            if (recordFile != null && File.Exists(recordFile) && JsonHelper.JsonDeserializer.Deserialize(File.ReadAllText(recordFile), out info) && info.FileSize != data.Length)
                info = null;
            info ??= new ResumeInfo { FileSize = data.Length, BlockCount = count, Contexts = new string[count] };
            using (SHA1 sha1 = SHA1.Create())
                for (; info.BlockIndex < count; info.BlockIndex++)
                {
                    int start = (int)(info.BlockIndex * chunk), length = (int)Math.Min(chunk, data.Length - start);
                    string sum = Convert.ToBase64String(sha1.ComputeHash(data, start, length));
                    string answer = "{\"ctx\":\"" + sum + ":" + info.BlockIndex + "\",\"checksum\":\"" + sum + "\",\"offset\":" + (start + length) + ",\"host\":\"http://upload.qiniup.com\"}";
                    if (!JsonHelper.JsonDeserializer.Deserialize(answer, out ResumeContext context) || context.Offset != start + length)
                        return new HttpResult { Code = 599, Text = "", RefText = "bad block answer: " + answer };
                    info.Contexts[info.BlockIndex] = context.Ctx;
                    if (recordFile != null) File.WriteAllText(recordFile, JsonHelper.JsonSerializer.Serialize(new ResumeInfo
                        { FileSize = info.FileSize, BlockIndex = info.BlockIndex + 1, BlockCount = count, Contexts = info.Contexts }));
                    progress?.Invoke(context.Offset, data.Length);
                }
            if (recordFile != null) File.Delete(recordFile);
            return Done(data, saveKey);
        }

        static HttpResult Done(byte[] data, string saveKey)
        {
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
