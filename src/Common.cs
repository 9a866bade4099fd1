/*
 * Shared UI helpers held as a singleton. RefreshStar fills a row of star images with full, half
 * and empty sprites for a possibly fractional rating, and changeTxtcolor wraps text in a rich-text
 * color tag.
 */
using System.Collections.Generic;
using UnityEngine;

public class Common : Singleton<Common>
{
    #region 星数显示
    public List<string> urlstrList = new List<string>();
    string urlsKey = "urlListkey";
    string huangstarnameStr = "wuxing_y_xiao@2x";
    string huistarnameStr = "wuxing_k_xiao@2x";

    string halfstarnameStr = "wuxing_banke_xiao@2x";


    /// <summary>
    /// The loop fills ceil(starlevel) stars, so starimagArr needs at least that many elements. With
    /// 2.5, stars 0–2 are set full and goldnum becomes 3. Since 3 ≠ 2.5, star 2 is switched to half
    /// and the rest are set empty. With 0, goldnum stays -1, is raised to 0, and every star is set
    /// empty.
    /// </summary>
    public void RefreshStar(UnityEngine.UI.Image[] starimagArr, float starlevel)
    {
        int goldnum = -1;
        for (int i = 0; i < starlevel; i++)
        {
            PanelManager.Instance.overrideSprite(starimagArr[i], huangstarnameStr);
            goldnum = i + 1;
        }
        if (goldnum == starlevel)
        {
            for (int i = goldnum; i < starimagArr.Length; i++)
            {
                PanelManager.Instance.overrideSprite(starimagArr[i], huistarnameStr);
            }
        }
        else
        {
            if (goldnum == -1)
            {
                goldnum = goldnum + 1;
            }
            else
            {
                PanelManager.Instance.overrideSprite(starimagArr[goldnum - 1], halfstarnameStr);
            }

            for (int i = goldnum; i < starimagArr.Length; i++)
            {
                PanelManager.Instance.overrideSprite(starimagArr[i], huistarnameStr);
            }
        }
    }

    #endregion

    public string changeTxtcolor(string color, string txt)
    {
       
        // The color is given without the '#', so "FF0000" and "hi" give
        // "<color=#FF0000>hi</color>".
        return "<color=#" + color + ">" + txt + "</color>"; 
    }

}
