// Rules of the quiz (GamePanel): wrong, timed-out and out-of-chances answers, revive, back and
// withdraw, and the rewards: chest, doubles running out, the cumulative reward and the level finish.
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class QuizTests : GameTest
{
	/// <summary>
	/// Prefix of the three answer option buttons, indexed 0 to 2.
	/// </summary>
	const string Option = "Canvas/game/broad/optionbg/";

	[Fact]
	public void WrongAnswer_MarksBothOptions_ReportsNo_LoseThenNextQuestion()
	{
		ToHome();
		Click("Canvas/home/answerBtn");
		// A wrong first answer marks the chosen option wrong and option 1 right, and reports
		// is=no. The lose panel names question 1. Pressing lose/0 shows question 2 and requests
		// getTi with is_add_ti=1.
		Answer(1, false);
		Assert.Equal(new[] { "optionWrong", "optionRight", "optionNormal" }, Enumerable.Range(0, 3).Select(i => SpriteOf(Option + i)));
		Assert.Equal(1, Requested("dati/result?uid=100001&is=no"));
		RunUntil(() => TextOf("Canvas/game/lose/3") == "本轮失败在第1题");
		Click("Canvas/game/lose/0");
		RunUntil(() => TextOf("Canvas/game/broad/number") == "第2题");
		Assert.False(Shown("Canvas/game/lose"));
		Assert.Equal(1, Requested("dati/getTi?uid=100001&is_add_ti=1"));
	}

	[Fact]
	public void TimedOut_MarksOnlyTheRightOption_ReportsNo_AfterTheCountdownSound()
	{
		// kill_time is set to 1 in the server data, so the answer timer runs out during the test.
		ToHome(DataFile(d => d["kill_time"] = 1));
		Click("Canvas/home/answerBtn");
		RunUntil(() => TextOf(Option + "1/0") == "四个");
		// The countdown sound may play only briefly, so every poll ORs in whether it is playing,
		// until the result is reported or the limit of 3 passes.
		bool countdown = false;
		RunUntil(() =>
		{
			countdown |= Audio("timeSource").isPlaying;
			return Requested("dati/result") == 1;
		}, 3);
		Assert.True(countdown);
		Assert.False(Audio("timeSource").isPlaying);
		Assert.Equal(1, Requested("dati/result?uid=100001&is=no"));
		// A timed-out question marks only the right option; the others stay normal and the timer
		// label shows "0".
		Assert.Equal(new[] { "optionNormal", "optionRight", "optionNormal" }, Enumerable.Range(0, 3).Select(i => SpriteOf(Option + i)));
		Assert.Equal("0", TextOf("Canvas/game/broad/time/time"));
	}

	[Fact]
	public void OutOfChances_RewardVideoAndAddNumBeforeTheLosePanel()
	{
		ToHome();
		Click("Canvas/home/answerBtn");
		// Two wrong answers, each continued from the lose panel, do not request add_num yet.
		for (int n = 1; n <= 2; n++)
		{
			Answer(n, false);
			RunUntil(() => TextOf("Canvas/game/lose/3") == "本轮失败在第" + n + "题");
			Click("Canvas/game/lose/0");
		}
		Assert.Equal(0, Requested("dati/add_num"));
		// The third wrong answer requests add_num once and a type=1 video before the lose panel
		// shows. The getTi reply then reports default_num 3.
		Answer(3, false);
		RunUntil(() => TextOf("Canvas/game/lose/3") == "本轮失败在第3题");
		Assert.True(Shown("Canvas/game/lose"));
		Assert.Equal(1, Requested("dati/add_num"));
		Assert.Equal(1, Requested("video/in?uid=100001&type=1&"));
		Assert.Equal(3, (int)JsonNode.Parse(Fetch("dati/getTi"))["data"]["default_num"]);
	}

	[Fact]
	public void Revive_VideoResetsTheOptionsAndTheQuestionCanBeAnsweredAgain()
	{
		ToHome();
		Click("Canvas/home/answerBtn");
		Answer(1, false);
		RunUntil(() => TextOf("Canvas/game/lose/3") == "本轮失败在第1题");
		// lose/4 revives after a type=9 video. All options are reset to normal, and answering
		// option 1 reports is=ok.
		Click("Canvas/game/lose/4");
		RunUntil(() => !Shown("Canvas/game/lose"));
		Assert.Equal(1, Requested("video/in?uid=100001&type=9&"));
		Assert.All(Enumerable.Range(0, 3), i => Assert.Equal("optionNormal", SpriteOf(Option + i)));
		Click(Option + "1");
		RunUntil(() => Requested("dati/result?uid=100001&is=ok") == 1);
	}

	[Fact]
	public void BackStopsQuizMusicAndRefreshesHome_WithdrawOpensItsPanel()
	{
		ToHome();
		Click("Canvas/everyDayRedBagPanel/close");
		Click("Canvas/home/answerBtn");
		RunUntil(() => TextOf(Option + "1/0") == "四个");
		Assert.True(Audio("gameSource").isPlaying);
		// During the quiz the background source is muted to 0, and back restores it to 1.
		Assert.Equal(0f, Audio("bgSource").volume);
		// The core/info count is taken before back, so the wait below needs a new refresh.
		int refreshes = Requested("core/info");
		Click("Canvas/game/back");
		Assert.False(Shown("Canvas/game"));
		Assert.False(Audio("gameSource").isPlaying);
		Assert.Equal(1f, Audio("bgSource").volume);
		RunUntil(() => Requested("core/info") > refreshes);
		Click("Canvas/home/answerBtn");
		RunUntil(() => Shown("Canvas/game"));
		// The withdraw button inside the game opens tixianPanel and stops the quiz music.
		Click("Canvas/game/tixian/tixian");
		Assert.True(Shown("Canvas/tixianPanel"));
		Assert.False(Audio("gameSource").isPlaying);
	}

	[Fact]
	public void Chest_OpenedAfterVideoAndDoubled_ThirdRightAnswerGoesStraightOn()
	{
		ToHome();
		Click("Canvas/home/answerBtn");
		Answer(1, true);
		// The first right answer shows passBag1, and its close button goes on to question 2.
		RunUntil(() => TextOf("Canvas/game/passBag1/3") != null);
		Click("Canvas/game/passBag1/0");
		Answer(2, true);
		RunUntil(() => TextOf("Canvas/game/passBag/1/2") == "+0.2<size=48></size>");
		// The second right answer shows passBag at +0.2. Opening it costs one type=7 video, hides
		// part 1 and shows part 2 with three doubles left for today.
		Click("Canvas/game/passBag/1/3");
		RunUntil(() => TextOf("Canvas/game/passBag/2/0") == "+0.2<size=48></size>");
		Assert.False(Shown("Canvas/game/passBag/1"));
		Assert.Equal(1, Requested("video/in?uid=100001&type=7&"));
		Assert.Equal("点击翻10倍\n<size=24>今日剩余3次</size>", TextOf("Canvas/game/passBag/2/2/0"));
		// A double multiplies by 10, 0.2 to 2, and the count left drops from 3 to 2.
		Click("Canvas/game/passBag/2/2");
		RunUntil(() => TextOf("Canvas/game/passBag/2/0") == "+2<size=48></size>");
		Assert.Equal("点击翻10倍\n<size=24>今日剩余2次</size>", TextOf("Canvas/game/passBag/2/2/0"));
		// Closing passBag shows a full-screen video and then question 3.
		Click("Canvas/game/passBag/0");
		RunUntil(() => TextOf("Canvas/game/broad/number") == "第3题");
		Assert.True(Logged("[Android] full-screen video shown"));
		Assert.False(Shown("Canvas/game/passBag"));
		Answer(3, true);
		// The third right answer goes straight to question 4 with neither chest panel shown.
		RunUntil(() => TextOf("Canvas/game/broad/number") == "第4题");
		Assert.False(Shown("Canvas/game/passBag") || Shown("Canvas/game/passBag1"));
	}

	[Fact]
	public void RedPacket_DoublesRunOut_ButtonDone_NextPacketHasNoDouble()
	{
		ToHome();
		Click("Canvas/home/answerBtn");
		Answer(1, true);
		// For left = 2, 1, 0 the double button is clicked once it accepts a click. The test then
		// waits until r_double has been requested and answered 1, 2 and 3 times, so each reply
		// lands before the next click.
		for (int left = 2; left >= 0; left--)
		{
			RunUntil(() => GameHost.Click("Canvas/game/passBag1/5") == null);
			RunUntil(() => Requested("dati/r_double") == 3 - left && Replies("dati/r_double") == 3 - left);
		}
		// After three tenfold doubles the amount reads 100, and the button shows the done sprite
		// and is disabled.
		Assert.Equal("+<size=72>100</size>", TextOf("Canvas/game/passBag1/3"));
		Assert.Equal("doubleDoneBtn", SpriteOf("Canvas/game/passBag1/5"));
		Assert.Equal("Canvas/game/passBag1/5 is not enabled", GameHost.Click("Canvas/game/passBag1/5"));
		Click("Canvas/game/passBag1/0");
		Answer(2, true);
		RunUntil(() => TextOf("Canvas/game/passBag/1/2") == "+0.2<size=48></size>");
		Click("Canvas/game/passBag/0");
		Answer(3, true);
		Answer(4, true);
		RunUntil(() => Shown("Canvas/game/passBag1"));
		// The next packet, shown after question 4, has no double button.
		Assert.False(Shown("Canvas/game/passBag1/5"));
	}

	[Fact]
	public void FiveRightAnswers_CumulativeReward_ThenHomeUnlocksActiveWithdrawTenBagAndTipsBag()
	{
		ToHome();
		Click("Canvas/home/answerBtn");
		Answer(1, true);
		RunUntil(() => TextOf("Canvas/game/passBag1/3") != null);
		Click("Canvas/game/passBag1/0");
		Answer(2, true);
		RunUntil(() => TextOf("Canvas/game/passBag/1/2") != null);
		Click("Canvas/game/passBag/0");
		Answer(3, true);
		Answer(4, true);
		RunUntil(() => Shown("Canvas/game/passBag1"));
		Click("Canvas/game/passBag1/0");
		Answer(5, true);
		RunUntil(() => Shown("Canvas/game/passBag"));
		Click("Canvas/game/passBag/0");
		// Closing the fifth answer's passBag opens the cumulative reward panel leiji.
		RunUntil(() => Shown("Canvas/game/leiji"));
		// Opening it costs one type=10 video and shows +0.5. The double turns it into +5, and
		// closing it shows question 6.
		Click("Canvas/game/leiji/1/7");
		RunUntil(() => TextOf("Canvas/game/leiji/2/1") == "+0.5<size=48></size>");
		Assert.Equal(1, Requested("video/in?uid=100001&type=10&"));
		Click("Canvas/game/leiji/2/7");
		RunUntil(() => TextOf("Canvas/game/leiji/2/1") == "+5<size=48></size>");
		Click("Canvas/game/leiji/0");
		RunUntil(() => TextOf("Canvas/game/broad/number") == "第6题");
		Assert.False(Shown("Canvas/game/leiji"));
		Click("Canvas/game/back");
		// Back on home, five right answers show activeBtn and tenBtn, and the tips bag reads
		// "5/5".
		RunUntil(() => Shown("Canvas/home/activeBtn"));
		Assert.True(Shown("Canvas/home/tenBtn"));
		Assert.Equal("5/5", TextOf("Canvas/home/tips/bag/1"));
		Click("Canvas/home/activeBtn");
		Assert.True(Logged("[Android] active withdraw page"));
		Click("Canvas/home/tenBtn");
		Assert.True(Shown("Canvas/tenRedBagPanel"));
		Click("Canvas/home/tips/bag");
		Assert.True(Shown("Canvas/tixianPanel"));
		// The home checks core/is_five once. After the daily bag panel is closed, the tips are
		// hidden.
		RunUntil(() => Requested("core/is_five") == 1);
		Click("Canvas/everyDayRedBagPanel/close");
		RunUntil(() => !Shown("Canvas/home/tips"));
	}

	[Fact]
	public void LevelFinish_ShareVideosThenClaim_BackHome_NextLevelFinishesTheSameWay()
	{
		// The question list is cut to a copy of its first question, so a single right answer
		// finishes the level.
		ToHome(DataFile(d => d["questions"] = new JsonArray(d["questions"][0].DeepClone())));
		Click("Canvas/home/answerBtn");
		Answer(1, true);
		RunUntil(() => TextOf("Canvas/game/passBag1/3") != null);
		Click("Canvas/game/passBag1/0");
		RunUntil(() => TextOf("Canvas/game/finish/1/2") == "+0.1<size=48></size>");
		Click("Canvas/game/finish/1/5");
		// The share button logs the invite URL together with the title "百万答题".
		RunUntil(() => Logged("[Android] WeChat share http://127.0.0.1:" + Server.Port + "/az_baiwandati/invite?uid=100001&from=0&qd=1 | 百万答题"));
		// Each video click raises the watched count by one, from 1 to 3. A fourth click then
		// claims the reward: a toast appears, the finish and game panels close, and one end_draw
		// request and one type=6 video request are counted.
		for (int seen = 1; seen <= 3; seen++)
		{
			Click("Canvas/game/finish/1/4");
			RunUntil(() => TextOf("Canvas/game/finish/1/3") == "看3条视频领最高100现金 <color=#F03838FF>(已看" + seen + "条)</color>");
		}
		Click("Canvas/game/finish/1/4");
		RunUntil(() => Toast == "奖励已领取!");
		Assert.False(Shown("Canvas/game/finish"));
		Assert.False(Shown("Canvas/game"));
		Assert.Equal(1, Requested("dati/end_draw"));
		Assert.Equal(1, Requested("video/in?uid=100001&type=6&"));

		// These fields are set on the test server's user before the second level is started.
		foreach ((string field, object value) in new (string, object)[] { ("Done", 0), ("Right", 0), ("EndVideos", 3), ("EndGot", false) })
			SetServerUser(field, value);
		int questions = Replies("dati/getTi");
		Click("Canvas/home/answerBtn");
		// The second level waits for two more getTi replies after the one taken before the button
		// was pressed.
		RunUntil(() => Replies("dati/getTi") == questions + 2);
		Answer(1, true);
		RunUntil(() => Shown("Canvas/game/passBag1"));
		Click("Canvas/game/passBag1/0");
		RunUntil(() => TextOf("Canvas/game/finish/1/3") == "看3条视频领最高100现金 <color=#F03838FF>(已看0条)</color>");
		Click("Canvas/game/finish/1/5");
		// Extra time after at least two shares confirms that exactly two were logged. The finish
		// button keeps finishGetBtn, and one click counts one video.
		RunUntil(() => Count("[Android] WeChat share") >= 2);
		PlayerLoop.Run(0.3);
		Assert.Equal(2, Count("[Android] WeChat share"));
		Assert.Equal("finishGetBtn", SpriteOf("Canvas/game/finish/1/4"));
		Click("Canvas/game/finish/1/4");
		RunUntil(() => TextOf("Canvas/game/finish/1/3") == "看3条视频领最高100现金 <color=#F03838FF>(已看1条)</color>");
	}
}
