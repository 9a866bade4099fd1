/*
 * Shows one guitar in the Bluetooth list: Refresh keeps the data for later lookup and writes its
 * name and connection state.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 蓝牙面板里的一台吉他：名字和连接状态，点 clickthisBtn 连接
/// </summary>
public class BlueGuitarItem : MonoBehaviour
{
    public Button clickthisBtn;
    public Text nameTxt;
    public Text stateTxt;

    /// <summary>
    /// conectState indexes this array, so it must be 0, 1 or 2; any other value throws
    /// IndexOutOfRangeException.
    /// </summary>
    private static readonly string[] stateNames = { "未连接", "连接中", "已连接" };

    public GuitarItemData GuitarData { get; private set; }

    public void Refresh(GuitarItemData data)
    {
        GuitarData = data;
        nameTxt.text = data.name;
        stateTxt.text = stateNames[data.conectState];
    }
}
