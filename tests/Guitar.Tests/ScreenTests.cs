using UnityEngine;
using UnityEngine.UI;
using Xunit;

// S4: the canvas matches the screen's width or height by its shape
public class ScreenTests : AppTest
{
    [Theory]
    [InlineData(1334, 750, 1f, 1334f, 750f)]   // the design shape: match the height
    [InlineData(1024, 768, 0f, 1334f, 1000.5f)] // a narrower tablet: match the width
    public void CanvasMatchesTheScreenShape(int width, int height, float match, float realWidth, float realHeight)
    {
        Screen.SetResolution(width, height, true);
        GameObject canvas = GameObject.Find("Canvas");
        UIAdaptive adaptive = canvas.AddComponent<UIAdaptive>();

        Assert.Equal(match, canvas.GetComponent<CanvasScaler>().matchWidthOrHeight);
        Assert.Equal(realWidth, adaptive.GetRealScaleResolution().x, 1);
        Assert.Equal(realHeight, adaptive.GetRealScaleResolution().y, 1);
    }
}
