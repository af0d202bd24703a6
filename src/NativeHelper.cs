/*
 * Reaches the Android activity held in UnityPlayer's static "currentActivity" and calls a method
 * on it by name. Each public method forwards its own name and its arguments, unchanged, through
 * CallActivity. Any answer comes back later as a message to the NativeHelperCallBack object, not
 * as a return value.
 */
using UnityEngine;

/// <summary>
/// Calls into the Android activity (ads, WeChat, device info). Answers come back through
/// NativeHelperCallBack.
/// </summary>
public static class NativeHelper
{
	private static void CallActivity(string methodName, params object[] args)
	{
		// The activity answers through UnitySendMessage("NativeHelperCallBack", ...): its object must exist.
		_ = MonoSingleton<NativeHelperCallBack>.Instance;
		// The class handle is disposed after every call, so each call looks up currentActivity
		// again.
		using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			// The arguments go on in order as a single array; a call with none passes an empty
			// array.
			activity.Call(methodName, args);
		}
	}

	public static void OnShowRewardVideo()
	{
		CallActivity("OnShowRewardVideo");
	}

	public static void OnShowFullScreenVideo()
	{
		CallActivity("OnShowFullScreenVideo");
	}

	public static void OnShowInsertVideo()
	{
		CallActivity("OnShowInsertVideo");
	}

	public static void OnShowBanner(bool show)
	{
		CallActivity("OnShowBanner", show);
	}

	public static void OnWeChatLogin()
	{
		CallActivity("OnWeChatLogin");
	}

	public static void OnWechatShare(string url, string title, string desc, string img)
	{
		CallActivity("OnWechatShare", url, title, desc, img);
	}

	public static void OnReportDeviceInfo()
	{
		CallActivity("OnReportDeviceInfo");
	}

	public static void OnGetDeviceInfo()
	{
		CallActivity("OnGetDeviceInfo");
	}

	public static void OnShowActiveTixian()
	{
		CallActivity("OnShowActiveTixian");
	}
}
