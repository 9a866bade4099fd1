using SimpleJSON;

// 当前要练习的曲谱（曲谱接口 score/{id} 或练习列表下发），下载后 url 换成本地路径
public class StavePracticeData : Singleton<StavePracticeData>
{
    public string scoreId;
    public string scoreName;
    public int diff;
    public string ralvebex_url;
    public string mp3_url1;
    public string mp3_url2;
    public string video_url;
    public string cover_url;
    // 接口里的整个 score 节点
    public JSONNode jsonNode;
}
