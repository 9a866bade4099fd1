/*
 * Keeps a selection flag that outside code can read but can only change through setSelected, which
 * stores the value and updates nothing on screen.
 */
using UnityEngine;

/// <summary>
/// 单选按钮（录课编辑器的菜单按钮），记着是否选中
/// </summary>
public class RadioButton : MonoBehaviour
{
    public bool isSelected { get; private set; }

    public void setSelected(bool selected)
    {
        isSelected = selected;
    }
}
