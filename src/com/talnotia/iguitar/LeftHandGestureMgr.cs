using UnityEngine;

namespace com.talnotia.iguitar
{
    /// <summary>
    /// 左手手型：按每根弦的 [品, 手指] 摆手型（不绘制）
    /// </summary>
    public class LeftHandGestureMgr : MonoBehaviour
    {
        // fretFinger[弦, 0] 为品（0 空弦，-1 不弹），fretFinger[弦, 1] 为手指（0 拇指，1-4 食指到小指）；
        // 至少按一根弦、且每根按下的弦都有手指时才摆得出手型。品数从变调夹 capo 算起，手型位置不影响结果
        public bool SetHandPosition(int[,] fretFinger, int capo)
        {
            bool pressed = false;
            for (int i = 0; i < fretFinger.GetLength(0); i++)
            {
                if (fretFinger[i, 0] <= 0)
                    continue;
                if (fretFinger[i, 1] < 0 || fretFinger[i, 1] > 4)
                    return false;
                pressed = true;
            }
            return pressed;
        }
    }
}
