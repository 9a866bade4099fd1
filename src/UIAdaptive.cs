/*
 * Chooses whether the CanvasScaler matches width or height against a 1334 by 750 reference, and
 * stores the resulting canvas size in realScaleResolution.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 屏幕适配器
/// </summary>
public class UIAdaptive : MonoBehaviour
{

    [SerializeField] private Vector2 realScaleResolution;
    public float standard_width = 1334;
    public float standard_height = 750;

    /// <summary>
    /// 返回真实的屏幕分辨率
    /// </summary>
    /// <returns></returns>
    public Vector2 GetRealScaleResolution()
    {
        return realScaleResolution;
    }

    void Awake()
    {

        float current_width = 0;
        float current_height = 0;
        float mathc = 0;

        current_width = Screen.width;
        current_height = Screen.height;

        float standard_aspect = standard_width / standard_height;//标准屏幕宽高比

        float current_aspect = current_width / current_height;//设备屏幕宽高比

        // Screens narrower than the reference match width, so 4:3 gives about 1334 by 1000. Equal
        // or wider screens match height, so 2436 by 1125 gives about 1624 by 750.
        if (current_aspect < standard_aspect)
        {
            mathc = standard_aspect / current_aspect;

        }

        CanvasScaler scaler = transform.GetComponent<CanvasScaler>();
        if (mathc == 0)
        {
            scaler.matchWidthOrHeight = 1; //适配高度
            this.realScaleResolution = new Vector2(standard_height * current_aspect, standard_height);

        }
        else
        {
            scaler.matchWidthOrHeight = 0; //适配宽度
            this.realScaleResolution = new Vector2(standard_width, standard_width / current_aspect);
        }
    }

}
