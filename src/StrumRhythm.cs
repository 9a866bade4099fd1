// 节奏的出现方式，按二进制位解析：顺序、乱序
[System.Flags]
public enum StrumRhythm
{
    None = 0,
    Disorder = 1,
    /// <summary>
    /// Bits combine, so 3 sets both Disorder and Inorder.
    /// </summary>
    Inorder = 2,
}
