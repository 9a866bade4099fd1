/*
 * Holds the signed-in user as a singleton. When the instance is built, it restores the user from
 * PlayerPrefs; SetLoginData persists the user on login. A login is restored only if the flag key
 * exists and both uid and token are non-empty. Both restoring and SetLoginData sign in to
 * analytics and, unless isAppleAccount is true, to the native chat login. Getters return guest
 * values while signed out. LogOut and checkEmchatConflict delete only the flag key, so the next
 * launch starts signed out.
 */
using UnityEngine;
using LitJson;

public class UserHelper : Singleton<UserHelper> 
{
	// 是否已经登录
    public bool isLoggedIn = false;

	// 用户数据，只有当isLoggedIn为true时才有效
	public UserData myUserData;

	const string KEY_IS_LOGGEDIN = "KEY_IS_LOGGEDIN";
	const string KEY_UID 		 = "KEY_UID";
	const string KEY_TOKEN 		 = "KEY_TOKEN";
	const string KEY_TELPHONE 	 = "KEY_TELPHONE";   
	const string KEY_NICKNAME 	 = "KEY_NICKNAME";   
	const string KEY_AVATAR 	 = "KEY_AVATAR";   

	public UserHelper()
	{		
		myUserData = new UserData();
		if ( PlayerPrefs.HasKey(KEY_IS_LOGGEDIN) ) {
			string uid 		= PlayerPrefs.GetString (KEY_UID);
			string token 	= PlayerPrefs.GetString (KEY_TOKEN);
			string telphone = PlayerPrefs.GetString (KEY_TELPHONE);
			string avatar 	= PlayerPrefs.GetString (KEY_AVATAR);
			string nickname = PlayerPrefs.GetString (KEY_NICKNAME);
			if(!string.IsNullOrEmpty(uid) && !string.IsNullOrEmpty(token)) {
				isLoggedIn = true;
				// int.Parse throws if the stored uid is not numeric.
				myUserData.uid 			= int.Parse ( uid);
				myUserData.token 		= token;
				myUserData.telphone		= telphone;
				myUserData.avatar_url 	= avatar;
				myUserData.nickname 	= nickname;

                Umeng.GA.ProfileSignIn(uid);

				if(!isAppleAccount){
					NativeBridgeHelper.LoginEaseMob(uid,token,nickname,avatar);
				}
			}
		}

		// On the first run the sound setting is stored as on (1). Afterwards the stored value is
		// passed to the native side.
		const string SETTING_SOUND = "SOUND-KEY";
		if ( PlayerPrefs.HasKey(SETTING_SOUND) )
		{
			bool bOpen = ( PlayerPrefs.GetInt (SETTING_SOUND) == 1);
			NativeBridgeHelper.SetEaseMobSound(bOpen);
		}
		else
		{
			PlayerPrefs.SetInt(SETTING_SOUND, 1);
			NativeBridgeHelper.SetEaseMobSound(true);
		}
    }

	public bool isLogin
	{
		get
		{
			return isLoggedIn;
		}
	}

	// 未登录时弹出登录界面，返回true（调用方随即中止操作）
	public bool needShowLogin
	{
		get
		{
			if (!isLoggedIn)
			{
				PanelManager.Instance.OpenPanle(UIName.LoginPanel);
			}
			return !isLoggedIn;
		}
	}

	public string UID 
	{
		get 
		{
			if (isLoggedIn) {
				return myUserData.uid.ToString();
			} else {
				// Signed-out requests use "0" as the uid and the fixed guest token below.
				return "0";
			}
		}
	}

	public string TOKEN {
		get {
			if (isLoggedIn) {
				return myUserData.token;
			} else {
				return "YOUR_GUEST_TOKEN";
			}
		}
    }
 
	public string TELPHONE {
		get {
			if ( isLoggedIn ) {
				return myUserData.telphone;
			} else {
				return string.Empty;
			}
		}
	}

	public bool isAppleAccount
	{
		get
		{
			if (myUserData.uid == 69231806)
				return true;
			return false;
		}
	}

	/// <summary>
	/// With saveLocal false the login lives only in memory and is not restored on the next launch.
	/// </summary>
	public void SetLoginData(UserData userData,bool saveLocal = true){
        isLoggedIn = true;
        myUserData = userData;

		if (saveLocal) {
			PlayerPrefs.SetInt (KEY_IS_LOGGEDIN,1);
	        PlayerPrefs.SetString(KEY_UID, userData.uid.ToString());
	        PlayerPrefs.SetString(KEY_TOKEN, userData.token);
			PlayerPrefs.SetString(KEY_TELPHONE, userData.telphone);
			PlayerPrefs.SetString(KEY_AVATAR, userData.avatar_url);
			PlayerPrefs.SetString(KEY_NICKNAME, userData.nickname);
			PlayerPrefs.SetInt("connect_conflict_flag", 0);//重置环信冲突标志
			PlayerPrefs.Save();
		}

		Umeng.GA.ProfileSignIn(userData.uid.ToString());

		if (!isAppleAccount) {
			NativeBridgeHelper.LoginEaseMob (userData.uid.ToString (), userData.token, userData.nickname, userData.avatar_url);
		}
		// This runs after myUserData has been replaced, so it sees the new user.
		APIRequest.resetNativeHeaders ();
    }

	public void reSaveUserData(){
		PlayerPrefs.SetString(KEY_AVATAR, myUserData.avatar_url);
		PlayerPrefs.SetString(KEY_NICKNAME, myUserData.nickname);
		PlayerPrefs.Save();

		// Only avatar and nickname are written again. uid, token and phone keep their stored
		// values.
		NativeBridgeHelper.UpdateUserInfo(Singleton<UserHelper>.Instance.UID,Singleton<UserHelper>.Instance.TOKEN,Singleton<UserHelper>.Instance.myUserData.nickname, Singleton<UserHelper>.Instance.myUserData.avatar_url);
	}

	//退出登录
	public void LogOut()
	{
		isLoggedIn = false;
		// Only the flag is removed. The uid, token and phone keys stay stored, so getSavedPhone
		// still returns the last phone number.
		PlayerPrefs.DeleteKey (KEY_IS_LOGGEDIN);
		PlayerPrefs.Save ();

		APIRequest.resetNativeHeaders ();

        NativeBridgeHelper.Instance.init();
        Umeng.GA.ProfileSignOff();

		NativeBridgeHelper.LogoutEaseMob ();
		Singleton<EventManager>.Instance.LogoutSuccess ();
	}

	//检查登录冲突
	public bool checkEmchatConflict(){
		int conflictFlag = 0;
		conflictFlag = PlayerPrefs.GetInt("connect_conflict_flag");
		Debug.Log ("登录冲突标志为__________________" + conflictFlag);
		// SetLoginData resets this flag to 0. A value of 1 forces this instance to sign out and
		// reports the conflict.
		if (conflictFlag == 1) {
			PlayerPrefs.DeleteKey (KEY_IS_LOGGEDIN);
			isLoggedIn = false;
			return true;
		}

		return false ;
	}

	public string getSavedPhone() {
		string phone = string.Empty ;
		phone = PlayerPrefs.GetString(KEY_TELPHONE);
		return phone;
	}
	
}
