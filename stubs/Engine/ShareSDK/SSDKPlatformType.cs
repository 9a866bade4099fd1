// Stand-in for ShareSDK's platform enum (the only ShareSDK name src uses; sharing goes through the Android bridge).
public enum SSDKPlatformType
{
    SSDKPlatformTypeSinaWeibo = 1,
    SSDKPlatformSubTypeQZone = 6,
    SSDKPlatformSubTypeWechatSession = 22,
    SSDKPlatformSubTypeWechatTimeline = 23,
    SSDKPlatformSubTypeQQFriend = 24,
}
