/*
 * Singleton holding the chord-practice session. parseGuideData turns guide JSON into a
 * PracticeData of ChordData and PracticeRule arrays. GotoNextLevel picks a level, looks up its
 * rule, sets the scroller's play-mode flags and resets the scores, and AddToResultChord tallies
 * each attempt during play. practiceData has to be assigned before GotoNextLevel; otherwise
 * curRule stays null, tapo is 0 and currentBeatDic is empty.
 */
using System.Collections.Generic;
using SimpleJSON;

// 曲谱导学（打谱练习）的数据：导学内容、当前关卡、关卡规则和成绩统计
public class ScorePracticeData : Singleton<ScorePracticeData>
{
    // 关卡类型，数值即关卡序号（1 起），0 表示还没开始闯关
    public enum ChordGameType
    {
        SimpleTests = 1,        // 熟练练习：弹完几轮
        TimeTrial = 2,          // 限时：规定时间内弹对的和弦数
        PrecisionRate = 3,      // 跟节奏：正确率
        AccordingToTheNameGuessChordsPrecisionRate = 4,     // 只看和弦名：正确率
    }

    public PracticeData practiceData;

    // 当前关卡
    public int gameType;
    /// <summary>
    /// Set by casting gameType, so level 0 yields (ChordGameType)0, a value with no named member.
    /// </summary>
    public ChordGameType currentGameType;
    public PracticeRule curRule;
    public Dictionary<int, ChordData> currentBeatDic;
    public Dictionary<int, ChordData> simplebeatRhythmDic;

    // 和弦滚动条的玩法
    public int isAutoMove;
    public int isCanDrag;
    public int isCanCheck;
    public int hasRhythmLine;
    public int isOnlyName;
    public int hasLoadTime;
    public int hasTime;
    /// <summary>
    /// Copied from curRule.tempo by GotoNextLevel, and 0 when there is no rule.
    /// </summary>
    public float tapo;
    public float leftPadding = 200f;
    public float rightPadding = 200f;
    public float itemWigth = 250f;

    // 成绩
    public int totalChord;
    public int currentTimes;
    public int totalRealChord;
    public float percent;
    public bool success;
    // 每个和弦弹的次数 / 弹对的次数
    public Dictionary<string, int> chordResultList = new Dictionary<string, int>();
    public Dictionary<string, int> chordTrueResultList = new Dictionary<string, int>();

    /// <summary>
    /// Parses the string with SimpleJSON and hands the resulting node to the overload below.
    /// </summary>
    public static PracticeData parseGuideData(string json)
    {
        return parseGuideData(JSON.Parse(json));
    }

    // 解析 score/guide 接口的 data
    public static PracticeData parseGuideData(JSONNode node)
    {
        if (node == null)
        {
            return null;
        }
        PracticeData data = new PracticeData();
        data.id = node["id"].AsInt;
        data.title = node["title"];
        // Optional keys such as describe, targetTitle, stepTitle, tempo and has3d are copied only
        // when the lookup is not null, so absent ones keep the field's default.
        if (node["describe"] != null)
        {
            data.describe = node["describe"];
        }
        data.capo = node["capo"].AsInt;
        data.collection = node["collection"].AsInt;
        data.into_condition = toIntArr(node["into_condition"]);
        data.tuner_arr = toIntArr(node["tuner_arr"]);

        // When chords is not an array, AsArray yields null and data.chords is left at its default.
        // Otherwise each entry keeps its position.
        JSONArray chords = node["chords"].AsArray;
        if (chords != null)
        {
            data.chords = new ChordData[chords.Count];
            for (int i = 0; i < chords.Count; i++)
            {
                ChordData chord = new ChordData();
                chord.chordName = chords[i]["chordName"];
                chord.freArr = toSByteArr(chords[i]["freArr"]);
                chord.fingerArr = toSByteArr(chords[i]["fingerArr"]);
                data.chords[i] = chord;
            }
        }

        JSONArray games = node["games"].AsArray;
        if (games != null)
        {
            data.games = new PracticeRule[games.Count];
            for (int i = 0; i < games.Count; i++)
            {
                JSONNode game = games[i];
                PracticeRule rule = new PracticeRule();
                rule.id = game["id"].AsInt;
                if (game["targetTitle"] != null)
                {
                    rule.targetTitle = game["targetTitle"];
                }
                if (game["stepTitle"] != null)
                {
                    rule.stepTitle = game["stepTitle"];
                }
                if (game["tempo"] != null)
                {
                    rule.tempo = game["tempo"].AsInt;
                }
                if (game["has3d"] != null)
                {
                    rule.has3d = game["has3d"].AsInt;
                }
                rule.passRule = toIntArr(game["passRule"]);
                rule.hasBgMusic = game["hasBgMusic"].AsInt;
                // Builds a jagged array with one int array per entry, so [[1,2],[3]] gives two
                // rows of lengths 2 and 1.
                JSONArray conditions = game["pass_condition"].AsArray;
                if (conditions != null)
                {
                    rule.pass_condition = new int[conditions.Count][];
                    for (int j = 0; j < conditions.Count; j++)
                    {
                        rule.pass_condition[j] = toIntArr(conditions[j]);
                    }
                }
                data.games[i] = rule;
            }
        }
        return data;
    }

