/*
 * Drives a circular progress display. Awake finds the child image and text objects, and every
 * later call depends on them. Each setUpProgress overload sets the ring's fill and writes both a
 * percentage text and a "current/total" text. setShowMode then chooses which of the two texts is
 * visible. Start draws an empty ring in percentage mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class CircleProgressBar : MonoBehaviour
{
    private GameObject backImgObj;
    private GameObject foreImgObj;
    private GameObject progressTextObj;
    private GameObject currentValueObj;
    private GameObject totalValueObj;

    private Image foreImg;

    private int currentValue;

    private int totalValue;

    private float progress;

    void Awake()
    {
        backImgObj = gameObject.getChildByName("BackImg");
        foreImgObj = gameObject.getChildByName("ForeImg");
        progressTextObj = gameObject.getChildByName("ProgressText");
        currentValueObj = gameObject.getChildByName("CurrentValueText");
        totalValueObj = gameObject.getChildByName("TotalValueText");

        foreImg = foreImgObj.GetComponent<Image>();
    }

    /// <summary>
    /// Expects a fraction. Negative input is ignored, and values above 1 are not clamped. The
    /// percentage truncates, so 0.678 shows 67%. This overload always switches to percentage mode.
    /// </summary>
    public void setUpProgress(float progress)
    {
        int percent = 0;
        if(progress < 0)
        {
            return;
        }
        percent = (int)(progress * 100);

        currentValue = percent;
        totalValue = 100;
        progressTextObj.setText(percent + "%");

        currentValueObj.setText(currentValue + string.Empty);
        totalValueObj.setText("/" + totalValue);

        foreImg.fillAmount = progress;

        setShowMode(false);
    }


    public void setUpProgress(int currentValue, int totalValue, bool bShowValue)
    {
        int percent = 0;
        // Rejecting totalValue <= 0 keeps the division below from dividing by zero.
        if(currentValue < 0 || totalValue <= 0)
        {
            return;
        }

        // Multiplying by 1f forces float division; 3 of 8 gives 0.375, shown as 37% or "3" and
        // "/8".
        progress = currentValue / (totalValue * 1f);
        percent = (int)(progress * 100);

        currentValueObj.setText(currentValue + string.Empty);
        totalValueObj.setText("/" + totalValue);
        progressTextObj.setText(percent + "%");


        foreImg.fillAmount = progress;

        setShowMode(bShowValue);
    }

    /// <summary>
    /// Exactly one display is visible: the value pair when true, the percentage text when false.
    /// </summary>
    public void setShowMode(bool bShowValue)
    {
        if (bShowValue)
        {
            currentValueObj.setVisible(true);
            totalValueObj.setVisible(true);
            progressTextObj.setVisible(false);
        }
        else
        {
            currentValueObj.setVisible(false);
            totalValueObj.setVisible(false);
            progressTextObj.setVisible(true);
        }
    }






    void Start()
    {
        setUpProgress(0);
	}
	
	void Update ()
	{
	    
	}
}
