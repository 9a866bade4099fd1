/*
 * Segmented horizontal progress bar. The bar's right edge is a mask whose right offset is pulled
 * in to reveal the foreground. Divider marks are cloned from a template child and spaced evenly
 * across the bar. Each setProgress overload first runs updateProgress, which records the bar
 * width, then rebuilds the marks with addDivMark using that width. setDivMode only changes the
 * visibility of marks that already exist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DivProgressBar : MonoBehaviour
{    
    public Sprite leftSprite;
    public Sprite fullSprite;

    GameObject maskObj;
    GameObject divObj;
    GameObject foregroundObj;
    GameObject divMarkContianerObj;

    private List<GameObject> divObjList = new List<GameObject>();

    /// <summary>
    /// Values accepted by setDivMode; any value other than DIV_MODE hides the marks.
    /// </summary>
    private const int DIV_MODE = 0;
    private const int NO_DIV_MODE = 1;

    private int divShowMode = 0;

    int segmentCount;
    float currentValue;
    float totalValue;

    float totalWidth;
    float perDivOff;

    float maskRight;

    float progress;

    /// <summary>
    /// Affects only the current marks; setProgress rebuilds them visible, so a hidden mode must be
    /// reapplied after it.
    /// </summary>
    public void setDivMode(int mode)
    {
        divShowMode = mode;
        if(divObjList == null || divObjList.Count == 0)
        {
            return;
        }
        for(int i = 0; i < divObjList.Count; i++)
        {
            GameObject divObj = divObjList[i];
            if(mode == DIV_MODE)
            {
                divObj.setVisible(true);              
            }
            else
            {
                divObj.setVisible(false);
            }
        }
    }

    void Awake()
    {
        maskObj = gameObject.getChildByName("MaskContainer");
        divObj = gameObject.getChildByName("DivImg");
        foregroundObj = maskObj.getChildByName("Foreground");
        divMarkContianerObj = gameObject.getChildByName("DivMarkContainer");
    }

    /// <summary>
    /// The segment count is total truncated, and totals above 24 fall back to 10 segments. Current
    /// is not clamped here; updateProgress clamps it.
    /// </summary>
    public void setProgress(float current, float total)
    {
        progress = current / total;
        segmentCount = (int)total;

        if(segmentCount > 24)
        {
            segmentCount = 10;
        }

        updateProgress(current, total);
        addDivMark(segmentCount, true);
    }

    /// <summary>
    /// Reveals current/total of the width by setting the mask's right inset. With width 300 and 3
    /// of 12: perWidth 25, maskOff 75, maskRight 225, offsetMax.x = -225. The full sprite is used
    /// only when current reaches total.
    /// </summary>
    private void updateProgress(float current, float total)
    {
        float maskOff = 0;
        float perWidth = 0;

        if (current < 0 || total <= 0)
        {
            return;
        }

        if (current > total)
        {
            current = total;
        }
        RectTransform maskRT;
        // totalWidth is stored here and read later by addDivMark for spacing, so this method must
        // run before it.
        totalWidth = gameObject.getContentSize().x;
        currentValue = current;
        totalValue = total;

        perWidth = totalWidth / totalValue;

        maskOff = currentValue * perWidth;

        maskRight = totalWidth - maskOff;

        maskRT = maskObj.transform as RectTransform;

        if (maskRT != null)
        {
            maskRT.offsetMax = new Vector2(-maskRight, 0);

            if (currentValue == totalValue)
            {
                foregroundObj.setSpriteWithoutChangeSize(fullSprite);
            }
            else
            {
                foregroundObj.setSpriteWithoutChangeSize(leftSprite);
            }
        }
    }

    /// <summary>
    /// Discards the old marks, then places segmentCount-1 clones at (i+1)·width/segmentCount. With
    /// width 300 and 10 segments, marks sit at 30, 60 … 270. One segment or fewer makes no marks.
    /// </summary>
    private void addDivMark(int segmentCount, bool needShow)
    {
        int divCount;
        GameObject cloneObj;
        float divPositionX;

        divMarkContianerObj.removeAllChildren();
        divObjList.Clear();
        

        divCount = segmentCount - 1;
        perDivOff = totalWidth / segmentCount;
        if (divCount > 0)
        {
            for (int i = 0; i < divCount; i++)
            {
                cloneObj = divObj.clone<GameObject>();
                cloneObj.setParent(divMarkContianerObj);
                cloneObj.setAnchorsPoint(new Vector2(0f, 0.5f));
                divPositionX = (i + 1) * perDivOff;
                cloneObj.setPositionX(divPositionX);

                cloneObj.setVisible(needShow);
                divObjList.Add(cloneObj);
            }
        }
    }
    //percent = 64%---》0.64
    public void setProgress(float progress)
    {
        float currnet = 0;
        float total = 0;

        if(progress < 0)
        {
            return;
        }

        if(progress > 1)
        {
            progress = 1;
        }

        this.progress = progress;
        currnet = (int)(progress * 100);
        total = 100;
        segmentCount = 10;
        updateProgress(currnet, total);
        addDivMark(segmentCount, true);
    }
    

    void Start()
    {
    }

    /// <summary>
    /// Each pass adds 0.01 to progress and redraws through setProgress, waiting one second between
    /// passes.
    /// </summary>
    IEnumerator updateProgress()
    {
        while (true)
        {
            if (progress <= 1)
            {
                progress += 0.01f;
                setProgress(progress);
                yield return new WaitForSeconds(1);
            }
            else
            {
                break;
            }
        }
        yield return 0;
    }

    void Update()
    {
        
	}
}
