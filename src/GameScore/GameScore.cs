/*
 * Scores a play session through static state: init sets the accuracy weight table and clears the
 * score, addRule appends combo rules, update judges one beat and publishes the new score through
 * OnGameScoreUpdate, and free drops the weights, the rules and the subscriber. A matched beat
 * earns its weight unless a combo rule applies, which then sets the points instead. CalGameLevel
 * is separate and maps two rates to a letter grade.
 */
using System;
using System.Collections.Generic;

namespace GameScore
{
    /// <summary>
    /// 一局的得分：总分、参与判定的拍数、各准确度（init 的权重表顺序）命中的拍数
    /// </summary>
    public struct GameScore
    {
        public float curTotalScore;
        public int involveCount;
        /// <summary>
        /// resetData sizes this to weights.Length.
        /// </summary>
        public int[] statusExclusiveCountArr;
    }

    /// <summary>
    /// 打分：每拍按准确度得分，连续命中达到规则的连击数后按规则的分值计分，最后按命中率评级
    /// </summary>
    public static class GameScoreClass
    {
        // statusExclusiveCountArr 的下标，与 init 的权重表 {20, 40, 60} 同序
        public enum GameNoteStatus
        {
            Early,
            Late,
            Perfect,
        }

        /// <summary>
        /// Nine grades against eight thresholds in levelRates; the last grade, F, is index 8.
        /// </summary>
        public static string[] GameResultLevelStr = { "S+", "S", "S-", "A", "B", "C", "D", "E", "F" };
        // 各级所需的最低综合命中率，低于最后一项为 F
        private static readonly float[] levelRates = { 0.95f, 0.9f, 0.85f, 0.8f, 0.75f, 0.7f, 0.6f, 0.5f };

        public delegate void GameScoreUpdate(GameScore gameScore);
        public static GameScoreUpdate OnGameScoreUpdate;

        /// <summary>
        /// Empty until init, so before init every beat counts as a miss.
        /// </summary>
        private static float[] weights = new float[0];
        private static readonly List<float[]> rules = new List<float[]>();
        private static GameScore score;
        /// <summary>
        /// Consecutive matched beats; a miss sets it back to 0.
        /// </summary>
        private static int combo;

        /// <summary>
        /// 设置准确度权重表，一拍的准确度等于其中一项时按该项计分，否则算没弹对
        /// </summary>
        public static void init(float[] weightArr)
        {
            weights = weightArr;
            resetData();
        }

        /// <summary>
        /// 添加连击规则，每条为 {类型, 连击数, 各权重的分值...}，分值的个数与权重表一致；flag 由调用者传 0
        /// </summary>
        public static void addRule(float[][] ruleArr, int flag = 0)
        {
            // Rules accumulate across calls; init does not clear them, only free does.
            rules.AddRange(ruleArr);
        }

        /// <summary>
        /// 判定一拍：accuracy 为权重表中的一项，或其他值表示没弹对
        /// </summary>
        public static void update(int accuracy)
        {
            // Misses count toward involveCount too.
            score.involveCount++;
            // The accuracy is matched exactly against the table; with {20, 40, 60}, 40 gives index
            // 1 (Late) and 50 gives -1, a miss.
            int index = Array.IndexOf(weights, (float)accuracy);
            if (index < 0)
            {
                combo = 0;
            }
            else
            {
                combo++;
                score.statusExclusiveCountArr[index]++;
                float points = weights[index];
                float[] best = null;
                foreach (float[] rule in rules)
                {
                    // Picks the rule with the highest combo threshold not above the current combo
                    // that also holds a value for this index; for example, with rules {0, 5, 25,
                    // 45, 70} and {0, 10, 30, 50, 80}, combo 7 and accuracy 60 take the first
                    // rule, and combo 10 takes the second.
                    if (combo >= rule[1] && (best == null || rule[1] > best[1]) && rule.Length > 2 + index)
                    {
                        best = rule;
                    }
                }
                if (best != null)
                {
                    // The rule value replaces the weight, so the examples give 70 and 80 instead
                    // of 60.
                    points = best[2 + index];
                }
                score.curTotalScore += points;
            }
            if (OnGameScoreUpdate != null)
            {
                // Subscribers get a copy of the struct, but its array is the same object as the
                // live counts.
                OnGameScoreUpdate(score);
            }
        }

        public static void resetData()
        {
            score = new GameScore();
            score.statusExclusiveCountArr = new int[weights.Length];
            combo = 0;
        }

        public static void free()
        {
            weights = new float[0];
            rules.Clear();
            OnGameScoreUpdate = null;
            resetData();
        }

        /// <summary>
        /// 按命中率与完美率的平均值评级，level 为 GameResultLevelStr 的下标（0 最好）
        /// </summary>
        public static string CalGameLevel(float correctRate, float perfectRate, ref int level)
        {
            // Example: correct 0.9 and perfect 0.8 average 0.85, which fails 0.95 and 0.9 and
            // passes 0.85, so level 2, S-; a rate below 0.5 runs off the table and gives level 8,
            // F.
            float rate = (correctRate + perfectRate) / 2;
            level = 0;
            // The negated comparison also sends NaN through every step to F.
            while (level < levelRates.Length && !(rate >= levelRates[level]))
            {
                level++;
            }
            return GameResultLevelStr[level];
        }
    }
}
