// Rules of the login and home panels, the timed reward and the sound.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoginHomeTests : GameTest
{
	[Fact]
	public void WeChatLogin_WaitsForTheNativeAnswer_LinksOpenTermsAndPrivacy()
	{
		ToLogin();
		// Without review the login button sits at y -527.5; in review it moves to -370, as the
		// next test checks.
		Assert.Equal(-527.5f, Obj("Canvas/login/Login").transform.localPosition.y);
		Click("Canvas/login/btn1");
		Click("Canvas/login/btn2");
		Assert.True(Logged("OpenURL http://apigame.game-host.example/xiaoxiaole_az/web/fuwutiaokuan?"));
		Assert.True(Logged("OpenURL http://apigame.game-host.example/xiaoxiaole_az/web/app_privacy_policy?"));
		Click("Canvas/login/wxLogin");
		// The login panel stays up right after the WeChat click; home shows only once frames have
		// run and the native answer has come back.
		Assert.True(Shown("Canvas/login"));
		RunUntil(() => Shown("Canvas/home"));
		Assert.False(Shown("Canvas/login"));
		Assert.Equal(1, Data.isLogin);
		Assert.Equal("100001", Data.UID);
		Assert.True(Logged("[Android] WeChat login"));
		// The first login/uid request goes out with an empty uid.
		Assert.Equal("login/uid?uid=", Requests.First(r => r.StartsWith("login/uid")));
	}

	[Fact]
	public void Check1_HidesWeChatAndMoneyFeatures_ShowsNickname_AnswerOpensPractice()
	{
		// Review mode sets Data.Check to 1, hides WeChat login and every money button, and puts
		// the nickname where the coin count would be.
		ToLogin(review: true);
		Assert.Equal(1, Data.Check);
		Assert.False(Shown("Canvas/login/wxLogin"));
		Assert.Equal(-370f, Obj("Canvas/login/Login").transform.localPosition.y);
		Click("Canvas/login/Login");
		RunUntil(() => TextOf("Canvas/home/avatar/count") == "玩家100001");
		foreach (string money in new[] { "avatar/tixian", "inviteBtn", "practiceBtn", "getBtn", "signBtn", "everyBtn", "manybagBtn", "tenBtn" })
			Assert.False(Shown("Canvas/home/" + money), money);
		Assert.False(Shown("Canvas/everyDayRedBagPanel"));
		Click("Canvas/home/man");
		Assert.False(Shown("Canvas/invitePanel"));
		Click("Canvas/home/answerBtn");
		Assert.False(Shown("Canvas/home"));
		Assert.True(Shown("Canvas/practicePanel"));
		RunUntil(() => GameHost.Lookup("Canvas/practicePanel/btn1") != null);
		Click("Canvas/practicePanel/btn1");
		RunUntil(() => TextOf("Canvas/practiceGamePanel/broad/questionbg/question") == "地球绕什么转？");
		Click("Canvas/practiceGamePanel/broad/optionbg/1");
		RunUntil(() => TextOf("Canvas/practiceGamePanel/broad/number") == "第2题");
		Assert.Equal("", TextOf("Canvas/practiceGamePanel/continue/tips"));
		// In review the answer button leads only to practice, so no quiz question is ever
		// requested.
		Assert.Equal(0, Requested("dati/getTi?"));
	}

	[Fact]
	public void TimedReward_NoneLeftToday_SaysComeBackTomorrow()
	{
		ToHome();
		SetServerUser("Lings", 0);
		Click("Canvas/everyDayRedBagPanel/close");
		// Closing the daily bag brings a second core/info reply, carrying the Lings value zeroed
		// on the server.
		RunUntil(() => Replies("core/info") == 2);
		Click("Canvas/home/getBtn");
		PlayerLoop.Run(0.1);
		// A tenth of a second of frames is enough for the toast; no video plays and core/ling is
		// never requested.
		Assert.Equal("明日再来！", Toast);
		Assert.False(Logged("reward video"));
		Assert.Equal(0, Requested("core/ling"));
	}

	[Fact]
	public void Sound_PanelsLowerTheBackground_CloseRestoresItUnlessVoiceIsOff()
	{
		ToHome();
		AudioSource bg = Audio("bgSource");
		// The daily bag panel is open on arrival, so the background volume is already 0.
		Assert.Equal(0f, bg.volume);
		Click("Canvas/everyDayRedBagPanel/close");
		Assert.Equal(1f, bg.volume);
		Click("Canvas/home/signBtn");
		Assert.Equal(0f, bg.volume);
		RunUntil(() => TextOf("Canvas/signPanel/days/today/1") == "+0.1");
		Click("Canvas/signPanel/close");
		Assert.Equal(1f, bg.volume);
		Click("Canvas/home/voice");
		Click("Canvas/home/signBtn");
		PlayerLoop.RunFrame();
		Click("Canvas/signPanel/close");
		// With voice off, closing a panel leaves the background at 0 and muted.
		Assert.Equal(0f, bg.volume);
		Assert.True(bg.mute);
	}
}
