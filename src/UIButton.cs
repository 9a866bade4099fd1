using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 带选中 / 禁用状态的按钮；禁用时按钮不响应点击
/// </summary>
public class UIButton : MonoBehaviour
{
    public bool isSelected { get; private set; }
    public bool isDisable { get; private set; }

    public void setSelected(bool selected)
    {
        isSelected = selected;
    }

    public void setDisable(bool disable)
    {
        isDisable = disable;
        Button button = GetComponent<Button>();
        if (button != null)
            button.interactable = !disable;
    }
}
