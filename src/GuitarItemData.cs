// 蓝牙吉他列表里的一台设备
public class GuitarItemData
{
    public string name;
    public BLEDevice device;
    // 0 未连接，1 连接中，2 已连接
    public int conectState;

    /// <summary>
    /// Only the name is set; device stays null and conectState 0, not connected.
    /// </summary>
    public GuitarItemData(string name)
    {
        this.name = name;
    }
}
