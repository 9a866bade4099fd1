/*
 * Drives one beat marker made of three sub-images: its mode sets how many of them show, and
 * showHighLight fades their shared colour from a highlight back toward a dim default. init must
 * run first to find the images. showInit then sets scale, mode and default colour, and switchMode
 * steps the mode through a fixed cycle.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class TempoItem : MonoBehaviour
{
    private const int itemCount = 3;

    private GameObject itemObj;
    private bool isHighLight = false;
    /// <summary>
    /// highlightCor has the same RGB as the default at full alpha, and highlightCor1 has a
    /// different RGB at full alpha.
    /// </summary>
    private Color32 deflautCor = new Color32(0xE5, 0x40, 0x78, 0x66);
    private Color32 highlightCor = new Color32(0xE5, 0x40, 0x78, 0xFF);
    private Color32 highlightCor1 = new Color32(0x68, 0xF0, 0xF0, 0xFF);
    private GameObject[] objArr = new GameObject[itemCount];
    private float scaleX = 1;
    private TempoMode mode = TempoMode.Strong;

    public TempoMode getMode()
    {
        return mode;
    }

    void Start()
    {
    }

    public void init(GameObject obj)
    {
        itemObj = obj;
        for (int i = 0; i < itemCount; i++)
        {
            // Each image is found at SubItem1 to SubItem3 and then that object's child Image.
            objArr[i] = obj.getChildByName("SubItem" + (i + 1)).getChildByName("Image");
        }
    }

    public TempoMode switchMode()
    {
        int i = (int) mode;
        i++;
        i %= 4;
        // The cycle runs None, Weak, SecondStrong, Strong and back to None.
        if (mode == TempoMode.None)
        {
            mode = TempoMode.Weak;
        }
        else if (mode == TempoMode.Weak)
        {
            mode = TempoMode.SecondStrong;
        }
        else if (mode == TempoMode.SecondStrong)
        {
            mode = TempoMode.Strong;
        }
        else if (mode == TempoMode.Strong)
        {
            mode = TempoMode.None;
        }

        showMode(mode);
        return mode;
    }

    void showMode(TempoMode mode)
    {
        // The mode's integer value is the number of images shown: image i shows when i is below
        // it, so a value of 3 or more shows all three.
        var index = (int) mode;
        for (int i = 0; i < itemCount; i++)
        {
            objArr[i].setVisible(i < index);
        }
    }

    public void showInit(float scale, TempoMode tempoMode)
    {
        scaleX = scale;
        mode = tempoMode;
        itemObj.setVisible(true);
        itemObj.setScaleX(scale);

        for (int i = 0; i < itemCount; i++)
        {
            objArr[i].setColor(deflautCor);
        }

        showMode(tempoMode);
    }

    public void showHighLight(bool highlight, float period, int blinkingMode = 0)
    {
        isHighLight = highlight;
        if (highlight)
        {
            // With blinkingMode 1, highlighting fades from highlightCor1 and unhighlighting fades
            // from highlightCor. Otherwise highlighting fades from highlightCor and unhighlighting
            // sets the default at once.
            if (blinkingMode == 1)
            { 
                StartCoroutine(showHLHB(period, highlightCor1));
            }
            else
            {
                StartCoroutine(showHLHB(period, highlightCor));
            }
        }
        else
        {
            if (blinkingMode == 1)
            {
                StartCoroutine(showHLHB(period, highlightCor));
            }
            else
            {
              for (int i = 0; i < itemCount; i++)
              {
                objArr[i].setColor(deflautCor);
              }  
            }
    
        }
    }

    IEnumerator showHLHB(float period, Color32 hColor)
    {
        float totalTime = 0;
        // Each channel is hColor minus the elapsed fraction of its distance to the default, so
        // elapsed 0 gives hColor and elapsed period gives the default. For alpha 255 to 102, half
        // the period gives 255 - 76 = 179.
        var rOff = hColor.r - deflautCor.r;
        var gOff = hColor.g - deflautCor.g;
        var bOff = hColor.b - deflautCor.b;
        var aOff = hColor.a - deflautCor.a;
        Color32 tmpCor = new Color32(deflautCor.r, deflautCor.g, deflautCor.b, deflautCor.a);
        while (true)
        {
            var rf = hColor.r - (int) ((totalTime / period) * rOff);
            var gf = hColor.g - (int) ((totalTime / period) * gOff);
            var bf = hColor.b - (int) ((totalTime / period) * bOff);
            var af = hColor.a - (int) ((totalTime / period) * aOff);
            tmpCor = UtilTools.getColor(rf, gf, bf, af);
            for (int i = 0; i < itemCount; i++)
            {
                objArr[i].setColor(tmpCor);
            }

            // Only the first pass holds the full highlight, for a quarter of the period, and then
            // jumps elapsed time by a third so the fade starts partway.
            if (totalTime == 0)
            {
                totalTime += (period / itemCount);
                yield return new WaitForSeconds(period / (itemCount + 1));
            }

            // Elapsed time runs at twice real time, so the rest of the fade takes about half its
            // nominal length. The loop stops once past period, without setting the exact default.
            totalTime += (Time.deltaTime * 2);
            if (totalTime > period)
            {
                break;
            }

            yield return 0;
        }

        yield return 0;
    }

    public void hidden()
    {
        itemObj.setVisible(false);
    }

    void Update()
    {
    }
}