    // 和弦按顺序编号（从 1 开始），每个和弦重复 times 次
    public Dictionary<int, ChordData> InitSimPleRhythmArr(PracticeData data, int times)
    {
        Dictionary<int, ChordData> dic = new Dictionary<int, ChordData>();
        // Null data or chords give an empty dictionary rather than null, so callers can read Count
        // directly.
        if (data == null || data.chords == null)
        {
            return dic;
        }
        int key = 1;
        foreach (ChordData chord in data.chords)
        {
            for (int i = 0; i < times; i++)
            {
                // With chords C and G and times 2, this fills {1:C, 2:C, 3:G, 4:G}. A times value
                // of 0 or less adds nothing.
                dic[key++] = chord;
            }
        }
        return dic;
    }

    // 进入关卡：0 回到预览，-1 下一关，其它为关卡序号（重玩传当前 gameType）
    public void GotoNextLevel(int level)
    {
        // Any negative level advances from the current gameType, so -1 while at 2 goes to 3. The
        // result is then capped at 4, so advancing past the last level replays it.
        if (level < 0)
        {
            level = gameType + 1;
        }
        if (level > (int)ChordGameType.AccordingToTheNameGuessChordsPrecisionRate)
        {
            level = (int)ChordGameType.AccordingToTheNameGuessChordsPrecisionRate;
        }
        gameType = level;
        currentGameType = (ChordGameType)level;

        curRule = null;
        if (practiceData != null && practiceData.games != null && practiceData.games.Length > 0)
        {
            // Level n uses games[n - 1], and level 0 shares games[0]. When there are fewer rules
            // than levels the last rule is reused, so level 3 with two rules takes games[1].
            int ruleIndex = level > 0 ? level - 1 : 0;
            if (ruleIndex >= practiceData.games.Length)
            {
                ruleIndex = practiceData.games.Length - 1;
            }
            curRule = practiceData.games[ruleIndex];
        }
        tapo = curRule != null ? curRule.tempo : 0;

        // Only levels 3 and 4 set isAutoMove, isCanCheck and hasRhythmLine. Level 4 alone sets
        // isOnlyName, and level 2 alone sets hasTime.
        bool autoMove = currentGameType == ChordGameType.PrecisionRate || currentGameType == ChordGameType.AccordingToTheNameGuessChordsPrecisionRate;
        isAutoMove = autoMove ? 1 : 0;
        isCanCheck = autoMove ? 1 : 0;
        hasRhythmLine = autoMove ? 1 : 0;
        isOnlyName = currentGameType == ChordGameType.AccordingToTheNameGuessChordsPrecisionRate ? 1 : 0;
        hasTime = currentGameType == ChordGameType.TimeTrial ? 1 : 0;
        hasLoadTime = level > 0 ? 1 : 0;
        // 预览时可以拖动和弦
        isCanDrag = level == 0 ? 1 : 0;

        // Each chord appears once, so totalChord equals the number of chords in practiceData. All
        // counters and both tallies restart for the new level.
        currentBeatDic = InitSimPleRhythmArr(practiceData, 1);
        totalChord = currentBeatDic.Count;
        currentTimes = 0;
        totalRealChord = 0;
        percent = 0;
        success = false;
        chordResultList.Clear();
        chordTrueResultList.Clear();
    }

    public void AddToResultChord(string chordName, bool isRight)
    {
        int count;
        // TryGetValue leaves count at 0 for an unseen name, so the first attempt stores 1. Playing
        // C right and then wrong gives chordResultList[C] = 2, chordTrueResultList[C] = 1, and
        // raises totalRealChord by 1.
        chordResultList.TryGetValue(chordName, out count);
        chordResultList[chordName] = count + 1;
        if (isRight)
        {
            chordTrueResultList.TryGetValue(chordName, out count);
            chordTrueResultList[chordName] = count + 1;
            totalRealChord++;
        }
    }

    static int[] toIntArr(JSONNode node)
    {
        // Returns null when the node is null or not an array. Each element is read with AsInt.
        JSONArray arr = node == null ? null : node.AsArray;
        if (arr == null)
        {
            return null;
        }
        int[] result = new int[arr.Count];
        for (int i = 0; i < arr.Count; i++)
        {
            result[i] = arr[i].AsInt;
        }
        return result;
    }

    static sbyte[] toSByteArr(JSONNode node)
    {
        int[] arr = toIntArr(node);
        if (arr == null)
        {
            return null;
        }
        sbyte[] result = new sbyte[arr.Length];
        for (int i = 0; i < arr.Length; i++)
        {
            // Values outside -128..127 wrap in the default unchecked context, so 200 becomes -56.
            result[i] = (sbyte)arr[i];
        }
        return result;
    }
}
