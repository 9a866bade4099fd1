/*
 * Downloads one lesson at a time, one file after another. DownloadLessonData builds matching lists
 * of URLs and target paths, skipping empty URLs, files already on disk and duplicate paths;
 * DownloadNext then starts one APIRequest per file into a .tmp path. OnFileComplete moves the temp
 * file into place, adds its size, advances index and starts the next; after the last file the
 * lesson is recorded in downloaded.json and listeners get complete set to true. request holds the
 * one live request, and callbacks from any other request are ignored, which is how Cancel discards
 * results that arrive late.
 */
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

/// <summary>
/// 课程下载：一次下载一个课时的缺失文件到沙盒 lessons/&lt;id&gt;/，报告进度，可取消
/// </summary>
public class LessonDownloadManager : Singleton<LessonDownloadManager>
{
    // complete 为 true 表示下载完成；complete 为 false 且 progress < 0 表示取消或失败
    public delegate void DownloadProgressHandler(bool complete, float progress);
    public event DownloadProgressHandler onDownloadProgress;

    public bool isDownloading { get; private set; }
    public string lessonId { get; private set; }
    public string lessonName { get; private set; }
    public int allSize { get; private set; }        // 已下载字节数
    public float allProgress { get; private set; }  // 0-1

    /// <summary>
    /// urls and savePaths share indices; entry i of one belongs to entry i of the other.
    /// </summary>
    readonly List<string> urls = new List<string>();
    readonly List<string> savePaths = new List<string>();
    /// <summary>
    /// Position of the file in progress, which also equals the number of files finished.
    /// </summary>
    int index;
    APIRequest request;

    static string RecordPath
    {
        get { return Application.persistentDataPath + "/lessons/downloaded.json"; }
    }

    /// <summary>
    /// 下载课时：{id, name, cover_url, files:[{url, type}]}，已存在的文件跳过
    /// </summary>
    public void DownloadLessonData(JsonData lesson)
    {
        // A second call while busy is ignored, not queued.
        if (isDownloading)
            return;
        lessonId = lesson["id"].ToString();
        lessonName = lesson["name"].ToString();
        urls.Clear();
        savePaths.Clear();
        JsonData files = lesson["files"];
        // If files is not an array, both lists stay empty and DownloadNext completes at once,
        // recording the lesson with size 0.
        for (int i = 0; files != null && files.IsArray && i < files.Count; i++)
        {
            string url = files[i]["url"].ToString();
            // The last argument tells the path helper whether this file is a video.
            string path = Util.URLtoLessonPath(url, lessonId, (int)files[i]["type"] == (int)DownloadFileType.Video);
            // Contains guards against two entries that would write the same target.
            if (string.IsNullOrEmpty(url) || File.Exists(path) || savePaths.Contains(path))
                continue;
            urls.Add(url);
            savePaths.Add(path);
        }
        // The lesson folder must exist before the first temp file is written into it.
        Util.CreateLessonPath(lessonId);
        index = 0;
        allSize = 0;
        allProgress = 0f;
        isDownloading = true;
        DownloadNext();
    }

    public void Cancel()
    {
        if (!isDownloading)
            return;
        isDownloading = false;
        // request is cleared before Cancel, so any callback the cancelled request still delivers
        // fails the apiRequest check in the handlers.
        APIRequest current = request;
        request = null;
        if (current != null)
            current.Cancel();
        // Progress -1 with complete false tells listeners the download stopped.
        Notify(false, -1f);
    }

    /// <summary>
    /// 登记已下载到本地的课时及其大小
    /// </summary>
    public void addLessonDownLoadData(string id, string name, long size)
    {
        // Read, modify and write of the whole record; an existing entry for the same id is
        // overwritten, and size is stored as a string.
        JsonData record = File.Exists(RecordPath) ? JsonMapper.ToObject(File.ReadAllText(RecordPath)) : new JsonData();
        JsonData item = new JsonData();
        item["name"] = name ?? string.Empty;
        item["size"] = size.ToString();
        record[id] = item;
        // Creates the lessons folder if the record is the first thing written there.
        Directory.CreateDirectory(Path.GetDirectoryName(RecordPath));
        File.WriteAllText(RecordPath, record.ToJson());
    }

    void DownloadNext()
    {
        if (index >= urls.Count)
        {
            isDownloading = false;
            request = null;
            allProgress = 1f;
            addLessonDownLoadData(lessonId, lessonName, allSize);
            Notify(true, 1f);
            return;
        }
        request = APIRequest.Create(string.Empty);
        // Writing to .tmp first means a cut-off file never sits at the final path, where the
        // File.Exists skip would take it for complete.
        request.DownloadFile(urls[index], savePaths[index] + ".tmp", OnFileProgress, OnFileComplete, true);
    }

    void OnFileProgress(APIRequest apiRequest, float progress)
    {
        if (apiRequest != request)
            return;
        // Example: 4 files, index 1 and the current file half done give (1 + 0.5) / 4 = 0.375.
        allProgress = (index + progress) / urls.Count;
        Notify(false, allProgress);
    }

    void OnFileComplete(APIRequest apiRequest, bool isSuccess, int code, string tmpPath)
    {
        if (apiRequest != request)
        {
            // A stale request's temp file is deleted so it is not left on disk.
            if (File.Exists(tmpPath))
                File.Delete(tmpPath);
            return;
        }
        if (!isSuccess)
        {
            Debug.Log(string.Format("课程文件下载失败-{0}-{1}", code, apiRequest.url));
            Singleton<Tipsmanager>.Instance.ShowTips(TipType.none, null, "文件下载失败：" + code);
            if (File.Exists(tmpPath))
                File.Delete(tmpPath);
            // Files already moved into place stay, so a later call skips them through the
            // File.Exists check.
            isDownloading = false;
            request = null;
            Notify(false, -1f);
            return;
        }
        string path = savePaths[index];
        // File.Move throws when the destination exists, so an old copy is removed first.
        if (File.Exists(path))
            File.Delete(path);
        File.Move(tmpPath, path);
        allSize += (int)new FileInfo(path).Length;
        index++;
        // Example: 2 of 4 files done gives 0.5.
        allProgress = (float)index / urls.Count;
        Notify(false, allProgress);
        // Each completion starts the next file, so the chain runs until the list ends, a file
        // fails or Cancel clears request.
        DownloadNext();
    }

    void Notify(bool complete, float progress)
    {
        if (onDownloadProgress != null)
            onDownloadProgress(complete, progress);
    }
}
