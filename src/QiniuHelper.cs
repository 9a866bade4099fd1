using System.IO;
using UnityEngine;
using UnityEngine.UI;
#if UNITY_5_3_OR_NEWER
using UnityEngine.SceneManagement;
#endif

using Qiniu.IO;
using Qiniu.IO.Model;
using Qiniu.Http;
using Qiniu.Util;
using Qiniu.Common;
using Qiniu.JSON;

public class QiniuHelper
{

    public enum ResultCode
    {
        OK = 200,					// 表示成功
        PARTLY_OK = 298,			// 部分操作执行成功。比如在批量操作时，如果多个对象的操作都成功，则返回”200 OK”，如果部分成功，部分失败，就返回”298 Partly OK“，然后在返回的具体结果中再分别标明每项操作各自的状态码。这仅在 HTTP 的状态码是 2xx 时才可能会发生。
        BAD_REQUEST = 400,			// 表示请求报文有误。
        AUTHENTICATION_FAILED = 401,// 表示鉴权失败.
        ACCESS_DENIED = 403,		// 表示拒绝提供服务，比如，隔离存储的资源被删除后的访问，下载私有资源时意图文件已经被删除，此时返回”403 Forbidden“。
        OBJECT_NOT_FOUND = 404,		// 表示空间或资源不存在。
        CRC32_CHECK_FAILEd = 406,	// 文件md5验证失败。

        FILE_SIZE_EXCEED = 413,		// 请求的资源大小大于服务端限制。
        PREFETCH_FAILED = 478,

        BAD_GATEWAY = 502,			// 表示入口域名无法解析。
        SERVER_UNAVAILABLE = 503,	// 服务端不可用 疑为上传并发达到上限
        SERVER_TIME_EXCEED = 504,	// 服务端操作超时

        TOO_FREQUENT_ACCESS = 573,	// 单个资源访问频率过高。
        CALLBACK_FAILED = 579,		// 上传成功但是回调失败，需要检查业务服务器的可用性
        SERVER_OPERATION_FAILED = 599,		// 服务端操作失败。
        CONTENT_MODIFIED = 608,		// 资源内容被修改，这通常发生在fetch/prefetch场景。如果将镜像回源错误的托管到七牛云存储上的话，源内容变更后，镜像空间中的对应文件因为没有更新就可能返回这个状态码。此时就需要刷新（refresh）缓存。

        FILE_NOT_EXIST = 612,		// 指定的资源不存在或已经被删除。
        FILE_EXISTS = 614,			// 目标资源已存在。
        BUCKET_COUNT_LIMIT = 630,	// 空间总数达到上限。每个开发者帐号至多能创建 10 个空间。
        BUCKET_NOT_EXIST = 631,		// 指定的空间不存在。
        INVALID_MARKER = 640,		// 指定的marker无效。
        CONTEXT_EXPIRED = 701,		// 如果长时间没有后续的block上传，上传任务的 context会被清除。此时再往该 context 追加数据就会返回 701。此时要重新开始本次上传。

        //以下为用户自定义错误码
        USER_UNDEF = -256,
        USER_CANCELED = -255,
        USER_PAUSED = -254,
        USER_RESUMED = -253,
        USER_NEED_RETRY = -252,
        USER_EXCEPTION = -252,
    }

    string recordFilePath;

    private QiniuUploadCompleteHandler uploadCompleteHandler;
    private QiniuUploadProgressHandler uploadProgressHandler;

    public delegate void QiniuUploadCompleteHandler(ResultCode code, string text);
    public delegate void QiniuUploadProgressHandler(long uploadedBytes, long totalBytes, float progress);

    public QiniuHelper()
    {
        // 上传配置
        Config.SetZone(ZoneID.HUADONG, false);

        // 配置JsonHelper
        JsonHelper.JsonSerializer = new AnotherJsonSerializer();
        JsonHelper.JsonDeserializer = new AnotherJsonDeserializer();

        // 记录文件保存路径
        recordFilePath = Application.persistentDataPath + "/";
    }

	public static QiniuHelper Create()
	{
		return new QiniuHelper ();
	}

    public void UploadFile(string filePath,string key,string token, QiniuUploadProgressHandler handler, QiniuUploadCompleteHandler handler2, bool resumable=false)
    {
        uploadProgressHandler = handler;
        uploadCompleteHandler = handler2;

        // 上传动作在异步线程中处理
        Debug.Log ("UploadFile:"+filePath);
        if (resumable) {
            Loom.RunAsync (() => {
                _resumableUploadFile (filePath, key, token);
            });
        } else {
            Loom.RunAsync (() => {
                _uploadFile (filePath, key, token);
            });

        }
    }

    private void _uploadFile(string filePath,string key,string token)
    {
        // 文件大于10MB时会自动使用分块上传方式
        // 配置了回调_uploadProgressHandler以便刷新进度
        var uploadManager = new Qiniu.IO.UploadManager(10 * 1024 * 1024, false);
        uploadManager.SetUploadProgressHandler(new UploadProgressHandler(_uploadProgressHandler));

        HttpResult result = uploadManager.UploadFile(filePath, key, token);
        Debug.Log("result.Text=" + result.Text);
        Debug.Log("result.RefText=" + result.RefText);

        if(uploadCompleteHandler!=null)
        {
            Loom.QueueOnMainThread(() => {
                uploadCompleteHandler((ResultCode)result.Code, result.Text);
            });
        }
        
    }

    private void _resumableUploadFile(string filePath, string key, string token)
    {
        // 上传记录文件
        string recordFileName = recordFilePath + "qnrecord.tmp";
        Debug.Log("recordFileName:" + recordFileName);
        // 清除旧的上传记录
        if (File.Exists(recordFileName))
        {
            File.Delete(recordFileName);
        }

        // 分块上传配置
        ResumableUploader uploadManager = new ResumableUploader(false, ChunkUnit.U4096K);
        UploadProgressHandler progress = new UploadProgressHandler(_uploadProgressHandler);

        // 调用分块上传接口上传文件
        HttpResult result = uploadManager.UploadFile(filePath, key, token, recordFileName, progress);
        Debug.Log("result.Text=" + result.Text);
        Debug.Log("result.RefText=" + result.RefText);

        if (uploadCompleteHandler != null)
        {
            Loom.QueueOnMainThread(() => {
                uploadCompleteHandler((ResultCode)result.Code, result.Text);
            });
        }
    }

    private void _uploadProgressHandler(long uploadedBytes, long totalBytes)
    {
        Debug.Log("_uploadProgressHandler " + uploadedBytes + "/" + totalBytes);
        
        if(uploadProgressHandler!=null)
        {
            float progress = 0;
            float _uploadedBytes = uploadedBytes;
            float _totalBytes = totalBytes;
            if (totalBytes > 0)
            {
                progress = _uploadedBytes / _totalBytes;
            }
           Loom.QueueOnMainThread(() => {
                uploadProgressHandler(uploadedBytes, totalBytes, progress);
            });
        }
    }
}
