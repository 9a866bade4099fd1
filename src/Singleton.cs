// 普通单例基类：第一次访问 Instance 时 new 一个 T；可以置为 null 以便下次重新创建
public class Singleton<T> where T : new()
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new T();
            }
            return _instance;
        }
        set
        {
            _instance = value;
        }
    }
}
