/*
 * Prepares the app's asset bundles at startup: it copies the bundles listed in a packaged index
 * file into a local extract directory, can download newer or changed bundles from a server, and
 * then passes the bundle names to the resource and Lua managers. Init sends a server info request
 * and, in bundle mode, either reuses an existing extract or starts a fresh one. The request and
 * the extraction run at the same time, and whichever of them finishes with both the
 * extractFinished flag set and the server data stored in ApplicationData moves on to
 * updateAssetBundle or OnInitialize. Downloads run one file at a time, sharing curDownloadIndex
 * and retryTime. A flag file records which bundle version is on disk, and results are reported
 * through the callbacks given to Init.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using BestHTTP;
using System;
using System.Collections.Generic;
using SimpleJSON;

public class AssetBundleManager : UnitySingleton<AssetBundleManager>
{
    //测试从服务器获取AssetBundle文件
    private const string localAbsUrlPrefix = "http://localhost:8080/abs/";
    private const string testServer = "http://192.168.1.134:22222/";
    /// <summary>
    /// Index entries whose file name starts with this prefix are sent to the Lua manager by
    /// InitBundlePath; all other entries go to the resource manager.
    /// </summary>
    private const string luaPathprefix = "lua/";
    private const string AssetBundleDirName = "AssetBundles";

    public delegate void DoCompleteCallback(bool isSuccess);

    public delegate void DoProgressCallback(float progress, string desc);

	/// <summary>
	/// The codes used here are -1 when the extracted file list is empty, 0 for failures of the
	/// server request, download or hash check, and 1 when checkUpdate finds no server version after
	/// a server error.
	/// </summary>
	public delegate void ErrCallback(int err, string desc);

    private DoCompleteCallback completeCallback;
    private DoProgressCallback progressCallback;
	private ErrCallback errCallback;
    private System.Action updateCallback;

    /// <summary>
    /// Both lists are filled by InitBundlePath from the current index file and are cleared on each
    /// call.
    /// </summary>
    private List<string> luaBundleNameList = new List<string>();
    private List<string> resBundleNameList = new List<string>();
    /// <summary>
    /// Filled by IEInitDownloadResourceList with only the entries that are missing locally or whose
    /// hash differs, and walked in order using curDownloadIndex.
    /// </summary>
    private List<DownloadFileInfo> allNeedDownLoadList = new List<DownloadFileInfo>();
    /// <summary>
    /// Maps a resource name to a bundle name, loaded from the ".map" file by InitBundleMap.
    /// </summary>
    private Dictionary<string, string> bundleResMap = new Dictionary<string, string>();

    /// <summary>
    /// One counter shared by the info request, the index download and the bundle downloads. Each
    /// success resets it to 0, failures one to three retry, and the fourth failure in a row reports
    /// an error.
    /// </summary>
    private int retryTime;
    /// <summary>
    /// packageVersion is the version shipped in the app, localVersion is the version of the files
    /// on disk, and serverVersion is the version the server offers. Each index and map file name is
    /// built from one of these.
    /// </summary>
    private string packageVersion = AppCfg.AppVersion;
    private string localVersion = AppCfg.AppVersion;
    private string serverVersion = AppCfg.AppVersion;
    /// <summary>
    /// The first line of this file holds localVersion. It is deleted before an extraction starts
    /// and rewritten only after the extraction or download has completed.
    /// </summary>
    private string localFlagPath = string.Empty;
    private string indexFileUrl = string.Empty;
    private string mapFileUrl = string.Empty;
    private string assetBundlePrefix = localAbsUrlPrefix;
    private string localIndexFilePath = string.Empty;
    private string localMapFilePath = string.Empty;

    private int curDownloadIndex;// 将要下载的AssetBundle索引
    private float progress;
    /// <summary>
    /// Both sizes are reset to zero in IEInitDownloadResourceList before any download progress is
    /// reported.
    /// </summary>
    private float alreadyDownlodedFileSize = 1;
    private float allNeedDownloadFileSize;
    /// <summary>
    /// When true, checkUpdate uses fixed local values instead of the server data in
    /// ApplicationData.
    /// </summary>
    private bool isLocalTest;
    /// <summary>
    /// Set once the local extract is known to be complete. The server info callback starts the
    /// update only if this is already true; otherwise the end of the extraction calls checkUpdate
    /// itself.
    /// </summary>
    private bool extractFinished;
    private bool extractErr;
    /// <summary>
    /// Set when the server request or a download has finally failed, so that checkUpdate reports an
    /// error instead of waiting silently for server data.
    /// </summary>
    private bool serverErr;
    private bool is_open_update_ab = true;
    private InitMode assetInitMode;

    /// <summary>
    /// Only bundle file downloads are stored here, so Cancel affects only those downloads.
    /// </summary>
    private APIRequest curAPIRequest;
	//-------------------------------------------

    public void Init(DoCompleteCallback completeCbk, DoProgressCallback progressCbk,ErrCallback errCbk,System.Action upCbk, InitMode initMode = InitMode.UpdateAsset)
    {


		errCallback = errCbk;
        updateCallback = upCbk;
        completeCallback = completeCbk;
        progressCallback = progressCbk;
        // The flag file path must be set before the extraction check, which reads it.
        localFlagPath = UtilTools.assetBundleFlagFilePath;
        assetInitMode = initMode;
        DontDestroyOnLoad(gameObject);
        // The info request is sent before extraction begins, so its callback can run either before
        // or after the extraction ends.
        getAssetBundleInfo(initMode);

        // In non-bundle mode, initialization completes at once, without waiting for the server
        // request.
        if ( AppCfg.BundleMode )
        {
            // UpdateAsset mode may reuse an existing extract. Any other mode always re-extracts
            // and then initializes from the packaged version without checking the server.
            if (InitMode.UpdateAsset == assetInitMode)
            {
                checkExtractResource();
            }
            else
            {
                extractResource();
            }
        } else
        {
            initFinish();
        }
    }

    /// <summary>
    /// 清除AssetBundle
    /// </summary>
    public void clearAssetBundle()
    {
        string bundleDir = UtilTools.AssetBundleLocalExtractPath;

        // 清除之前解压到本地的AssetBundle文件
        if (Directory.Exists(bundleDir))
        {
            // Deletes recursively, including subfolders, and then recreates the directory empty.
            Directory.Delete(bundleDir, true);
        }

        Directory.CreateDirectory(bundleDir);
    }

    /// <summary>
    /// 取消当前请求/下载
    /// </summary>
    public void Cancel()
    {
        // Does nothing if no bundle download has been started yet.
        if (curAPIRequest != null)
        {
            curAPIRequest.Cancel();
        }
    }

    /// <summary>
    /// 是否需要本地AssetBundle Extract，打包复制到本地沙盒
    /// </summary>
    ///<param name="initmode"></param>
    /// <returns></returns>
    private bool getNeedUpdateFromServer(InitMode initmode, bool isAbUpdateOpen)
    {
        bool bRet = false;

        // Returns true only when bundle mode is on, the mode is UpdateAsset and the update switch
        // is open.
        if (AppCfg.BundleMode && initmode == InitMode.UpdateAsset && isAbUpdateOpen)
        {
            bRet = true;
        }

        return bRet;
    }

    /// <summary>
    /// 检查是否需要本地解压，并更新AssetBundle
    /// </summary>
    private void checkExtractResource()
    {
        // 是否需要进行本地AssetBundle Extract操作
        string md5FileDst = string.Empty;

        // 是否需要解压
        bool bNeedExtractLocalFile = true;

        if (File.Exists(localFlagPath))
        {
            // Only the first line is read, as the version of the files on disk.
            string[] localVerFiles = File.ReadAllLines(localFlagPath);

            // 本地解压目录
            if (localVerFiles != null && localVerFiles.Length > 0)
            {
                localVersion = localVerFiles[0];
            }
            // The index checked for completeness is the one named after the version found on disk,
            // not after packageVersion.
            md5FileDst = UtilTools.AssetBundleLocalExtractPath + "files" + localVersion + ".md5";


            // 本地版本高于（或等于）打包版本 && 本地解压目录文件完整
            if (UtilTools.compareVersion(localVersion, packageVersion) >= 0 && checkAllFilesExists(md5FileDst))
            {
                bNeedExtractLocalFile = false;
            }
        }

        if (!bNeedExtractLocalFile)
        {
            extractFinished = true;

            // checkUpdate proceeds only if the server data has already arrived; otherwise the info
            // callback starts the update later.
            checkUpdate();
        }
        else
        {
            StartCoroutine(IEExtractResource(InitMode.UpdateAsset));
        }
    }

    /// <summary>
    /// 检查目录是否完整
    /// </summary>
    /// <returns></returns>
    bool checkAllFilesExists(string md5FilePath)
    {
        int cout = 0;
        bool bRet = true;

        // A missing index counts as an incomplete extract.
        if (!File.Exists(md5FilePath))
            return false;

        string[] files = File.ReadAllLines(md5FilePath);
        cout = files.Length;

        string[] array;
        for (int i = 0; i < cout; i++)
        {
            string lineStr = files[i];

            if (string.IsNullOrEmpty(lineStr))
                continue;

            array = lineStr.Split('|');

            // Lines without a '|' separator are skipped, not treated as missing files.
            if (array == null || array.Length < 2)
                continue;

            string fileName = array[0];
            string dstPath = UtilTools.AssetBundleLocalExtractPath + "/" + fileName;

            // Stops at the first missing file. Only existence is checked here, not the hashes.
            if (!File.Exists(dstPath))
            {
                bRet = false;
                break;
            }
        }

        return bRet;
    }

    /// <summary>
    /// 检查AssetBundle更新
    /// </summary>
    private void checkUpdate()
    {
        if (isLocalTest)
        {
            serverVersion = "2.0.0.2";
            assetBundlePrefix = localAbsUrlPrefix;

            indexFileUrl = "http://localhost:8080/abs/" + "files" + serverVersion + ".md5";

            updateAssetBundle();
        }
        else
        {
            // Reads the values that the info callback stored. If that callback has not run yet,
            // the version is empty and this method only logs.
            serverVersion = Singleton<ApplicationData>.Instance.new_asset_bundle_ver;

            indexFileUrl = Singleton<ApplicationData>.Instance.index_file_url;
            assetBundlePrefix = Singleton<ApplicationData>.Instance.assetbundle_url_prefix;

            if (!string.IsNullOrEmpty(serverVersion))
            {
                // With updates switched off by the server, the files already on disk are used as
                // they are.
                if (Singleton<ApplicationData>.Instance.is_open_update)
                {
                    updateAssetBundle();
                }
                else
                {
                    OnInitialize();
                }
            }
            else //没有拿到版本号ab
            {
                // After a final server failure, this is the point where the caller is told.
                // Otherwise the pending info callback continues the flow.
                if (serverErr)
                {
                    errCallback(1, "获取更新失败...");
                }
                Debug.Log("have not get asset info________________");
            }
        }
    }

    private void OnInitialize()
    {
        // localVersion is packageVersion after an extraction and serverVersion after a completed
        // download, so these names point at the files that are actually on disk.
        localIndexFilePath = UtilTools.AssetBundleLocalExtractPath + "files" + localVersion + ".md5";
        localMapFilePath = UtilTools.AssetBundleLocalExtractPath + "files" + localVersion + ".map";
        // The index must be parsed before the managers are initialized, because it fills the two
        // name lists.
        InitBundlePath(localIndexFilePath);
        InitBundleMap(localMapFilePath);

        if (resBundleNameList != null)
        {
            // The order is fixed: resources first, then Lua, then initFinish, which reports
            // success through completeCallback.
            UnitySingleton<ResourceManager>.Instance.Init(resBundleNameList.ToArray(), delegate()
            {
                if (luaBundleNameList != null)
                {
                    UnitySingleton<LuaManager>.Instance.Init(luaBundleNameList.ToArray(), initFinish);
                }
            });
        }
    }

    /// <summary>
    /// 解压AssetBundle
    /// </summary>
    public void extractResource()
    {
        StartCoroutine(IEExtractResource(InitMode.OnlyLocalAsset));
    }

    /// <summary>
    /// Copies every file listed in the packaged index into the extract directory one frame at a
    /// time and reports progress. When all files are copied, it writes the flag file and continues
    /// with checkUpdate or OnInitialize depending on the mode.
    /// </summary>
    private IEnumerator IEExtractResource(InitMode initMode = InitMode.UpdateAsset)
    {
        Debug.Log("ExtractResource_______Start__________Mode_________" + initMode);

        #region MD5 Extract
        int fileCut = 0;
        float curIndex = 0f;
        float count = 1;
        string[] files = null;

        // 从安装包拷贝出来的md5file路径
        string md5FileSrc = UtilTools.AssetBundlePackagePath + "files" + packageVersion + ".md5";

        // 解压之后提取的md5file路径
        string md5FileDst = UtilTools.AssetBundleLocalExtractPath + "files" + packageVersion + ".md5";

        string mapFileSrc = UtilTools.AssetBundlePackagePath + "files" + packageVersion + ".map";

        // 解压之后提取的map路径
        string mapFileDst = UtilTools.AssetBundleLocalExtractPath + "files" + packageVersion + ".map";

        if (null != progressCallback)
        {
            progressCallback(progress, "正在解压....");
        }

        // 先删除整个目录，然后重建
        if (!Directory.Exists(UtilTools.AssetBundleLocalExtractPath))
        {
            Directory.CreateDirectory(UtilTools.AssetBundleLocalExtractPath);
        }
        else
        {
            // Wipes the whole extract directory, including any previously downloaded updates,
            // before recreating it.
            DirectoryInfo dir = new DirectoryInfo(UtilTools.AssetBundleLocalExtractPath);
            dir.Delete(true);
            Directory.CreateDirectory(UtilTools.AssetBundleLocalExtractPath);
        }

        if (File.Exists(md5FileDst))
        {
            File.Delete(md5FileDst);
        }

        if (File.Exists(mapFileDst))
        {
            File.Delete(mapFileDst);
        }

        // Removing the flag first means that an interrupted extraction is not taken for a finished
        // one on the next launch, because checkExtractResource needs the flag file.
        if (File.Exists(localFlagPath))
        {
            File.Delete(localFlagPath);
        }

        // On Android the packaged file is fetched with WWW and its bytes are written out. Other
        // platforms copy the file directly with File.Copy.
        if (Application.platform == RuntimePlatform.Android)
        {
            var www = new WWW(md5FileSrc);
            yield return www;

            if (www.isDone)
            {
                File.WriteAllBytes(md5FileDst, www.bytes);
            }

            yield return 0;
        }
        else
        {
            File.Copy(md5FileSrc, md5FileDst, true);
        }

        yield return new WaitForEndOfFrame();
#endregion

#region AssetBundle Extract
        // The list is read from the copied index. If it is empty, the error callback gets -1 and
        // the coroutine stops with extractFinished still false.
        files = File.ReadAllLines(md5FileDst);
        if (files == null || files.Length == 0)
        {
            extractErr = true;
            errCallback(-1, "读取文件列表出错");
            yield break;
        }

        curIndex = 0f;
        fileCut = files.Length;

        // +1 表示MD5文件也要拷贝过去
        count = fileCut + 1;

        // For example, with 9 index lines, count is 10. Progress starts at 0, moves to 0.1 for the
        // index file, and grows by 0.1 with each copied file, ending at 1.0.
        progress = curIndex / count;

        if (null != progressCallback)
        {
            progressCallback(progress, "正在解压....");
        }

        curIndex = 1f;

        progress = curIndex / count;

        if (null != progressCallback)
        {
            progressCallback(progress, "正在解压....");
        }

        for (int i = 0; i < fileCut; i++)
        {
            string lineStr = files[i];

            if (string.IsNullOrEmpty(lineStr))
                continue;

            // Only the name before the first '|' is used. The hash and size fields are ignored
            // during extraction.
            string[] lineArr = lineStr.Split('|');
            // 得到文件名称路径
            string fileName = lineArr[0];
            // The prefixes are joined to the file name directly, so the name can include
            // subfolders, which are created below.
            string srcPath = UtilTools.AssetBundlePackagePath + fileName;
            string dstPath = UtilTools.AssetBundleLocalExtractPath + fileName;

            // 创建目表文件夹
            string dir = Path.GetDirectoryName(dstPath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            else
            {
                if (File.Exists(dstPath))
                {
                    File.Delete(dstPath);
                }
            }

            if (Application.platform == RuntimePlatform.Android)
            {
                var www = new WWW(srcPath);
                yield return www;
                if (www.isDone)
                {
                    File.WriteAllBytes(dstPath, www.bytes);
                }

                yield return 0;
            }
            else
            {
                File.Copy(srcPath, dstPath, true);
            }

            // Yielding once per file spreads the copying over several frames so that progress can
            // be displayed.
            yield return new WaitForEndOfFrame();

            curIndex++;

            progress = curIndex / count;

            if (null != progressCallback)
            {
                Debug.Log(srcPath + "  |   " + dstPath);
                progressCallback(progress, "正在解压....");
            }
        }


        // The flag is written only after every listed file has been copied.
        localVersion = packageVersion;
        FileStream fs = new FileStream(localFlagPath, FileMode.Create);
        StreamWriter sw = new StreamWriter(fs);
        sw.WriteLine(localVersion);
        sw.Close();
        fs.Close();

        yield return new WaitForSeconds(0.1f);

        if (null != progressCallback)
        {
            Debug.Log("Extract_______________________Done_________" + packageVersion);
            progressCallback(1, "解压完成");
        }

        extractFinished = true;

        #endregion

        // Only UpdateAsset mode goes on to check the server. OnlyLocalAsset mode initializes
        // directly from the packaged version.
        if (InitMode.UpdateAsset == initMode)
            checkUpdate();
        else
            OnInitialize();
    }

    /// <summary>
    /// 获取AssetBundle的更新信息
    /// </summary>
    private void getAssetBundleInfo(InitMode initMode = InitMode.UpdateAsset)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        // The platform code is 1 for Android, for the Windows editor and for any other platform,
        // and 0 for iPhone.
        param["platform"] = "1";//ios 0, android 1
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsEditor)
        {
            param["platform"] = "1";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            param["platform"] = "0";
        }

        // A GET request with a timeout of 5. The callback below handles success, missing data and
        // retries.
        APIRequest.Create(string.Empty).SetTimeOut(5).Send(HTTPMethods.Get, "asset_boudle_info", param, delegate(APIRequest apiRequest, bool isSuccess, string responseText)
        {
            if (isSuccess)
            {
                retryTime = 0;
                // A successful request with an empty body is treated as a final failure and is not
                // retried.
                if (string.IsNullOrEmpty(responseText))
                {
                    serverErr = true;
                    if (errCallback != null)
                    {
                        errCallback(0, "获取更新信息失败");
                    }
                    return;
                }

                JSONNode jsonData = JSON.Parse(responseText);

                if (jsonData == null || jsonData["data"] == null || jsonData["data"].IsNull)
                {
                    Debug.Log("ERROR：数据异常！");
                    serverErr = true;
                    if (errCallback != null)
                    {
                        errCallback(0, "获取更新信息失败" + responseText);
                    }
                    return;
                }

                // The values are stored in ApplicationData so that checkUpdate can read them if
                // extraction finishes after this callback.
                Singleton<ApplicationData>.Instance.index_file_url = (string)jsonData["data"]["index_file_url"];
                Singleton<ApplicationData>.Instance.new_asset_bundle_ver = (string)jsonData["data"]["assetbundle_version"];
                Singleton<ApplicationData>.Instance.assetbundle_url_prefix = (string)jsonData["data"]["assetbundle_url_prefix"];
                Singleton<ApplicationData>.Instance.is_open_update = jsonData["data"]["is_open_update"].AsBool;
                Singleton<ApplicationData>.Instance.in_review = jsonData["data"]["in_review"].AsBool;

                Singleton<ApplicationData>.Instance.has_new_version = jsonData["data"]["has_new_version"].AsBool;
                Singleton<ApplicationData>.Instance.force_update = jsonData["data"]["force_update"].AsBool;
                Singleton<ApplicationData>.Instance.new_version_code = (string)jsonData["data"]["new_version_code"];
                Singleton<ApplicationData>.Instance.ios_download_url = (string)jsonData["data"]["ios_download_url"];
                Singleton<ApplicationData>.Instance.android_download_url = (string)jsonData["data"]["android_download_url"];
                Singleton<ApplicationData>.Instance.update_description = (string)jsonData["data"]["update_description"];

                serverVersion = Singleton<ApplicationData>.Instance.new_asset_bundle_ver;

                indexFileUrl = Singleton<ApplicationData>.Instance.index_file_url;
                assetBundlePrefix = Singleton<ApplicationData>.Instance.assetbundle_url_prefix;

                // A forced app update stops the bundle flow: only updateCallback is called, and
                // completeCallback never fires.
                if (Singleton<ApplicationData>.Instance.has_new_version && Singleton<ApplicationData>.Instance.force_update)
                {
                    updateCallback();
                    Debug.LogWarning("force_update_____________________");
                    return;
                }

                is_open_update_ab = Singleton<ApplicationData>.Instance.is_open_update;

                if (AppCfg.BundleMode && initMode == InitMode.UpdateAsset)
                {
                    // If extraction is still running, nothing happens here, because the end of the
                    // extraction calls checkUpdate with the stored data.
                    if (extractFinished)
                    {
                        if (Singleton<ApplicationData>.Instance.is_open_update)
                        {
                            updateAssetBundle();
                        }
                        else
                        {
                            OnInitialize();
                        }
                    }
                }
                else
                {
                    Debug.Log("————————————————————————————————————0");
                }
            }
            else
            {
                // The request is resent after the first three failures, and the fourth failure
                // reports an error. The counter is shared, so earlier failures elsewhere also
                // count toward the limit.
                retryTime++;
                if (retryTime > 3)
                {
                    serverErr = true;
                    if (errCallback != null)
                    {
                        errCallback(0, "获取更新信息失败" + responseText);
                    }
                }
                else
                {
                    getAssetBundleInfo(initMode);
                }
            }

        });
    }

    /// <summary>
    /// 更新AssetBundle
    /// </summary>
    private void updateAssetBundle()
    {
        if (UtilTools.compareVersion(serverVersion, localVersion) > 0)
        {
            // 下载AssetBundle/indexFile 列表
            downloadIndexFile(indexFileUrl, serverVersion);
        }
        else
        {
            Debug.Log("没有需要下载的AssetBundle文件...");

            OnInitialize();
        }
    }

    /// <summary>
    /// 下载AssetBundle文件
    /// </summary>
    public void downloadAssetBundle()
    {
        // An empty list, or an index past the end, means there is nothing left to fetch, so
        // progress is set to complete and initialization starts.
        if (allNeedDownLoadList == null || allNeedDownLoadList.Count == 0 || curDownloadIndex >= allNeedDownLoadList.Count)
        {
            if (null != progressCallback)
            {
                progressCallback(1, "下载完成");
            }

            OnInitialize();

            return;
        }

        // 循环下载文件
        DownloadFileInfo fileInfo = allNeedDownLoadList[curDownloadIndex];

        string url = fileInfo.url;
        // The file is downloaded to a ".tmp" file so that the real file is replaced only after its
        // hash matches.
        string savePath = fileInfo.savePath + ".tmp";

        if (File.Exists(savePath))
        {
            File.Delete(savePath);
        }

        curAPIRequest = APIRequest.Create(string.Empty);
        // The request is kept so that Cancel can stop it.
        curAPIRequest.DownloadFile(url, savePath, onDownloadProgressCallback, onDownloadCompleteCallback, true);
    }

    /// <summary>
    /// 下载AssetBundleIndex
    /// </summary>
    /// <param name="url"></param>
    /// <param name="ver"></param>
    public void downloadIndexFile(string url, string ver)
    {
        // The index is saved under the server version's name, which is the name OnInitialize looks
        // for once localVersion becomes serverVersion.
        string filesavePath = UtilTools.AssetBundleLocalExtractPath + "files" + ver + ".md5";

        APIRequest.Create(string.Empty).DownloadFile(url, filesavePath, null, onIndexFileDownloadComplete, true);
    }

    /// <summary>
    /// 下载IndexFile完成
    /// </summary>
    /// <param name="apiRequest"></param>
    /// <param name="isSuccess"></param>
    /// <param name="code"></param>
    /// <param name="indexFilesavePath"></param>
    private void onIndexFileDownloadComplete(APIRequest apiRequest, bool isSuccess, int code, string indexFilesavePath)
    {
        Debug.Log("onDownloadIndexFile " + isSuccess);
        if (isSuccess)
        {
            retryTime = 0;
            // Parses the downloaded index over several frames, builds the download list and then
            // starts downloading.
            StartCoroutine(IEInitDownloadResourceList(indexFilesavePath));
        }
        else
        {
            string msg = string.Format("下载IndexFile失败-{0}-{1}", code, apiRequest.url);
            Debug.Log(msg);
            retryTime++;
            if (retryTime > 3)
            {
                serverErr = true;
                if (errCallback != null)
                {
                    errCallback(0, "下载IndexFile失败: " + code);
                }
            }
            else
            {
                // The retry downloads the same URL and version again, limited by the shared
                // retryTime counter.
                downloadIndexFile(indexFileUrl, serverVersion);
            }
        }
    }

    /// <summary>
    /// 下载进度回调
    /// </summary>
    /// <param name="apiRequest"></param>
    /// <param name="progress"></param>
    private void onDownloadProgressCallback(APIRequest apiRequest, float progress)
    {
        DownloadFileInfo tmpFileInfo = allNeedDownLoadList[curDownloadIndex];

        // For example, with 1000 bytes needed in total, 400 already finished and the current
        // 200-byte file half done, the progress is (400 + 100) / 1000 = 0.5.
        progress = (alreadyDownlodedFileSize + tmpFileInfo.size * progress) / allNeedDownloadFileSize;

        string sizeInfo = string.Format("{0:N1}%", progress * 100);
        if (null != progressCallback)
        {
            progressCallback(progress, "正在下载...");
        }
    }

    /// <summary>
    /// 下载完成
    /// </summary>
    /// <param name="apiRequest"></param>
    /// <param name="isSuccess"></param>
    /// <param name="code"></param>
    /// <param name="savePath"></param>
    private void onDownloadCompleteCallback(APIRequest apiRequest, bool isSuccess, int code, string savePath)
    {
        Debug.Log("onDownloadCompleteCallback " + isSuccess);
        if (isSuccess)
        {
            retryTime = 0;
            DownloadFileInfo tmpFileInfo = allNeedDownLoadList[curDownloadIndex];
            if (savePath.EndsWith(".tmp"))
            {
                // Removes the ".tmp" suffix to get the final path.
                string sSavePath = savePath.Substring(0, savePath.Length - 4);
                if (File.Exists(savePath))
                {
                    // The old file is deleted first because File.Move throws if the destination
                    // already exists.
                    if (File.Exists(sSavePath))
                        File.Delete(sSavePath);

                    string md5 = UtilTools.md5file(savePath);
                    // Only a file whose MD5 matches the index hash is moved into place and counted
                    // as downloaded.
                    if (md5.Equals(tmpFileInfo.hash))
                    {
                        File.Move(savePath, sSavePath);

                        alreadyDownlodedFileSize += tmpFileInfo.size;
                    }
                    else
                    {
                        Debug.Log(savePath + " " + md5 + "  RealHash: " + tmpFileInfo.hash);

                        // 重新下载
                        retryTime++;
                        if (retryTime > 3)
                        {
                            serverErr = true;
                            if (errCallback != null)
                            {
                                errCallback(0, "文件校验失败");
                            }
                        }
                        else
                        {
                            downloadAssetBundle();
                        }

                        return;
                    }
                }
            }

            // The index moves to the next file only after the current one has been accepted.
            curDownloadIndex++;
            if (curDownloadIndex == allNeedDownLoadList.Count)
            {
                Debug.Log("已下载所有需要的AssetBundle");

                // 更新本地标示
                if (File.Exists(localFlagPath))
                {
                    File.Delete(localFlagPath);
                }

                // The flag file is rewritten with the server version only after every file has
                // been downloaded, so an interrupted update keeps the older version on disk.
                localVersion = serverVersion;
                FileStream fs = new FileStream(localFlagPath, FileMode.Create);
                StreamWriter sw = new StreamWriter(fs);
                sw.WriteLine(localVersion);
                sw.Close();
                fs.Close();

                if (null != progressCallback)
                {
                    Debug.Log("DownLoad_______________________Done_________" + serverVersion);
                    progressCallback(1, "下载完成");
                }

                OnInitialize();
            }
            else
            {
                // 继续下载
                downloadAssetBundle();
            }
        }
        else
        {
            string msg = string.Format("下载失败-{0}-{1}", code, apiRequest.url);
            Debug.Log(msg);

            // 重新下载
            retryTime++;
            // A transport failure retries the same file. After the fourth failure in a row, the
            // error callback is called and downloading stops.
            if (retryTime > 3)
            {
                serverErr = true;
                if (errCallback != null)
                {
                    errCallback(0, "下载失败-" + code + apiRequest.url);
                }
            }
            else
            {
                downloadAssetBundle();
            }

        }
    }

    /// <summary>
    /// AssetBundle下载列表
    /// </summary>
    /// <param name="indexFilePath"></param>
    /// <returns></returns>
    private IEnumerator IEInitDownloadResourceList(string indexFilePath)
    {
        int len = 0;
        long size = 0;
        bool needDownLoad = false;

        string[] valueArr = null;

        // 需要下载的文件路径
        string[] files = null;

        // Each line has the form "name|hash|size". If the size does not parse, TryParse leaves it
        // at 0.
        files = File.ReadAllLines(indexFilePath);

        len = files.Length;
        // The counters are reset here so that progress is measured only against the files in this
        // list.
        allNeedDownloadFileSize = 0;
        alreadyDownlodedFileSize = 0;

        allNeedDownLoadList.Clear();

        Debug.Log("UpdateResource______________________" + indexFilePath);

        for (int i = 0; i < len; i++)
        {
            string lineStr = files[i];

            if (string.IsNullOrEmpty(lineStr))
                continue;

            needDownLoad = false;
            valueArr = lineStr.Split('|');
            string fileName = valueArr[0];
            string hashValue = valueArr[1];
            long.TryParse(valueArr[2], out size);


            // 相对路径
            string localFilePath = UtilTools.AssetBundleLocalExtractPath + "/" + fileName;

            // A file is queued when it is missing, or when it exists but its MD5 differs from the
            // hash in the index.
            if (!File.Exists(localFilePath))
            {
                needDownLoad = true;
                // 创建目表文件夹
                string dir = Path.GetDirectoryName(localFilePath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            else
            {
                string localFileHashValue = UtilTools.md5file(localFilePath);

                // 要逐个比较MD5值
                if (!localFileHashValue.Equals(hashValue))
                {
                    needDownLoad = true;
                }
            }

            if (needDownLoad)
            {
                // The download URL is the server prefix plus the relative name from the index.
                string url = assetBundlePrefix + "/" + fileName;

                DownloadFileInfo fileInfo = new DownloadFileInfo();

                allNeedDownloadFileSize += size;

                fileInfo.savePath = localFilePath;
                fileInfo.size = size;
                fileInfo.url = url;
                fileInfo.hash = hashValue;
                allNeedDownLoadList.Add(fileInfo);
            }

            // Yielding once per line spreads the hashing of local files over several frames.
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(0.1f);

        // Downloading starts from the first queued file. If the list is empty, downloadAssetBundle
        // initializes at once.
        curDownloadIndex = 0;

        downloadAssetBundle();
    }

    /// <summary>
    /// 根据资源名称返回AssetName
    /// </summary>
    /// <param name="resName"></param>
    public string getAssetbundleName(string resName)
    {
        string result = null;
        if (null != bundleResMap)
        {
            // Returns null when the resource name has no entry in the map.
            bundleResMap.TryGetValue(resName, out result);
        }
        return result;
    }

    public void InitBundleMap(string mapFilepath)
    {
        int len = 0;

        // If the map file is missing, the previous map is left as it is.
        if (!File.Exists(mapFilepath))
            return;

        bundleResMap.Clear();

        string lineStr;
        string key;
        string value;

        string[] array;
        string[] files;

        files = File.ReadAllLines(mapFilepath);
        if (null == files)
            return;

        len = files.Length;

        for (int i = 0; i < len; i++)
        {
            lineStr = files[i];

            if (string.IsNullOrEmpty(lineStr))
                continue;

            array = lineStr.Split('|');

            // Only lines with exactly two '|' fields are used. If a key appears more than once,
            // the later line wins.
            if (null == array || array.Length != 2)
                continue;

            key = array[0];
            value = array[1];

            bundleResMap[key] = value;
        }
    }

    public void InitBundlePath(string filePath)
    {
        int len = 0;

        // If the index file is missing, the previous lists are kept and nothing is cleared.
        if (!File.Exists(filePath))
            return;

        luaBundleNameList.Clear();
        resBundleNameList.Clear();

        string lineStr;
        string[] valueArr;
        string[] files;

        files = File.ReadAllLines(filePath);

        if (null == files)
            return;

        len = files.Length;

        for (int i = 0; i < len; i++)
        {
            lineStr = files[i];

            if (string.IsNullOrEmpty(lineStr))
                continue;

            valueArr = lineStr.Split('|');

            string fileName = valueArr[0];

            // The name is matched by its prefix, so a bundle goes to exactly one of the two lists.
            if (fileName.StartsWith(luaPathprefix))
            {
                luaBundleNameList.Add(fileName);
            }
            else
            {
                resBundleNameList.Add(fileName);
            }
        }
    }

    void initFinish()
    {
        Debug.Log("AssetBundleManager_____________________初始化完毕");
        if (null != completeCallback)
        {
            // This is the only call to completeCallback, and it always reports success.
            completeCallback(true);
        }
    }

    void OnDestroy()
    {

    }

}
