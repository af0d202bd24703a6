using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Receives the activity's answers, sent by UnitySendMessage("NativeHelperCallBack", method, msg).
/// Each action runs once for the answer it waits for.
/// </summary>
public class NativeHelperCallBack : MonoSingleton<NativeHelperCallBack>
{
	public Action onVideoCloseAction;
	public Action onWechatLoginAction;

	public void OnVideoClose(string msg)
	{
		Action action = onVideoCloseAction;
		onVideoCloseAction = null;
		if (action != null)
			action();
	}

	public void OnWechatLogin(string msg)
	{
		Action action = onWechatLoginAction;
		onWechatLoginAction = null;
		if (action != null)
			action();
	}

	/// <summary>The activity's request headers (a JSON object as text), sent after OnReportDeviceInfo.</summary>
	public void OnReportDeviceInfo(string msg)
	{
		JSONNode headers = JSON.Parse(msg);
		Dictionary<string, string> dict = new Dictionary<string, string>();
		foreach (string key in headers.Keys)
			dict[key] = headers[key];
		APIRequest.nativeHeadersDict = dict;
		Debug.Log("nativeHeaders " + msg);
	}
}
