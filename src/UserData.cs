// 登录用户的数据（登录接口返回的 uid、token、头像、昵称）
public class UserData
{
    public int uid;
    public string token;
    public string telphone;
    public string avatar_url;
    public string nickname;
    /// <summary>
    /// Defaults to false, so a new UserData is not VIP until set.
    /// </summary>
    public bool isVIP;
}
