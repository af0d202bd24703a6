// Stand-in for the Android side of the game (Unity's com.unity3d.player.UnityPlayer and the game's
// activity with its ad SDK and WeChat SDK), written for this project. Ads and WeChat are not rebuilt:
// a reward or full-screen video "closes", a WeChat login succeeds and the device info report answers
// with the device's request headers on a later frame, and the rest is logged.
using System.Threading;
using UnityEngine;

namespace com.unity3d.player
{
	public static class UnityPlayer
	{
		/// <summary>The activity that NativeHelper reaches through AndroidJavaClass.GetStatic("currentActivity").</summary>
		public static object currentActivity;

		/// <summary>Queued to the main thread: GameObject.Find(gameObjectName).SendMessage(methodName, message).</summary>
		public static void UnitySendMessage(string gameObjectName, string methodName, string message)
		{
			SynchronizationContext main = SynchronizationContext.Current;
			main.Post(_ =>
			{
				GameObject target = GameObject.Find(gameObjectName);
				if (target == null)
					Debug.LogError("UnitySendMessage: no GameObject " + gameObjectName);
				else
					target.SendMessage(methodName, message);
			}, null);
		}
	}

	public class GameActivity
	{
		private static void Log(string text)
		{
			Debug.Log("[Android] " + text);
		}

		public void OnShowRewardVideo()
		{
			Log("reward video shown");
			UnityPlayer.UnitySendMessage("NativeHelperCallBack", "OnVideoClose", "reward");
		}

		public void OnShowFullScreenVideo()
		{
			Log("full-screen video shown");
			UnityPlayer.UnitySendMessage("NativeHelperCallBack", "OnVideoClose", "fullscreen");
		}

		public void OnShowInsertVideo()
		{
			Log("interstitial shown");
		}

		public void OnShowBanner(bool show)
		{
			Log(show ? "banner shown" : "banner hidden");
		}

		public void OnWeChatLogin()
		{
			Log("WeChat login");
			UnityPlayer.UnitySendMessage("NativeHelperCallBack", "OnWechatLogin", "ok");
		}

		public void OnWechatShare(string url, string title, string desc, string img)
		{
			Log("WeChat share " + url + " | " + title + " | " + desc + " | " + img);
		}

		public void OnReportDeviceInfo()
		{
			Log("device info reported");
			UnityPlayer.UnitySendMessage("NativeHelperCallBack", "OnReportDeviceInfo",
				"{\"os\":\"android\",\"version\":\"3.0.1\",\"channel\":\"standin\",\"User-Agent\":\"StandinDevice/1.0\"}");
		}

		public void OnGetDeviceInfo()
		{
			Log("device info page");
		}

		public void OnShowActiveTixian()
		{
			Log("active withdraw page");
		}
	}
}
