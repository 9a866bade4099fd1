/*
 * Tracks a selected flag that flips on each click of the attached Button unless the button is
 * disabled. It mirrors the disabled flag onto Button.interactable.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 带选中 / 禁用状态的按钮；点击切换选中，禁用时按钮不响应点击
/// </summary>
public class UIButton : MonoBehaviour
{
    public bool isSelected { get; private set; }
    public bool isDisable { get; private set; }

    void Awake()
    {
        // Without a Button component no listener is added, so only setSelected can change the
        // state.
        Button button = GetComponent<Button>();
        if (button != null)
            button.onClick.AddListener(OnClick);
    }

    // 场景里挂在按钮上的点击方法先执行，读到的是点击前的选中状态
    void OnClick()
    {
        if (!isDisable)
            isSelected = !isSelected;
    }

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
