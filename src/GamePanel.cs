/*
 * Runs a timed quiz round as a Unity UI panel. On enable it fetches a question, builds up to four
 * answer buttons and counts down the server-supplied time limit in Update. A right tap, a wrong
 * tap or the timer running out each report the result once, guarded by hasFinished, and the server
 * reply decides what follows: a red-packet chest, a normal chest, the lose panel or the next
 * question. Many reward steps play a native video first and continue in
 * NativeHelperCallBack.onVideoCloseAction, a shared slot that each step reassigns. The closeType
 * field, set from the result reply, tells each popup's close button whether to load the next
 * question, open the accumulated reward panel or show the round-finished panel.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using DG.Tweening;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class GamePanel : MonoBehaviour
{
    /// <summary>
    /// Static handle to the panel, assigned in Start.
    /// </summary>
    public static GamePanel Instance;

    /// <summary>
    /// Text colour of an unanswered option, RGB 205/87/0 scaled into Unity's 0–1 range. The answer
    /// handlers switch option text to answercolor, and GetQuestion and the revive path set it back
    /// to this colour.
    /// </summary>
    private Color normalcolor = new Color(205 / 255f, 87 / 255f, 0 / 255f, 1);
    private Color answercolor = Color.white;

    /// <summary>
    /// Option backgrounds: normalSpr marks an untouched option, rightSpr marks the correct one
    /// after any answer or timeout, and wrongSpr marks the option the player picked wrongly.
    /// </summary>
    public Sprite normalSpr;
    public Sprite rightSpr;

    public Sprite wrongSpr;
    /// <summary>
    /// Double-button looks for both chests, by index: 0 while doubling is offered, 1 after a
    /// successful double, and 2 once the button is disabled because no further double is possible.
    /// </summary>
    public Sprite[] passbagBtnSpr;

    /// <summary>
    /// leijiBtnSpr uses the same 0/1/2 meaning on the accumulated reward panel. finishBtnSpr holds
    /// 0 for a claimable finish button and 1 for a claimed one.
    /// </summary>
    public Sprite[] leijiBtnSpr;
    public Sprite[] finishBtnSpr;

    /// <summary>
    /// Resolved by path in Start. A missing path makes the GetComponent calls there throw.
    /// </summary>
    Button tixianBtn;
    Button backBtn;
    /// <summary>
    /// countText shows tcash and cash, numberText the question number, rightCountText the ok_ti
    /// count, and timeText the whole seconds left.
    /// </summary>
    Text countText;
    Text timeText;
    Text numberText;
    Text rightCountText;

    /// <summary>
    /// questionText holds the issue text. optionTrans is the parent of the option buttons, and each
    /// button has its label Text as child 0.
    /// </summary>
    Text questionText;
    Transform optionTrans;

    /// <summary>
    /// These popups are driven by child index throughout the class, so reordering their children in
    /// the hierarchy changes which element each call touches.
    /// </summary>
    Transform passBagTrans; //普通宝箱
    Transform passBagTrans1; //红包宝箱
    Transform loseTrans;
    Transform leijiTrans;
    Transform continueTrans;
    Transform finishTrans;

    /// <summary>
    /// Seconds left on the current question. It starts at 30 and OnEnable resets it to 30, but
    /// GetQuestion overwrites it with the server's kill_time once a question arrives. totalTime
    /// keeps that value so the revive path can restart the same countdown.
    /// </summary>
    private float time = 30;
    private float totalTime;
    /// <summary>
    /// 1-based position of the correct option as sent by the server. Every lookup subtracts one, so
    /// a result of 3 means option child 2.
    /// </summary>
    private int rightNum;
    /// <summary>
    /// True whenever no question is live: before the first reply, after any answer or timeout, and
    /// after the withdraw button is tapped. It freezes the countdown, silences the tick sound and
    /// makes option taps do nothing. Only a successful GetQuestion and the revive path set it back
    /// to false.
    /// </summary>
    public bool hasFinished = true;
    /// <summary>
    /// Chest reward from the result reply. It is shown on the normal chest before that chest is
    /// claimed.
    /// </summary>
    private float passbagMoney;
    /// <summary>
    /// Id for the next chest double request, shared by both chest types. The red-packet flow fills
    /// it from r_double_id and the normal chest from double_id. An empty id after a double disables
    /// the double button.
    /// </summary>
    private string passbagDoubleID;

    /// <summary>
    /// Same role as passbagDoubleID, but for the accumulated reward panel; it is read from
    /// double_id.
    /// </summary>
    private string leijiDoubleID;

    //current Question num
    private int currentNum;
    /// <summary>
    /// Taken from is_video in the question reply. When it is set, closing a chest or the lose panel
    /// first shows a full-screen video, and the panel continues only in the video-close callback.
    /// </summary>
    private bool isSeeVideo;
    /// <summary>
    /// Reset to -1 on each result reply. After that, is_red may set it to 1 and is_end may set it
    /// to 3. is_end is checked last, so a reply with both flags yields 3.
    /// </summary>
    private int closeType = -1; //-1:无 1:累计奖励 3:关卡完成

    /// <summary>
    /// Red-packet amount from the result reply. It is sent back as r_money when the red-packet
    /// chest is closed.
    /// </summary>
    private float r_money; //领取的红包钱


    /// <summary>
    /// Mirrors is_video_cha from the question reply; when set, an interstitial video is shown as
    /// soon as the question loads.
    /// </summary>
    private bool isShowInsertVideo;
    private bool isDou;
    /// <summary>
    /// Read from stop_num. OnShowPassBag1 offers the double button only when this is nonzero.
    /// </summary>
    private int douTime; //剩余多少次

    /// <summary>
    /// Looks up every child the panel drives and binds the back and withdraw buttons. When
    /// ApplicationData.Check equals 1, the whole withdraw group is hidden; that group is the
    /// withdraw button's parent and also holds the cash count.
    /// </summary>
    void Start()
    {
        Instance = this;
        backBtn = transform.Find("back").GetComponent<Button>();
        tixianBtn = transform.Find("tixian/tixian").GetComponent<Button>();
        countText = transform.Find("tixian/count").GetComponent<Text>();
        numberText = transform.Find("broad/number").GetComponent<Text>();
        rightCountText = transform.Find("broad/rightNum").GetComponent<Text>();
        timeText = transform.Find("broad/time/time").GetComponent<Text>();
        questionText = transform.Find("broad/questionbg/question").GetComponent<Text>();
        optionTrans = transform.Find("broad/optionbg");
        passBagTrans = transform.Find("passBag");
        passBagTrans1 = transform.Find("passBag1");
        loseTrans = transform.Find("lose");
        leijiTrans = transform.Find("leiji");
        continueTrans = transform.Find("continue");
        finishTrans = transform.Find("finish");
        backBtn.onClick.AddListener(OnClickBackBtn);
        tixianBtn.onClick.AddListener(OnClickTixian);
        if (Singleton<ApplicationData>.Instance.Check == 1)
            tixianBtn.transform.parent.gameObject.SetActive(false);
        else
            tixianBtn.transform.parent.gameObject.SetActive(true);
    }

    /// <summary>
    /// Axis for the spinning element on the red-packet chest. Update turns child 1 of passBag1
    /// about this axis at 50 degrees per second, every frame, even while that chest is hidden.
    /// </summary>
    private Vector3 rotaVec = new Vector3(0, 0, -30);

    /// <summary>
    /// Drives the per-question countdown. The clock only falls while a question is live. The label
    /// shows truncated whole seconds, so 19.7 shows as 19. Below 20 seconds the tick sound plays
    /// until the question ends.
    /// </summary>
    void Update()
    {
        if (!hasFinished) time -= Time.deltaTime;
        passBagTrans1.GetChild(1).Rotate(rotaVec, Time.deltaTime * 50);
        timeText.text = ((int)time).ToString();
        // A timeout counts as a wrong answer on the correct option, with istimeout set. Time is
        // clamped to 0 first. Because OnAnswerWrong then sets hasFinished, the clock stops at 0
        // and this branch reports only once.
        if (time < 0)
        {
            time = 0;
            OnAnswerWrong(rightNum - 1, true);
            MonoSingleton<AudioManager>.Instance.StopTimeAudio();
        }
        else if (time < 20)
        {
            // With no live question, the tick sound is stopped every frame instead of played.
            if (hasFinished)
            {
                MonoSingleton<AudioManager>.Instance.StopTimeAudio();
                return;
            }
            MonoSingleton<AudioManager>.Instance.PlayTimeAudio("time");
        }
    }

    /// <summary>
    /// Runs each time the panel is shown, including after the back button deactivated it. It
    /// requests a question with is_add_ti set to "0", whereas every later request from this class
    /// sends "1".
    /// </summary>
    void OnEnable()
    {
        time = 30;
        MonoSingleton<AudioManager>.Instance.PlayGameAudio("game");
        GetQuestion("0");
        NativeHelper.OnShowBanner(true);
    }

    /// <summary>
    /// Requests a question from dati/getTi and rebuilds the board from the reply. The banner is
    /// hidden and then shown again on each call. On success it restarts the countdown at kill_time,
    /// opens the question for answers and rewires every visible option. On failure it only logs,
    /// leaving hasFinished and the old board as they were.
    /// </summary>
    void GetQuestion(string str = "1")
    {
        NativeHelper.OnShowBanner(false);
        NativeHelper.OnShowBanner(true);
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dic.Add("is_add_ti", str);
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "dati/getTi", dic, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                // Reply fields used here: curr_ti is the question number, tcash and cash fill the
                // balance label, ok_ti is the count answered right, kill_time is the time limit,
                // and ti carries issue, result, count and the check array of option texts.
                JSONNode jsonData = JSON.Parse(responseText)["data"];
                currentNum = jsonData["curr_ti"];
                countText.text = (string)jsonData["tcash"] + "\n≈<size=20>" + (string)jsonData["cash"] + "元</size>";
                numberText.text = "第" + currentNum + "题";
                rightCountText.text = (string)jsonData["ok_ti"] + "题";
                totalTime = jsonData["kill_time"].AsFloat;
                isSeeVideo = jsonData["is_video"].AsInt == 1;
                time = totalTime;
                hasFinished = false;
                questionText.text = jsonData["ti"]["issue"];
                // result arrives 1-based, so option i is correct when i equals rightNum - 1.
                rightNum = jsonData["ti"]["result"];


                isShowInsertVideo = jsonData["is_video_cha"].AsInt == 1;
                if (isShowInsertVideo) NativeHelper.OnShowInsertVideo();

                // Hides all four slots first, so a question with fewer options, for example count
                // 3, leaves the fourth slot hidden instead of showing stale text.
                for (int i = 0; i < 4; i++)
                {
                    optionTrans.GetChild(i).gameObject.SetActive(false);
                }

                // count must not exceed the number of option children under optionbg, because each
                // index goes straight into GetChild. Each slot is reset to the unanswered look,
                // since the previous question may have left right or wrong sprites on it.
                for (int i = 0; i < (int)jsonData["ti"]["count"]; i++)
                {
                    optionTrans.GetChild(i).gameObject.SetActive(true);
                    optionTrans.GetChild(i).GetComponent<Image>().sprite = normalSpr;
                    optionTrans.GetChild(i).GetChild(0).GetComponent<Text>().color = normalcolor;
                    optionTrans.GetChild(i).GetChild(0).GetComponent<Text>().text = jsonData["ti"]["check"][i];
                    // Buttons are reused across questions, so old listeners are dropped before the
                    // new ones are bound. Otherwise one tap would also fire the previous
                    // question's handlers.
                    optionTrans.GetChild(i).GetComponent<Button>().onClick.RemoveAllListeners();
                    if (i == rightNum - 1)
                    {
                        // A per-iteration copy is needed because lambdas capture variables, and
                        // the for-loop counter is one variable shared by all iterations. Capturing
                        // i directly would give every button the final value.
                        var index = i;
                        optionTrans.GetChild(i).GetComponent<Button>().onClick.AddListener(() =>
                        {
                            MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
                            OnAnswerRight(index);
                        });
                    }
                    else
                    {
                        var index = i;
                        optionTrans.GetChild(i).GetComponent<Button>().onClick.AddListener(() =>
                        {
                            MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
                            OnAnswerWrong(index);
                        });
                    }
                }
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });
    }

    /// <summary>
    /// Leaves the quiz: hides the banner, stops the tick sound and deactivates the panel, so the
    /// next activation runs OnEnable and fetches a fresh question. Background volume goes back to
    /// full only when HomePanel.isVoicePlay is set. The RefreshInfo event is sent last, after the
    /// panel is already inactive. The finish panel's close button and a successful final claim also
    /// leave through here.
    /// </summary>
    void OnClickBackBtn()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        NativeHelper.OnShowBanner(false);
        MonoSingleton<AudioManager>.Instance.StopTimeAudio();
        gameObject.SetActive(false);
        MonoSingleton<AudioManager>.Instance.PlayGameAudio("");
        if (HomePanel.Instance.isVoicePlay)
        {
            MonoSingleton<AudioManager>.Instance.SetBgVolume(1f);
        }

        MonoSingleton<EventManager>.Instance.Send("RefreshInfo");
    }

    /// <summary>
    /// Pauses play by setting hasFinished, which stops the countdown and blocks option taps, then
    /// opens the sibling tixianPanel. In this class only a later GetQuestion or the revive path
    /// clears hasFinished again.
    /// </summary>
    void OnClickTixian()
    {
        hasFinished = true;
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        MonoSingleton<AudioManager>.Instance.PlayGameAudio("");
        NativeHelper.OnShowBanner(false);
        transform.parent.Find("tixianPanel").gameObject.SetActive(true);
    }

    /// <summary>
    /// The hasFinished guard makes the first event win: a second tap, or a timeout in the same
    /// frame, is ignored. Only the tapped option is recoloured before the result is reported.
    /// </summary>
    void OnAnswerRight(int index)
    {
        if (hasFinished) return;
        optionTrans.GetChild(index).GetComponent<Image>().sprite = rightSpr;
        optionTrans.GetChild(index).GetChild(0).GetComponent<Text>().color = answercolor;
        hasFinished = true;
        OnReportResult("ok");
    }

    /// <summary>
    /// Highlights the correct option, then marks the tapped one as wrong. On timeout the index
    /// passed in is the correct option itself, so the wrong-marking is skipped and the right sprite
    /// stays on it.
    /// </summary>
    void OnAnswerWrong(int index, bool istimeout = false)
    {
        if (hasFinished) return;
        // Assumes result points at one of the options that GetQuestion showed.
        optionTrans.GetChild(rightNum - 1).GetComponent<Image>().sprite = rightSpr;
        optionTrans.GetChild(rightNum - 1).GetChild(0).GetComponent<Text>().color = answercolor;
        if (!istimeout)
        {
            optionTrans.GetChild(index).GetComponent<Image>().sprite = wrongSpr;
            optionTrans.GetChild(index).GetChild(0).GetComponent<Text>().color = answercolor;
        }

        hasFinished = true;
        OnReportResult("no");
    }

    /// <summary>
    /// Reports ok or no to dati/result and picks the next step from the reply. When defalut_num is
    /// 0, a reward video plays first, and routing waits for it to close and for video/in and
    /// dati/add_num requests. Otherwise routing happens at once. On a right answer, red 1 opens the
    /// red-packet chest, 2 the normal chest and 3 loads the next question; any other value opens
    /// nothing. A wrong answer opens the lose panel.
    /// </summary>
    void OnReportResult(string result)
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dic.Add("is", result);
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "dati/result", dic, (apiRequest2, isSuccess2, responseText2) =>
        {
            if (isSuccess2)
            {
                JSONNode jsonNode = JSON.Parse(responseText2);
                JSONNode jsonData = jsonNode["data"];


                // passbagMoney and closeType are refreshed on every reply, before any popup is
                // shown.
                passbagMoney = jsonData["money"];
                closeType = -1;
                if (jsonData["defalut_num"].AsInt == 0)
                {
                    // jsonData and result are captured by the closure and read only when the video
                    // closes, by which time closeType below has already been set.
                    NativeHelper.OnShowRewardVideo();
                    // Assigning replaces any earlier handler in the shared slot, so only this
                    // continuation is pending.
                    MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
                    {
                        Dictionary<string, string> dic2 = new Dictionary<string, string>();
                        dic2.Add("uid", Singleton<ApplicationData>.Instance.UID);
                        dic2.Add("type", "1");
                        dic2.Add("online_time", Singleton<ApplicationData>.Instance.Time.ToString());
                        dic2.Add("kill_pass", Singleton<ApplicationData>.Instance.CURRENT_LEVEL.ToString());
                        // code is a six-digit random number (the upper bound is exclusive, so
                        // 100000 to 999999). It is followed by UtilTools.EncryptString of "sb1" +
                        // indexk + UID, and then indexk itself, two digits from 10 to 99. For
                        // indexk 42 and random 123456, the text starts with 123456, the hashed
                        // input begins "sb142", and the text ends with 42. The digit after sb
                        // matches the type field.
                        int indexk = UnityEngine.Random.Range(10, 100);
                        dic2.Add("code", UnityEngine.Random.Range(100000, 1000000) +
                                          UtilTools.EncryptString("sb1" + indexk + Singleton<ApplicationData>.Instance.UID) + indexk);
                        // The video/in report is fire-and-forget, and dati/add_num is sent without
                        // waiting for it, so the two requests may complete in either order.
                        APIRequest.Create("").Send(HTTPMethods.Get, "video/in", dic2, (apiRequest, isSuccess, responseText) =>
                        {
                            if (!isSuccess) Debug.LogError("APIRquest Error");
                        });
                        Dictionary<string, string> dic1 = new Dictionary<string, string>();
                        dic1.Add("uid", Singleton<ApplicationData>.Instance.UID);
                        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "dati/add_num", dic1, (apiRequest, isSuccess, responseText) =>
                        {
                            if (isSuccess)
                            {
                                if (result == "ok")
                                {
                                    if (jsonData["red"].AsInt == 1)
                                    {
                                        isDou = jsonData["stop_double"];
                                        douTime = jsonData["stop_num"];
                                        r_money = jsonData["r_money"];
                                        passbagDoubleID = jsonData["r_double_id"];
                                        // The chest's amount label is filled here before the chest
                                        // opens, because OnShowPassBag1 does not set it itself.
                                        passBagTrans1.GetChild(3).GetComponent<Text>().text = "+<size=72>" + (string)jsonData["r_money"] + "</size>";
                                        OnShowPassBag1();
                                    }
                                    else if (jsonData["red"].AsInt == 2)
                                    {
                                        OnShowPassBag();
                                    }
                                    else if (jsonData["red"].AsInt == 3)
                                    {
                                        GetQuestion("1");
                                    }
                                }
                                else
                                {
                                    OnShowLose();
                                }
                            }
                            else
                            {
                                Debug.LogError("APIRquest Error");
                            }
                        });
                    };
                }
                else
                {
                    // Without the video step, the popup opens before closeType is updated below.
                    // This works because every popup reads closeType only when its close button is
                    // tapped later.
                    if (result == "ok")
                    {
                        if (jsonData["red"].AsInt == 1)
                        {
                            isDou = jsonData["stop_double"];
                            douTime = jsonData["stop_num"];
                            print(jsonData["stop_num"]);
                            r_money = jsonData["r_money"];
                            passbagDoubleID = jsonData["r_double_id"];
                            passBagTrans1.GetChild(3).GetComponent<Text>().text = "+<size=72>" + (string)jsonData["r_money"] + "</size>";
                            OnShowPassBag1();
                        }
                        else if (jsonData["red"].AsInt == 2)
                        {
                            OnShowPassBag();
                        }
                        else if (jsonData["red"].AsInt == 3)
                        {
                            GetQuestion("1");
                        }
                    }
                    else
                    {
                        OnShowLose();
                    }
                }

                // When neither flag is 1, closeType stays -1, and closing the next popup simply
                // loads another question.
                if (jsonData["is_red"].AsInt == 1)
                {
                    closeType = 1;
                }

                if (jsonData["is_end"].AsInt == 1)
                {
                    //关卡完成
                    closeType = 3;
                }
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });
    }

    /// <summary>
    /// Opens the red-packet chest. Child 0 closes it and claims r_money through dati/r_draw, after
    /// a full-screen video when isSeeVideo is set; the chest hides only once that claim succeeds.
    /// Child 5 is the double button, shown with a pulsing tween only while douTime is nonzero.
    /// Child 3 holds the amount text.
    /// </summary>
    void OnShowPassBag1()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("bag");

        // SetLoops(-1) repeats the 0.8-second grow to scale 1.1 without end.
        passBagTrans1.GetChild(5).DOScale(1.1f, 0.8f).SetLoops(-1);
        passBagTrans1.GetChild(5).GetComponent<Image>().sprite = passbagBtnSpr[0];
        passBagTrans1.gameObject.SetActive(true);
        // Listeners are cleared first because the chest is reused. Without this, one tap would
        // send dati/r_draw once for every earlier opening.
        passBagTrans1.GetChild(0).GetComponent<Button>().onClick.RemoveAllListeners();
        passBagTrans1.GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
        {
            MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
            if (isSeeVideo)
            {
                // 这里看视频
                NativeHelper.OnShowFullScreenVideo();
                MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
                    dic.Add("r_money", r_money.ToString());
                    APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "dati/r_draw", dic, (apiRequest, isSuccess, responseText) =>
                    {
                        if (isSuccess)
                        {
                            passBagTrans1.gameObject.SetActive(false);
                            // closeType decides where play goes after the chest: -1 loads the next
                            // question, 3 shows the finish panel and 1 opens the accumulated
                            // reward panel.
                            if (closeType == -1)
                            {
                                GetQuestion("1");
                            }
                            else if (closeType == 3)
                            {
                                OnShowFinish();
                            }
                            else if (closeType == 1)
                            {
                                OnShowLeiji();
                            }
                        }
                        else
                        {
                            Debug.LogError("APIRquest Error");
                        }
                    });
                };
            }
            else
            {
                // 这里不看视频
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
                dic.Add("r_money", r_money.ToString());
                APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "dati/r_draw", dic, (apiRequest, isSuccess, responseText) =>
                {
                    if (isSuccess)
                    {
                        passBagTrans1.gameObject.SetActive(false);
                        if (closeType == -1)
                        {
                            GetQuestion("1");
                        }
                        else if (closeType == 3)
                        {
                            OnShowFinish();
                        }
                        else if (closeType == 1)
                        {
                            OnShowLeiji();
                        }
                    }
                    else
                    {
                        Debug.LogError("APIRquest Error");
                    }
                });
            }
        });
        print(douTime);
        // Doubling starts after a reward video: video/in is reported with type 8, and
        // dati/r_double is called with type 1 and the current passbagDoubleID. A failed request
        // only logs, so the button stays usable.
        if (douTime != 0)
        {
            // 这里处理红包翻倍这一块
            passBagTrans1.GetChild(5).gameObject.SetActive(true);
            passBagTrans1.GetChild(5).GetChild(0).gameObject.SetActive(true);
            passBagTrans1.GetChild(5).GetChild(0).GetComponent<Text>().text = "点击翻10倍\n<size=24>今日剩余" + douTime + "次</size>";
            passBagTrans1.GetChild(5).GetComponent<Button>().enabled = true;
            passBagTrans1.GetChild(5).GetComponent<Button>().onClick.RemoveAllListeners();
            passBagTrans1.GetChild(5).GetComponent<Button>().onClick.AddListener(() =>
            {
                MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
                NativeHelper.OnShowRewardVideo();
                MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
                {
                    Dictionary<string, string> dic2 = new Dictionary<string, string>();
                    dic2.Add("uid", Singleton<ApplicationData>.Instance.UID);
                    dic2.Add("type", "8");
                    dic2.Add("online_time", Singleton<ApplicationData>.Instance.Time.ToString());
                    dic2.Add("kill_pass", Singleton<ApplicationData>.Instance.CURRENT_LEVEL.ToString());
                    int indexk = UnityEngine.Random.Range(10, 100);
                    dic2.Add("code", UnityEngine.Random.Range(100000, 1000000) +
                                      UtilTools.EncryptString("sb8" + indexk + Singleton<ApplicationData>.Instance.UID) + indexk);
                    APIRequest.Create("").Send(HTTPMethods.Get, "video/in", dic2, (apiRequest, isSuccess, responseText) =>
                    {
                        if (!isSuccess) Debug.LogError("APIRquest Error");
                    });
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
                    dic.Add("type", "1");
                    dic.Add("id", passbagDoubleID);
                    APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "dati/r_double", dic, (apiRequest, isSuccess, responseText) =>
                    {
                        if (isSuccess)
                        {
                            JSONNode jsonNode = JSON.Parse(responseText);
                            JSONNode jsonData = jsonNode["data"];
                            // The id is replaced before the UI updates, so the next tap sends the
                            // newest id.
                            passbagDoubleID = jsonData["r_double_id"];
                            passBagTrans1.GetChild(5).GetComponent<Image>().sprite = passbagBtnSpr[1];
                            passBagTrans1.GetChild(3).GetComponent<Text>().text = "+<size=72>" + (string)jsonData["r_money"] + "</size>";
                            passBagTrans1.GetChild(5).GetChild(0).gameObject.SetActive(true);
                            passBagTrans1.GetChild(5).GetChild(0).GetComponent<Text>().text = "点击翻10倍\n<size=24>今日剩余" + (string)jsonData["stop_num"] + "次</size>";

                            // An empty r_double_id ends doubling: the label hides, a zero-length
                            // tween sets scale 1, and the button is disabled with sprite 2.
                            if (string.IsNullOrEmpty(passbagDoubleID))
                            {
                                passBagTrans1.GetChild(5).GetChild(0).gameObject.SetActive(false);
                                passBagTrans1.GetChild(5).DOScale(1, 0).SetLoops(-1);
                                passBagTrans1.GetChild(5).GetComponent<Image>().sprite = passbagBtnSpr[2];
                                passBagTrans1.GetChild(5).GetComponent<Button>().enabled = false;
                            }
                        }
                        else
                        {
                            Debug.LogError("APIRquest Error");
                        }
                    });
                };
            });
        }
        else
        {
            // With douTime at 0, the button is given its inactive look and then hidden entirely.
            passBagTrans1.GetChild(5).DOScale(1, 0).SetLoops(-1);
            passBagTrans1.GetChild(5).GetComponent<Button>().enabled = false;
            passBagTrans1.GetChild(5).GetComponent<Image>().sprite = passbagBtnSpr[2];
            passBagTrans1.GetChild(5).GetChild(0).gameObject.SetActive(false);
            passBagTrans1.GetChild(5).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Opens the normal chest in its unclaimed state, with child 1 (claim view) and child 4 visible
    /// and child 2 (claimed view) hidden. Child 0 closes the chest without claiming, after a
    /// full-screen video when isSeeVideo is set, and routes by closeType as the red-packet chest
    /// does. The claim button under child 1 leads to OnPassBagGet.
    /// </summary>
    void OnShowPassBag()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("bag");
        passBagTrans.gameObject.SetActive(true);
        passBagTrans.GetChild(4).gameObject.SetActive(true);
        passBagTrans.GetChild(1).gameObject.SetActive(true);
        passBagTrans.GetChild(2).gameObject.SetActive(false);
        passBagTrans.GetChild(0).GetComponent<Button>().onClick.RemoveAllListeners();
        passBagTrans.GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
        {
            MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
            if (isSeeVideo)
            {
                NativeHelper.OnShowFullScreenVideo();
                MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
                {
                    passBagTrans.gameObject.SetActive(false);
                    if (closeType == -1)
                    {
                        GetQuestion("1");
                    }
                    else if (closeType == 3)
                    {
                        OnShowFinish();
                    }
                    else if (closeType == 1)
                    {
                        OnShowLeiji();
                    }
                };
            }
            else
            {
                passBagTrans.gameObject.SetActive(false);
                if (closeType == -1)
                {
                    GetQuestion("1");
                }
                else if (closeType == 3)
                {
                    OnShowFinish();
                }
                else if (closeType == 1)
                {
                    OnShowLeiji();
                }
            }
        });

        // Before claiming, the chest shows passbagMoney from the result reply. The claimed amount
        // shown later comes from dati/draw.
        passBagTrans.GetChild(1).GetChild(2).GetComponent<Text>().text = "+" + passbagMoney.ToString() + "<size=48></size>";
        // Re-enabled here because a previous claim disabled it.
        passBagTrans.GetChild(1).GetChild(3).GetComponent<Button>().enabled = true;
        passBagTrans.GetChild(1).GetChild(3).GetComponent<Button>().onClick.RemoveAllListeners();
        passBagTrans.GetChild(1).GetChild(3).GetComponent<Button>().onClick.AddListener(OnPassBagGet);
    }

    /// <summary>
    /// Claims the normal chest after a reward video: it reports video/in with type 7, then calls
    /// dati/draw. On success it swaps the claim view for the claimed view, shows the returned
    /// money, stores double_id and offers doubling unless stop_double is true. On failure it only
    /// logs, and the claim view stays.
    /// </summary>
    void OnPassBagGet()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        NativeHelper.OnShowRewardVideo();
        MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
        {
            Dictionary<string, string> dic2 = new Dictionary<string, string>();
            dic2.Add("uid", Singleton<ApplicationData>.Instance.UID);
            dic2.Add("type", "7");
            dic2.Add("online_time", Singleton<ApplicationData>.Instance.Time.ToString());
            dic2.Add("kill_pass", Singleton<ApplicationData>.Instance.CURRENT_LEVEL.ToString());
            int indexk = UnityEngine.Random.Range(10, 100);
            dic2.Add("code", UnityEngine.Random.Range(100000, 1000000) +
                              UtilTools.EncryptString("sb7" + indexk + Singleton<ApplicationData>.Instance.UID) + indexk);
            APIRequest.Create("").Send(HTTPMethods.Get, "video/in", dic2, (apiRequest, isSuccess, responseText) =>
            {
                if (!isSuccess) Debug.LogError("APIRquest Error");
            });
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
            APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "dati/draw", dic, (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    JSONNode jsonNode = JSON.Parse(responseText);
                    JSONNode jsonData = jsonNode["data"];
                    passBagTrans.GetChild(1).gameObject.SetActive(false);
                    passBagTrans.GetChild(4).gameObject.SetActive(false);


                    passBagTrans.GetChild(1).GetChild(3).GetComponent<Button>().enabled = false;
                    passBagTrans.GetChild(2).gameObject.SetActive(true);
                    // Every later OnPassBagDouble call starts from this id.
                    passbagDoubleID = jsonData["double_id"];
                    passBagTrans.GetChild(2).GetChild(0).GetComponent<Text>().text = "+" + (string)jsonData["money"] + "<size=48></size>";
                    // stop_double goes through SimpleJSON's bool conversion. A false value enables
                    // doubling and shows the remaining count from stop_num.
                    if (!jsonData["stop_double"])
                    {
                        passBagTrans.GetChild(2).GetChild(2).GetChild(0).gameObject.SetActive(true);
                        passBagTrans.GetChild(2).GetChild(2).GetChild(0).GetComponent<Text>().text = "点击翻10倍\n<size=24>今日剩余" + (string)jsonData["stop_num"] + "次</size>";
                        passBagTrans.GetChild(2).GetChild(2).GetComponent<Button>().enabled = true;
                        passBagTrans.GetChild(2).GetChild(2).GetComponent<Image>().sprite = passbagBtnSpr[0];
                        passBagTrans.GetChild(2).GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
                        passBagTrans.GetChild(2).GetChild(2).GetComponent<Button>().onClick.AddListener(OnPassBagDouble);
                    }
                    else
                    {
                        passBagTrans.GetChild(2).GetChild(2).GetChild(0).gameObject.SetActive(false);
                        passBagTrans.GetChild(2).GetChild(2).GetComponent<Button>().enabled = false;
                        passBagTrans.GetChild(2).GetChild(2).GetComponent<Image>().sprite = passbagBtnSpr[2];
                        passBagTrans.GetChild(2).GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
                    }
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            });
        };
    }

    /// <summary>
    /// Doubles the normal chest after a reward video: it reports video/in with type 8 and calls
    /// dati/double with the stored double_id. Each success replaces the id, amount and remaining
    /// count. An empty new id disables the button with sprite 2.
    /// </summary>
    void OnPassBagDouble()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        NativeHelper.OnShowRewardVideo();
        MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
        {
            Dictionary<string, string> dic2 = new Dictionary<string, string>();
            dic2.Add("uid", Singleton<ApplicationData>.Instance.UID);
            dic2.Add("type", "8");
            dic2.Add("online_time", Singleton<ApplicationData>.Instance.Time.ToString());
            dic2.Add("kill_pass", Singleton<ApplicationData>.Instance.CURRENT_LEVEL.ToString());
            int indexk = UnityEngine.Random.Range(10, 100);
            dic2.Add("code", UnityEngine.Random.Range(100000, 1000000) +
                              UtilTools.EncryptString("sb8" + indexk + Singleton<ApplicationData>.Instance.UID) + indexk);
            APIRequest.Create("").Send(HTTPMethods.Get, "video/in", dic2, (apiRequest, isSuccess, responseText) =>
            {
                if (!isSuccess) Debug.LogError("APIRquest Error");
            });
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
            dic.Add("type", "1");
            dic.Add("id", passbagDoubleID);
            APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "dati/double", dic, (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    JSONNode jsonNode = JSON.Parse(responseText);
                    JSONNode jsonData = jsonNode["data"];
                    passbagDoubleID = jsonData["double_id"];
                    passBagTrans.GetChild(2).GetChild(2).GetComponent<Image>().sprite = passbagBtnSpr[1];
                    passBagTrans.GetChild(2).GetChild(0).GetComponent<Text>().text = "+" + (string)jsonData["money"] + "<size=48></size>";
                    passBagTrans.GetChild(2).GetChild(2).GetChild(0).gameObject.SetActive(true);
                    passBagTrans.GetChild(2).GetChild(2).GetChild(0).GetComponent<Text>().text = "点击翻10倍\n<size=24>今日剩余" + (string)jsonData["stop_num"] + "次</size>";
                    if (string.IsNullOrEmpty(passbagDoubleID))
                    {
                        passBagTrans.GetChild(2).GetChild(2).GetComponent<Image>().sprite = passbagBtnSpr[2];
                        passBagTrans.GetChild(2).GetChild(2).GetComponent<Button>().enabled = false;
                        passBagTrans.GetChild(2).GetChild(2).GetChild(0).gameObject.SetActive(false);
                    }
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            });
        };
    }

    /// <summary>
    /// Opens the lose panel. Child 3 shows the question number the round ended on. Child 0 gives
    /// up, after a full-screen video when isSeeVideo is set, and routes by closeType. Child 4
    /// revives the player after a reward video.
    /// </summary>
    void OnShowLose()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("wrong");
        loseTrans.gameObject.SetActive(true);
        loseTrans.GetChild(0).GetComponent<Button>().onClick.RemoveAllListeners();
        loseTrans.GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
        {
            MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
            if (isSeeVideo)
            {
                NativeHelper.OnShowFullScreenVideo();
                MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
                {
                    loseTrans.gameObject.SetActive(false);
                    if (closeType == -1)
                    {
                        GetQuestion("1");
                    }
                    else if (closeType == 3)
                    {
                        OnShowFinish();
                    }
                    else if (closeType == 1)
                    {
                        OnShowLeiji();
                    }
                };
            }
            else
            {
                loseTrans.gameObject.SetActive(false);
                if (closeType == -1)
                {
                    GetQuestion("1");
                }
                else if (closeType == 3)
                {
                    OnShowFinish();
                }
                else if (closeType == 1)
                {
                    OnShowLeiji();
                }
            }
        });

        loseTrans.GetChild(3).GetComponent<Text>().text = "本轮失败在第" + currentNum + "题";
        loseTrans.GetChild(4).GetComponent<Button>().onClick.RemoveAllListeners();
        loseTrans.GetChild(4).GetComponent<Button>().onClick.AddListener(() =>
        {
            MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
            NativeHelper.OnShowRewardVideo();
            MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
            {
                Dictionary<string, string> dic2 = new Dictionary<string, string>();
                dic2.Add("uid", Singleton<ApplicationData>.Instance.UID);
                dic2.Add("type", "9");
                dic2.Add("online_time", Singleton<ApplicationData>.Instance.Time.ToString());
                dic2.Add("kill_pass", Singleton<ApplicationData>.Instance.CURRENT_LEVEL.ToString());
                int indexk = UnityEngine.Random.Range(10, 100);
                dic2.Add("code", UnityEngine.Random.Range(100000, 1000000) +
                                  UtilTools.EncryptString("sb9" + indexk + Singleton<ApplicationData>.Instance.UID) + indexk);
                APIRequest.Create("").Send(HTTPMethods.Get, "video/in", dic2, (apiRequest, isSuccess, responseText) =>
                {
                    if (!isSuccess) Debug.LogError("APIRquest Error");
                });
                // Revive sends nothing beyond video/in and restarts the same question with the
                // full kill_time. The option listeners from GetQuestion are still bound, so the
                // same answers apply. All four slots get the unanswered look, and clearing
                // hasFinished last restarts the countdown.
                loseTrans.gameObject.SetActive(false);
                time = totalTime;
                for (int i = 0; i < 4; i++)
                {
                    optionTrans.GetChild(i).GetComponent<Image>().sprite = normalSpr;
                    optionTrans.GetChild(i).GetChild(0).GetComponent<Text>().color = normalcolor;
                }

                hasFinished = false;
            };
        });
    }

    /// <summary>
    /// Opens the accumulated reward panel in its claim view (child 1), with the result view (child
    /// 2) hidden. Closing through child 0 always loads the next question and never reads closeType.
    /// Children 7 and 8 of the claim view both start OnLeijiGet.
    /// </summary>
    void OnShowLeiji()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("bag");
        leijiTrans.gameObject.SetActive(true);
        leijiTrans.GetChild(1).gameObject.SetActive(true);
        leijiTrans.GetChild(2).gameObject.SetActive(false);
        leijiTrans.GetChild(0).GetComponent<Button>().onClick.RemoveAllListeners();
        leijiTrans.GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
        {
            MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
            leijiTrans.gameObject.SetActive(false);
            GetQuestion("1");
        });
        leijiTrans.GetChild(1).GetChild(7).GetComponent<Button>().onClick.RemoveAllListeners();
        leijiTrans.GetChild(1).GetChild(7).GetComponent<Button>().onClick.AddListener(OnLeijiGet);
        leijiTrans.GetChild(1).GetChild(8).GetComponent<Button>().onClick.RemoveAllListeners();
        leijiTrans.GetChild(1).GetChild(8).GetComponent<Button>().onClick.AddListener(OnLeijiGet);
    }

    /// <summary>
    /// After a reward video it reports video/in with type 10 and claims through dati/five_draw. On
    /// success it switches to the result view, shows the money and stores double_id in
    /// leijiDoubleID. The result view's child 7 is enabled with OnLeijiDouble unless stop_double is
    /// true.
    /// </summary>
    void OnLeijiGet()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        NativeHelper.OnShowRewardVideo();
        MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
        {
            Dictionary<string, string> dic2 = new Dictionary<string, string>();
            dic2.Add("uid", Singleton<ApplicationData>.Instance.UID);
            dic2.Add("type", "10");
            dic2.Add("online_time", Singleton<ApplicationData>.Instance.Time.ToString());
            dic2.Add("kill_pass", Singleton<ApplicationData>.Instance.CURRENT_LEVEL.ToString());
            int indexk = UnityEngine.Random.Range(10, 100);
            dic2.Add("code", UnityEngine.Random.Range(100000, 1000000) +
                              UtilTools.EncryptString("sb10" + indexk + Singleton<ApplicationData>.Instance.UID) + indexk);
            APIRequest.Create("").Send(HTTPMethods.Get, "video/in", dic2, (apiRequest, isSuccess, responseText) =>
            {
                if (!isSuccess) Debug.LogError("APIRquest Error");
            });
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
            APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "dati/five_draw", dic, (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    JSONNode jsonNode = JSON.Parse(responseText);
                    JSONNode jsonData = jsonNode["data"];
                    leijiDoubleID = jsonData["double_id"];
                    leijiTrans.GetChild(1).gameObject.SetActive(false);
                    leijiTrans.GetChild(2).gameObject.SetActive(true);
                    leijiTrans.GetChild(2).GetChild(1).GetComponent<Text>().text = "+" + (string)jsonData["money"] + "<size=48></size>";
                    if (!jsonData["stop_double"])
                    {
                        leijiTrans.GetChild(2).GetChild(7).GetChild(0).gameObject.SetActive(true);
                        leijiTrans.GetChild(2).GetChild(7).GetChild(0).GetComponent<Text>().text = "点击翻10倍\n<size=24>今日剩余" + (string)jsonData["stop_num"] + "次</size>";
                        leijiTrans.GetChild(2).GetChild(7).GetComponent<Button>().enabled = true;
                        leijiTrans.GetChild(2).GetChild(7).GetComponent<Image>().sprite = leijiBtnSpr[0];
                        leijiTrans.GetChild(2).GetChild(7).GetComponent<Button>().onClick.RemoveAllListeners();
                        leijiTrans.GetChild(2).GetChild(7).GetComponent<Button>().onClick.AddListener(OnLeijiDouble);
                    }
                    else
                    {
                        // Disabling the Button component is enough to block clicks, because a
                        // disabled Button ignores pointer clicks.
                        leijiTrans.GetChild(2).GetChild(7).GetChild(0).gameObject.SetActive(false);
                        leijiTrans.GetChild(2).GetChild(7).GetComponent<Button>().enabled = false;
                        leijiTrans.GetChild(2).GetChild(7).GetComponent<Image>().sprite = leijiBtnSpr[2];
                    }
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            });
        };
    }

    /// <summary>
    /// Doubles the accumulated reward after a reward video: it reports video/in with type 11 and
    /// calls dati/five_double with leijiDoubleID. Each success replaces the id, amount and
    /// remaining count. An empty new id disables the button with sprite 2.
    /// </summary>
    void OnLeijiDouble()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        NativeHelper.OnShowRewardVideo();
        MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
        {
            Dictionary<string, string> dic2 = new Dictionary<string, string>();
            dic2.Add("uid", Singleton<ApplicationData>.Instance.UID);
            dic2.Add("type", "11");
            dic2.Add("online_time", Singleton<ApplicationData>.Instance.Time.ToString());
            dic2.Add("kill_pass", Singleton<ApplicationData>.Instance.CURRENT_LEVEL.ToString());
            int indexk = UnityEngine.Random.Range(10, 100);
            dic2.Add("code", UnityEngine.Random.Range(100000, 1000000) +
                              UtilTools.EncryptString("sb11" + indexk + Singleton<ApplicationData>.Instance.UID) + indexk);
            APIRequest.Create("").Send(HTTPMethods.Get, "video/in", dic2, (apiRequest, isSuccess, responseText) =>
            {
                if (!isSuccess) Debug.LogError("APIRquest Error");
            });
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
            dic.Add("id", leijiDoubleID);
            APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "dati/five_double", dic, (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    JSONNode jsonNode = JSON.Parse(responseText);
                    JSONNode jsonData = jsonNode["data"];
                    leijiDoubleID = jsonData["double_id"];
                    leijiTrans.GetChild(2).GetChild(7).GetComponent<Image>().sprite = leijiBtnSpr[1];
                    leijiTrans.GetChild(2).GetChild(1).GetComponent<Text>().text = "+" + (string)jsonData["money"] + "<size=48></size>";
                    leijiTrans.GetChild(2).GetChild(7).GetChild(0).gameObject.SetActive(true);
                    leijiTrans.GetChild(2).GetChild(7).GetChild(0).GetComponent<Text>().text = "点击翻10倍\n<size=24>今日剩余" + (string)jsonData["stop_num"] + "次</size>";

                    if (string.IsNullOrEmpty(leijiDoubleID))
                    {
                        leijiTrans.GetChild(2).GetChild(7).GetComponent<Image>().sprite = leijiBtnSpr[2];
                        leijiTrans.GetChild(2).GetChild(7).GetComponent<Button>().enabled = false;
                        leijiTrans.GetChild(2).GetChild(7).GetChild(0).gameObject.SetActive(false);
                    }
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            });
        };
    }

    void OnShowContinue()
    {
        OnContinueGet();
    }

    /// <summary>
    /// Plays a reward video, reports video/in with type 1, then calls dati/add_num. On success it
    /// hides the continue panel and loads the next question.
    /// </summary>
    void OnContinueGet()
    {
        NativeHelper.OnShowRewardVideo();
        MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
        {
            Dictionary<string, string> dic2 = new Dictionary<string, string>();
            dic2.Add("uid", Singleton<ApplicationData>.Instance.UID);
            dic2.Add("type", "1");
            dic2.Add("online_time", Singleton<ApplicationData>.Instance.Time.ToString());
            dic2.Add("kill_pass", Singleton<ApplicationData>.Instance.CURRENT_LEVEL.ToString());
            int indexk = UnityEngine.Random.Range(10, 100);
            dic2.Add("code", UnityEngine.Random.Range(100000, 1000000) +
                              UtilTools.EncryptString("sb1" + indexk + Singleton<ApplicationData>.Instance.UID) + indexk);
            APIRequest.Create("").Send(HTTPMethods.Get, "video/in", dic2, (apiRequest, isSuccess, responseText) =>
            {
                if (!isSuccess) Debug.LogError("APIRquest Error");
            });
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
            APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "dati/add_num", dic, (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    continueTrans.gameObject.SetActive(false);
                    GetQuestion("1");
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            });
        };
    }

    /// <summary>
    /// Shows the round-finished panel and fills it from dati/end. The close and share buttons are
    /// bound straight away, while the main button (child 4 of child 1) waits for the reply. While
    /// video is above 0, that button leads to OnClickFinishSeeVideo; otherwise it leads to
    /// OnClickFinishGet, unless is_end_get is true, in which case it shows sprite 1 and is
    /// disabled.
    /// </summary>
    void OnShowFinish()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("finish");
        finishTrans.gameObject.SetActive(true);
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "dati/end", dic, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                JSONNode jsonNode = JSON.Parse(responseText);
                JSONNode jsonData = jsonNode["data"];
                finishTrans.GetChild(1).GetChild(2).GetComponent<Text>().text = "+" + (string)jsonData["money"] + "<size=48></size>";
                // The watched count is count_video minus video, so with count_video 5 and video 2
                // the label reports 3 watched.
                finishTrans.GetChild(1).GetChild(3).GetComponent<Text>().text = "看" + (string)jsonData["count_video"] + "条视频领最高100现金 <color=#F03838FF>(已看" + ((int)jsonData["count_video"] - (int)jsonData["video"]) + "条)</color>";
                // Listeners are cleared before the branches, so reopening the panel never stacks
                // handlers. The already-claimed branch leaves the button with no listener at all.
                finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().onClick.RemoveAllListeners();
                if ((int)jsonData["video"] > 0)
                {
                    finishTrans.GetChild(1).GetChild(4).GetComponent<Image>().sprite = finishBtnSpr[0];
                    finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().enabled = true;
                    finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().onClick.AddListener(OnClickFinishSeeVideo);
                }
                else
                {
                    if (!jsonData["is_end_get"].AsBool)
                    {
                        finishTrans.GetChild(1).GetChild(4).GetComponent<Image>().sprite = finishBtnSpr[0];
                        finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().enabled = true;
                        finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().onClick.AddListener(OnClickFinishGet);
                    }
                    else
                    {
                        finishTrans.GetChild(1).GetChild(4).GetComponent<Image>().sprite = finishBtnSpr[1];
                        finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().enabled = false;
                    }
                }
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });
        // Closing the finish panel leaves the quiz through OnClickBackBtn.
        finishTrans.GetChild(0).GetComponent<Button>().onClick.RemoveAllListeners();
        finishTrans.GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
        {
            finishTrans.gameObject.SetActive(false);
            OnClickBackBtn();
        });
        finishTrans.GetChild(1).GetChild(5).GetComponent<Button>().onClick.RemoveAllListeners();
        finishTrans.GetChild(1).GetChild(5).GetComponent<Button>().onClick.AddListener(OnClickShare);
    }

    /// <summary>
    /// Fetches share content from tuixy/url with from 0 and qd 1, then passes the url, title,
    /// description and image from the reply to NativeHelper.OnWechatShare. A failed request only
    /// logs.
    /// </summary>
    void OnClickShare()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
        dic.Add("from", "0");
        dic.Add("qd", "1");
        APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "tuixy/url", dic, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                JSONNode jsonNode = JSON.Parse(responseText);
                JSONNode jsonData = jsonNode["data"];
                NativeHelper.OnWechatShare(jsonData["url"], jsonData["share_title"], jsonData["share_desc"], jsonData["share_img"]);
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });
    }

    /// <summary>
    /// After a reward video it reports video/in with type 5 and calls dati/video. It then refreshes
    /// the watched label and rebinds the button to this same method while video stays above 0, or
    /// to OnClickFinishGet once video reaches 0. The button's sprite and enabled state are not
    /// changed here.
    /// </summary>
    void OnClickFinishSeeVideo()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        NativeHelper.OnShowRewardVideo();
        MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
        {
            Dictionary<string, string> dic2 = new Dictionary<string, string>();
            dic2.Add("uid", Singleton<ApplicationData>.Instance.UID);
            dic2.Add("type", "5");
            dic2.Add("online_time", Singleton<ApplicationData>.Instance.Time.ToString());
            dic2.Add("kill_pass", Singleton<ApplicationData>.Instance.CURRENT_LEVEL.ToString());
            int indexk = UnityEngine.Random.Range(10, 100);
            dic2.Add("code", UnityEngine.Random.Range(100000, 1000000) +
                              UtilTools.EncryptString("sb5" + indexk + Singleton<ApplicationData>.Instance.UID) + indexk);
            APIRequest.Create("").Send(HTTPMethods.Get, "video/in", dic2, (apiRequest, isSuccess, responseText) =>
            {
                if (!isSuccess) Debug.LogError("APIRquest Error");
            });
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
            APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "dati/video", dic, (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    JSONNode jsonNode = JSON.Parse(responseText);
                    JSONNode jsonData = jsonNode["data"];
                    finishTrans.GetChild(1).GetChild(3).GetComponent<Text>().text = "看" + (string)jsonData["count_video"] + "条视频领最高100现金 <color=#F03838FF>(已看" + ((int)jsonData["count_video"] - (int)jsonData["video"]) + "条)</color>";
                    finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().onClick.RemoveAllListeners();
                    if ((int)jsonData["video"] > 0)
                    {
                        finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().onClick.AddListener(OnClickFinishSeeVideo);
                    }
                    else
                    {
                        finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().onClick.AddListener(OnClickFinishGet);
                    }
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            });
        };
    }

    /// <summary>
    /// Claims the finish reward after one more reward video: it reports video/in with type 6, then
    /// calls dati/end_draw. On success the button shows the claimed sprite and is disabled, the
    /// panel closes, a dialog confirms the reward and OnClickBackBtn leaves the quiz. On failure it
    /// only logs.
    /// </summary>
    void OnClickFinishGet()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        NativeHelper.OnShowRewardVideo();
        MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
        {
            Dictionary<string, string> dic2 = new Dictionary<string, string>();
            dic2.Add("uid", Singleton<ApplicationData>.Instance.UID);
            dic2.Add("type", "6");
            dic2.Add("online_time", Singleton<ApplicationData>.Instance.Time.ToString());
            dic2.Add("kill_pass", Singleton<ApplicationData>.Instance.CURRENT_LEVEL.ToString());
            int indexk = UnityEngine.Random.Range(10, 100);
            dic2.Add("code", UnityEngine.Random.Range(100000, 1000000) +
                              UtilTools.EncryptString("sb6" + indexk + Singleton<ApplicationData>.Instance.UID) + indexk);
            APIRequest.Create("").Send(HTTPMethods.Get, "video/in", dic2, (apiRequest, isSuccess, responseText) =>
            {
                if (!isSuccess) Debug.LogError("APIRquest Error");
            });
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("uid", Singleton<ApplicationData>.Instance.UID);
            APIRequest.Create("").Send(BestHTTP.HTTPMethods.Get, "dati/end_draw", dic, (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    finishTrans.GetChild(1).GetChild(4).GetComponent<Image>().sprite = finishBtnSpr[1];
                    finishTrans.GetChild(1).GetChild(4).GetComponent<Button>().enabled = false;
                    finishTrans.gameObject.SetActive(false);
                    MonoSingleton<DialogPanel>.Instance.showDialog("奖励已领取!");
                    OnClickBackBtn();
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            });
        };
    }
}
