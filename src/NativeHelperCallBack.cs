using System;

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
}
