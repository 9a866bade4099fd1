// 当前登录用户
public class MyUserData : Singleton<MyUserData>
{
    public UserData userData
    {
        get
        {
            // Reads through to UserHelper's singleton on every access, so nothing is cached here.
            return Singleton<UserHelper>.Instance.myUserData;
        }
    }
}
