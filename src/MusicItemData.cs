// 曲库里的一首曲子
public class MusicItemData
{
    public string title;
    public string autor;
    public string coverUrl;
    public string musicId;

    /// <summary>
    /// Stores the four arguments as given, without checks, so null or empty values pass through
    /// unchanged.
    /// </summary>
    public MusicItemData(string title, string autor, string coverUrl, string musicId)
    {
        this.title = title;
        this.autor = autor;
        this.coverUrl = coverUrl;
        this.musicId = musicId;
    }
}
