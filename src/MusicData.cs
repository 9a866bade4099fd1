/*
 * Keeps one parsed score, its background music URLs and its native score pointer in a shared
 * singleton; SetData replaces all three together.
 */
using System;

// 解析好的曲谱，交给弹奏游戏场景（GameScene）使用
public class MusicData : Singleton<MusicData>
{
    public RALVEBEXParse.MusicScoreRender msRender;
    // 背景音乐：原声、伴奏
    public string[] musicurlArr;
    // 原生曲谱对象的指针
    public IntPtr intptr;

    public void SetData(RALVEBEXParse.MusicScoreRender msRender, string[] musicurlArr, IntPtr intptr)
    {
        this.msRender = msRender;
        this.musicurlArr = musicurlArr;
        this.intptr = intptr;
    }
}
