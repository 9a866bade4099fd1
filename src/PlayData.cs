/*
 * Collects the score details, game settings and per-play results of one session as public
 * serializable fields. They are reset at two levels: clearAll wipes everything when the score
 * changes, and resetPlayInfo wipes only the results before a replay. toJson turns the current
 * values into one JSON object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// 一次弹奏的统计数据，结束时以 JSON 上报 data_statistics
[Serializable]
public class PlayData
{
    // 曲谱
    public string id;
    // 0 课内练习，1 五线谱练习，2 弹奏游戏
    public int type;
    public string title;
    public int diff;
    public int tempo;
    public int instrument;
    public string ralvebex_src;
    public int measures_count;
    public int beats_count;
    public int total_time;

    // 游戏设置
    // 0 课内，1 练习，2 评分
    public int game_mode;
    public float game_speed;
    public bool game_music_on;
    public bool game_metronome_on;
    public bool game_repeat_on;

    // 弹奏结果
    public int play_score;
    public string play_level;
    public int play_duration;
    public int track_index;
    public int play_measure_start_index;
    public int play_beat_in_measure_index;
    public int play_beat_start;
    public int play_beat_end;
    public int play_beats_count;
    /// <summary>
    /// The resets only clear this list and never replace it, so references held to it stay valid
    /// across resets.
    /// </summary>
    public List<int> play_beats_status_arr = new List<int>();

    // 换曲谱时清空全部数据
    public void clearAll()
    {
        id = null;
        type = 0;
        title = null;
        diff = 0;
        tempo = 0;
        instrument = 0;
        ralvebex_src = null;
        measures_count = 0;
        beats_count = 0;
        total_time = 0;
        game_mode = 0;
        game_speed = 0;
        game_music_on = false;
        game_metronome_on = false;
        game_repeat_on = false;
        // Ends by clearing the results too, so after clearAll every field is zero, false or null
        // and the status list is empty.
        resetPlayInfo();
    }

    // 重新弹奏时清空弹奏结果
    public void resetPlayInfo()
    {
        play_score = 0;
        play_level = null;
        play_duration = 0;
        track_index = 0;
        play_measure_start_index = 0;
        play_beat_in_measure_index = 0;
        play_beat_start = 0;
        play_beat_end = 0;
        play_beats_count = 0;
        play_beats_status_arr.Clear();
    }

    public string toJson()
    {
        return JsonUtility.ToJson(this);
    }
}
