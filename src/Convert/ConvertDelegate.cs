namespace Convert
{
    public delegate T ConvertDelegate<T>(System.IntPtr ptr);
}
