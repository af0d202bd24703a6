/*
 * Runs the home screen. Awake finds child widgets by hierarchy path and logs the stored UID in; a
 * successful login loads user info and may open the daily red bag panel. Start wires the button
 * fields to their handlers, starts looping DOTween animations, subscribes to the RefreshInfo event
 * and shows or hides features by ApplicationData.Check. OnRefreshUserInfo fills the balance, the
 * task progress strip, the countdown `time` and the claim count `getNum`, and Update ticks that
 * countdown to gate getBtn. Most clicks play a click sound, open a sibling panel under the parent
 * and mute background music; reward clicks play a rewarded video and send their requests only when
 * onVideoCloseAction fires.
 */
using DG.Tweening;
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HomePanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened HomePanel is the one other code reaches.
    /// </summary>
    public static HomePanel Instance;
    public Sprite voiceOpenSpr;
    public Sprite voiceCloseSpr;
    /// <summary>
    /// Used by index after the first bag claim: [0] right after the claim, [1] after a double that
    /// did not mark "double", [2] once it did. It needs at least three sprites.
    /// </summary>
    public Sprite[] firstbagBtnSpr;

    private Button answerBtn;
    private Button practiceBtn;
    private Button activeBtn;
    private Button voiceBtn;
    private Button tixianBtn;
    private Button everyDayRedBagBtn;
    private Button signBtn;
    private Button tenBtn;
    private Button inviteBtn;
    private Button manybagBtn;
    private Button getBtn;
    private Button manBtn;
    private Button getDeviceInfoBtn;
    private Button bagBtn;

    private Text countText;
    private Text timeText;
    private Text tipsText;
    private Slider slider;
    private Image avatarImg;
    private Image voiceImg;
    private Animation manAni;

    /// <summary>
    /// Target rotation for the manybag button, which yoyos between its start rotation and -10
    /// degrees on z.
    /// </summary>
    private Vector3 vec = new Vector3(0, 0, -10);
    /// <summary>
    /// Seconds left before getBtn can be claimed. Starting at 3600 shows 01:00:00 until core/info
    /// or core/ling replaces it.
    /// </summary>
    private float time = 3600;
    public bool isVoicePlay = true;
    private Transform tipsTrans;
    private Transform firstBagTrans;

    /// <summary>
    /// Claims left as reported by the server; zero makes getBtn show a dialog instead of a video.
    /// </summary>
    private int getNum;

    /// <summary>
    /// Every path here must exist under this transform. Transform.Find returns null for a missing
    /// child, and the chained GetComponent then throws, which stops the rest of Awake, including
    /// the login.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        answerBtn = transform.Find("answerBtn").GetComponent<Button>();
        practiceBtn = transform.Find("practiceBtn").GetComponent<Button>();
        voiceBtn = transform.Find("voice").GetComponent<Button>();
        tixianBtn = transform.Find("avatar/tixian").GetComponent<Button>();
        everyDayRedBagBtn = transform.Find("everyBtn").GetComponent<Button>();
        tenBtn = transform.Find("tenBtn").GetComponent<Button>();
        signBtn = transform.Find("signBtn").GetComponent<Button>();
        activeBtn = transform.Find("activeBtn").GetComponent<Button>();
        inviteBtn = transform.Find("inviteBtn").GetComponent<Button>();
        manybagBtn = transform.Find("manybagBtn").GetComponent<Button>();
        getBtn = transform.Find("getBtn").GetComponent<Button>();
        manBtn = transform.Find("man").GetComponent<Button>();
        // The child named "Button" is the device-info trigger handled by ClickGetDeviceInfoBtn.
        getDeviceInfoBtn = transform.Find("Button").GetComponent<Button>();

        slider = transform.Find("tips/Slider").GetComponent<Slider>();
        tipsText = transform.Find("tips/tips").GetComponent<Text>();
        bagBtn = transform.Find("tips/bag").GetComponent<Button>();
        tipsTrans = transform.Find("tips");

        countText = transform.Find("avatar/count").GetComponent<Text>();
        timeText = transform.Find("getBtn/time").GetComponent<Text>();
        avatarImg = transform.Find("avatar/avatar/avatarImg").GetComponent<Image>();
        voiceImg = transform.Find("voice").GetComponent<Image>();
        manAni = transform.Find("man/Image").GetComponent<Animation>();

        firstBagTrans = transform.Find("firstBag");

        // The login reply arrives asynchronously, so its callback may run before or after Start.
        Dictionary<string, string> loginArgs = new Dictionary<string, string>();
        loginArgs.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create(APIRequest.kAPIBaseUrl)
            .Send(BestHTTP.HTTPMethods.Get, "login/uid", loginArgs,
            (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    JSONNode loginInfo = JSON.Parse(responseText)["data"];
                    // The UID returned by the server is stored before OnRefreshUserInfo runs, so
                    // core/info is queried with that value.
                    Singleton<ApplicationData>.Instance.UID = loginInfo["uid"];
                    OnRefreshUserInfo();
                    NativeHelper.OnReportDeviceInfo();
                    // The daily red bag panel opens on its own only when isOpen is 0 and Check is
                    // not 1.
                    if (Singleton<ApplicationData>.Instance.isOpen == 0 && Singleton<ApplicationData>.Instance.Check != 1)
                    {
                        OnClickEveryDayRedBagBtn();
                    }
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            });
    }

    /// <summary>
    /// Runs after Awake, so every widget field is already set when listeners and tweens are
    /// attached here.
    /// </summary>
    private void Start()
    {
        MonoSingleton<AudioManager>.Instance.PlayBgAudio("bg");
        // SetLoops(-1) repeats without end. Yoyo swings the rotation back and forth once per
        // second.
        manybagBtn.transform.DORotate(vec, 1f).SetLoops(-1, LoopType.Yoyo);
        // The bag's first child rises to local y 55 over 0.5 s, then jumps back and repeats.
        bagBtn.transform.GetChild(0).DOLocalMoveY(55, 0.5f).SetLoops(-1, LoopType.Restart);
        answerBtn.onClick.AddListener(OnClickAnswerBtn);
        practiceBtn.onClick.AddListener(OnClickPracticeBtn);
        voiceBtn.onClick.AddListener(OnClickVoiceBtn);
        tixianBtn.onClick.AddListener(OnClickTixianBtn);
        everyDayRedBagBtn.onClick.AddListener(OnClickEveryDayRedBagBtn);
        signBtn.onClick.AddListener(OnClickSignBtn);
        inviteBtn.onClick.AddListener(OnClickInviteBtn);
        tenBtn.onClick.AddListener(OnClickTenBtn);
        manybagBtn.onClick.AddListener(OnClickManyBagBtn);
        getBtn.onClick.AddListener(OnClickGetBtn);
        // The man figure shares the invite handler, so it gets the same Check guard.
        manBtn.onClick.AddListener(OnClickInviteBtn);
        getDeviceInfoBtn.onClick.AddListener(ClickGetDeviceInfoBtn);
        bagBtn.onClick.AddListener(OnClickBag);
        activeBtn.onClick.AddListener(OnClickActiveBtn);
        // Children 0 and 2 of activeBtn are expected to be the pulsing and bobbing parts.
        activeBtn.transform.GetChild(0).DOScale(1.1f, 0.5f).SetLoops(-1, LoopType.Restart);
        activeBtn.transform.GetChild(2).DOLocalMoveY(55, 0.5f).SetLoops(-1, LoopType.Restart);

        // Any Send("RefreshInfo") elsewhere re-fetches core/info through this handler. OnDestroy
        // removes it.
        MonoSingleton<EventManager>.Instance.Register("RefreshInfo", OnRefreshUserInfo);
        manBtn.transform.GetChild(2).DORotate(new Vector3(0, 0, 4), 1f).SetLoops(-1, LoopType.Yoyo);
        tixianBtn.transform.DOScale(1.15f, 1f).SetLoops(-1, LoopType.Restart);

        // Check is read once here. Later changes to Check are not reflected in the visibility set
        // by OnCheck.
        OnCheck();
    }

    /// <summary>
    /// Counts the claim timer down each frame. Example: with time at 3725.4 the label shows
    /// FormatTime(3725) = "01:02:05". Once time is at or below zero it stays there and getBtn stays
    /// enabled until a server reply resets time.
    /// </summary>
    private void Update()
    {
        if (time <= 0)
        {
            timeText.text = "点击领取";
            getBtn.enabled = true;
        }
        else
        {
            // Subtracting frame time can leave time slightly negative. The next frame then takes
            // the first branch.
            time -= Time.deltaTime;
            timeText.text = FormatTime((int)time);
            getBtn.enabled = false;
        }
    }

    /// <summary>
    /// Check 0 shows the money features and plays the man animation. Any other value hides them and
    /// stops the animation. tenBtn is only hidden here; when Check is 0 its visibility comes from
    /// ten_open in OnRefreshUserInfo, and activeBtn is likewise driven only by task_tx.
    /// </summary>
    private void OnCheck()
    {
        if (Singleton<ApplicationData>.Instance.Check == 0)
        {
            tixianBtn.gameObject.SetActive(true);
            inviteBtn.gameObject.SetActive(true);
            practiceBtn.gameObject.SetActive(true);
            getBtn.gameObject.SetActive(true);
            signBtn.gameObject.SetActive(true);
            everyDayRedBagBtn.gameObject.SetActive(true);
            manybagBtn.gameObject.SetActive(true);
            manAni.Play();
        }
        else
        {
            tixianBtn.gameObject.SetActive(false);
            inviteBtn.gameObject.SetActive(false);
            practiceBtn.gameObject.SetActive(false);
            getBtn.gameObject.SetActive(false);
            signBtn.gameObject.SetActive(false);
            tenBtn.gameObject.SetActive(false);
            everyDayRedBagBtn.gameObject.SetActive(false);
            manybagBtn.gameObject.SetActive(false);
            manAni.Stop();
        }
    }

    /// <summary>
    /// Takes params object[] so it can be registered as the RefreshInfo handler; the arguments are
    /// ignored. Awake, the RefreshInfo event, and the get and first-bag flows all end up here.
    /// </summary>
    void OnRefreshUserInfo(params object[] para)
    {
        Dictionary<string, string> args = new Dictionary<string, string>();
        args.Add("uid", Singleton<ApplicationData>.Instance.UID);
        APIRequest.Create(APIRequest.kAPIBaseUrl)
            .Send(BestHTTP.HTTPMethods.Get, "core/info", args,
            (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    JSONNode userInfo = JSON.Parse(responseText)["data"];
                    if (Singleton<ApplicationData>.Instance.Check == 0)
                    {
                        // Shows tcash with cash below it in smaller rich-text size. With Check not
                        // 0, the nickname is shown in a 22-point font instead.
                        countText.text = (string)userInfo["tcash"] + "\n≈<size=20>" + (string)userInfo["cash"] + "元</size>";
                    }
                    else
                    {
                        countText.text = userInfo["nickname"];
                        countText.fontSize = 22;
                    }

                    // SimpleJSON's implicit bool conversion decides visibility, so a missing
                    // task_tx hides activeBtn.
                    if (userInfo["task_tx"])
                    {
                        activeBtn.gameObject.SetActive(true);
                    }
                    else
                    {
                        activeBtn.gameObject.SetActive(false);
                    }

                    if (userInfo["ten_open"].AsInt == 1)
                    {
                        tenBtn.gameObject.SetActive(true);
                    }
                    else
                    {
                        tenBtn.gameObject.SetActive(false);
                    }

                    // Replacing time and getNum restarts the countdown that Update shows and sets
                    // how many claims remain.
                    time = userInfo["time"];
                    getNum = userInfo["num"];

                    // Example: five_count 5 and five_curr 3 give "2" questions remaining, a slider
                    // value of 0.6 and a bag label of "3/5".
                    tipsText.text = "答到第" + (string)userInfo["five_count"] + "题后可提现哟~还差" + ((int)userInfo["five_count"] - (int)userInfo["five_curr"]) + "题";
                    slider.value = userInfo["five_curr"].AsFloat / (float)userInfo["five_count"];
                    bagBtn.transform.GetChild(1).GetComponent<Text>().text = (string)userInfo["five_curr"] + "/" + (string)userInfo["five_count"];
                    // Exact comparison: the bag becomes clickable only when five_curr / five_count
                    // is exactly 1, or is held at 1 by the slider's own maximum.
                    if (slider.value == 1)
                    {
                        bagBtn.enabled = true;
                        bagBtn.transform.GetChild(0).gameObject.SetActive(true);
                    }
                    else
                    {
                        bagBtn.enabled = false;
                        bagBtn.transform.GetChild(0).gameObject.SetActive(false);
                    }
                    // is_five 0 keeps the progress strip visible. Any other value hides it along
                    // with the bag button inside it.
                    if (userInfo["is_five"].AsInt == 0)
                    {
                        tipsTrans.gameObject.SetActive(true);
                    }
                    else
                    {
                        tipsTrans.gameObject.SetActive(false);
                    }
                }
                else
                {
                    Debug.LogError("APIRquest Error");
                }
            });
    }

    /// <summary>
    /// Removes the handler so a later RefreshInfo send does not call into a destroyed panel.
    /// </summary>
    private void OnDestroy()
    {
        MonoSingleton<EventManager>.Instance.UnRegister("RefreshInfo", OnRefreshUserInfo);
    }

    /// <summary>
    /// With Check 0, asks dati/getTi which screen to open. is_end 1 opens "finish", default_num 0
    /// opens "continue", and otherwise "game" opens and music is muted. The home panel stays active
    /// in all of these. Any other Check hides home and opens practice directly, without the server.
    /// </summary>
    private void OnClickAnswerBtn()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        if(Singleton<ApplicationData>.Instance.Check == 0)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("uid", Singleton<ApplicationData>.Instance.UID);

            APIRequest.Create(APIRequest.kAPIBaseUrl)
                .Send(BestHTTP.HTTPMethods.Get, "dati/getTi", args,
                (apiRequest, isSuccess, responseText) =>
                {
                    if (isSuccess)
                    {
                        JSONNode tiInfo = JSON.Parse(responseText)["data"];
                        if (tiInfo["is_end"].AsInt == 1)
                        {
                            // The early return leaves background volume unchanged for the finish
                            // and continue panels.
                            transform.parent.Find("finish").gameObject.SetActive(true);
                            return;
                        }
                        if (tiInfo["default_num"].AsInt == 0)
                        {
                            transform.parent.Find("continue").gameObject.SetActive(true);
                            return;
                        }
                        transform.parent.Find("game").gameObject.SetActive(true);
                        MonoSingleton<AudioManager>.Instance.SetBgVolume(0);
                    }
                    else
                    {
                        Debug.LogError("APIRquest Error");
                    }
                });

        }
        else
        {
            gameObject.SetActive(false);
            transform.parent.Find("practicePanel").gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Opens the tixian panel through its handler, with its sound, interstitial and mute. It then
    /// reports core/is_five; the reply is only checked for failure.
    /// </summary>
    private void OnClickBag()
    {
        OnClickTixianBtn();
        Dictionary<string, string> args = new Dictionary<string, string>();
        args.Add("uid", Singleton<ApplicationData>.Instance.UID);

        APIRequest.Create(APIRequest.kAPIBaseUrl)
            .Send(BestHTTP.HTTPMethods.Get, "core/is_five", args,
            (apiRequest, isSuccess, responseText) =>
            {
                if (!isSuccess)
                {
                    Debug.LogError("APIRquest Error");
                }
            });
    }

    /// <summary>
    /// Unlike the answer flow, this always hides the home panel before showing practice.
    /// </summary>
    private void OnClickPracticeBtn()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        gameObject.SetActive(false);
        transform.parent.Find("practicePanel").gameObject.SetActive(true);
        MonoSingleton<AudioManager>.Instance.SetBgVolume(0);
    }

    /// <summary>
    /// Toggles global audio through AudioManager and swaps the icon so it matches isVoicePlay.
    /// </summary>
    private void OnClickVoiceBtn()
    {
        if (isVoicePlay)
        {
            isVoicePlay = false;
            MonoSingleton<AudioManager>.Instance.OnVoiceClose();
            voiceImg.sprite = voiceCloseSpr;
        }
        else
        {
            isVoicePlay = true;
            MonoSingleton<AudioManager>.Instance.OnVoiceOpen();
            voiceImg.sprite = voiceOpenSpr;
        }
    }

    /// <summary>
    /// Also requests an interstitial video from the native layer before muting the music.
    /// </summary>
    private void OnClickTixianBtn()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        transform.parent.Find("tixianPanel").gameObject.SetActive(true);
        NativeHelper.OnShowInsertVideo();
        MonoSingleton<AudioManager>.Instance.SetBgVolume(0);
    }

    private void OnClickEveryDayRedBagBtn()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        transform.parent.Find("everyDayRedBagPanel").gameObject.SetActive(true);
        MonoSingleton<AudioManager>.Instance.SetBgVolume(0);
    }

    private void OnClickSignBtn()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        transform.parent.Find("signPanel").gameObject.SetActive(true);
        MonoSingleton<AudioManager>.Instance.SetBgVolume(0);
    }

    private void OnClickTenBtn()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        transform.parent.Find("tenRedBagPanel").gameObject.SetActive(true);
        NativeHelper.OnShowInsertVideo();
        MonoSingleton<AudioManager>.Instance.SetBgVolume(0);
    }

    /// <summary>
    /// Returns before the click sound when Check is 1, so the man figure, which OnCheck never
    /// hides, does nothing then.
    /// </summary>
    private void OnClickInviteBtn()
    {
        if (Singleton<ApplicationData>.Instance.Check == 1)
            return;
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        transform.parent.Find("invitePanel").gameObject.SetActive(true);
        NativeHelper.OnShowInsertVideo();
        MonoSingleton<AudioManager>.Instance.SetBgVolume(0);
    }

    private void OnClickManyBagBtn()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        transform.parent.Find("manybagPanel").gameObject.SetActive(true);
        NativeHelper.OnShowInsertVideo();
        MonoSingleton<AudioManager>.Instance.SetBgVolume(0);
    }

    /// <summary>
    /// Opens no panel here; the native layer is asked to show the activity screen.
    /// </summary>
    private void OnClickActiveBtn()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        NativeHelper.OnShowActiveTixian();
        MonoSingleton<AudioManager>.Instance.SetBgVolume(0);
    }

    /// <summary>
    /// A zero getNum shows a come-back-tomorrow style dialog. Otherwise a rewarded video plays, and
    /// the reporting and claim run only when the native callback fires.
    /// </summary>
    private void OnClickGetBtn()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        if (getNum == 0)
        {
            MonoSingleton<DialogPanel>.Instance.showDialog("明日再来！");
        }
        else
        {
            NativeHelper.OnShowRewardVideo();
            // Plain assignment replaces any earlier onVideoCloseAction, so only the most recently
            // armed reward flow runs when a video closes.
            MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
            {
                Dictionary<string, string> argsCode = new Dictionary<string, string>();
                argsCode.Add("uid", Singleton<ApplicationData>.Instance.UID);
                // The type value tells video/in which reward this was. The first bag uses 13 and
                // its double uses 14.
                argsCode.Add("type", "12");
                argsCode.Add("online_time", Singleton<ApplicationData>.Instance.Time.ToString());
                argsCode.Add("kill_pass", Singleton<ApplicationData>.Instance.CURRENT_LEVEL.ToString());
                // Random.Range with ints excludes its upper bound. r is 10 to 99, so it always
                // adds exactly two digits at the end. The prefix is a six-digit random number from
                // 100000 to 999999, followed by EncryptString of a fixed tag, r and the UID.
                int r = Random.Range(10, 100);
                argsCode.Add("code", Random.Range(100000, 1000000) + UtilTools.EncryptString("sb12" + r + Singleton<ApplicationData>.Instance.UID) + r);

                // video/in and core/ling are sent one after the other without waiting, so their
                // replies may arrive in either order.
                APIRequest.Create(APIRequest.kAPIBaseUrl)
                    .Send(BestHTTP.HTTPMethods.Get, "video/in", argsCode,
                    (apiRequest, isSuccess, responseText) =>
                    {
                        if (!isSuccess)
                        {
                            Debug.LogError("APIRquest Error");
                        }
                    });

                Dictionary<string, string> args = new Dictionary<string, string>();
                args.Add("uid", Singleton<ApplicationData>.Instance.UID);

                APIRequest.Create(APIRequest.kAPIBaseUrl)
                    .Send(BestHTTP.HTTPMethods.Get, "core/ling", args,
                    (apiRequest, isSuccess, responseText) =>
                    {
                        if (isSuccess)
                        {
                            JSONNode result = JSON.Parse(responseText);
                            JSONNode ling = result["data"];
                            // Resets the countdown and claim count from the claim reply. The
                            // RefreshInfo send below then sets them again from core/info.
                            time = ling["time"];
                            getNum = ling["num"];
                            MonoSingleton<DialogPanel>.Instance.showDialog(result["message"]);
                            MonoSingleton<EventManager>.Instance.Send("RefreshInfo");
                        }
                        else
                        {
                            Debug.LogError("APIRquest Error");
                        }
                    });
            };
        }


    }

    /// <summary>
    /// When Check is 1 the overlay is skipped. Otherwise it is shown. Child 0 closes it and
    /// refreshes user info, and the claim button at child 1/2 pulses and starts OnFirstBagGet.
    /// </summary>
    private void OnClickFirstBag()
    {
        if (Singleton<ApplicationData>.Instance.Check == 1)
            return;
        firstBagTrans.gameObject.SetActive(true);
        firstBagTrans.GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
        {
            MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
            firstBagTrans.gameObject.SetActive(false);
            MonoSingleton<EventManager>.Instance.Send("RefreshInfo");
        });
        firstBagTrans.GetChild(1).GetChild(2).DOScale(1.1f, 1f).SetLoops(-1, LoopType.Yoyo);
        firstBagTrans.GetChild(1).GetChild(2).GetComponent<Button>().onClick.AddListener(OnFirstBagGet);
    }

    /// <summary>
    /// After the video closes, reports type 13 and fetches today's red packet. On success child 1
    /// is swapped for the result view at child 2, showing the award, sprite [0] and a double
    /// button.
    /// </summary>
    private void OnFirstBagGet()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        NativeHelper.OnShowRewardVideo();
        MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
        {
            Dictionary<string, string> argsCode = new Dictionary<string, string>();
            argsCode.Add("uid", Singleton<ApplicationData>.Instance.UID);
            argsCode.Add("type", "13");
            argsCode.Add("online_time", Singleton<ApplicationData>.Instance.Time.ToString());
            argsCode.Add("kill_pass", Singleton<ApplicationData>.Instance.CURRENT_LEVEL.ToString());
            int r = Random.Range(10, 100);
            argsCode.Add("code", Random.Range(100000, 1000000) + UtilTools.EncryptString("sb13" + r + Singleton<ApplicationData>.Instance.UID) + r);

            APIRequest.Create(APIRequest.kAPIBaseUrl)
                .Send(BestHTTP.HTTPMethods.Get, "video/in", argsCode,
                (apiRequest, isSuccess, responseText) =>
                {
                    if (!isSuccess)
                    {
                        Debug.LogError("APIRquest Error");
                    }
                });

            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("uid", Singleton<ApplicationData>.Instance.UID);

            APIRequest.Create(APIRequest.kAPIBaseUrl)
                .Send(BestHTTP.HTTPMethods.Get, "red_packet/today", args,
                (apiRequest, isSuccess, responseText) =>
                {
                    if (isSuccess)
                    {
                        JSONNode rds = JSON.Parse(responseText)["data"];
                        // Child 1 is the unclaimed view and child 2 the claimed view. Only one is
                        // shown at a time.
                        firstBagTrans.GetChild(1).gameObject.SetActive(false);
                        firstBagTrans.GetChild(2).gameObject.SetActive(true);
                        firstBagTrans.GetChild(2).GetChild(1).GetComponent<Text>().text = (string)rds["award"] + "<size=48>元</size>";
                        firstBagTrans.GetChild(2).GetChild(3).GetComponent<Image>().sprite = firstbagBtnSpr[0];
                        firstBagTrans.GetChild(2).GetChild(3).DOScale(1.1f, 1f).SetLoops(-1, LoopType.Yoyo);
                        // Wires the double button only after the first claim succeeds, so doubling
                        // cannot start before a claim.
                        firstBagTrans.GetChild(2).GetChild(3).GetComponent<Button>().onClick.AddListener(OnFirstBagDouble);
                    }
                    else
                    {
                        Debug.LogError("APIRquest Error");
                    }
                });
        };
    }
    /// <summary>
    /// Reports type 14 after the video and asks red_packet/double_today for the new award, which
    /// overwrites the amount text.
    /// </summary>
    private void OnFirstBagDouble()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        NativeHelper.OnShowRewardVideo();
        MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
        {
            Dictionary<string, string> argsCode = new Dictionary<string, string>();
            argsCode.Add("uid", Singleton<ApplicationData>.Instance.UID);
            argsCode.Add("type", "14");
            argsCode.Add("online_time", Singleton<ApplicationData>.Instance.Time.ToString());
            argsCode.Add("kill_pass", Singleton<ApplicationData>.Instance.CURRENT_LEVEL.ToString());
            int r = Random.Range(10, 100);
            argsCode.Add("code", Random.Range(100000, 1000000) + UtilTools.EncryptString("sb14" + r + Singleton<ApplicationData>.Instance.UID) + r);

            APIRequest.Create(APIRequest.kAPIBaseUrl)
                .Send(BestHTTP.HTTPMethods.Get, "video/in", argsCode,
                (apiRequest, isSuccess, responseText) =>
                {
                    if (!isSuccess)
                    {
                        Debug.LogError("APIRquest Error");
                    }
                });

            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("uid", Singleton<ApplicationData>.Instance.UID);

            APIRequest.Create(APIRequest.kAPIBaseUrl)
                .Send(BestHTTP.HTTPMethods.Get, "red_packet/double_today", args,
                (apiRequest, isSuccess, responseText) =>
                {
                    if (isSuccess)
                    {
                        JSONNode rds = JSON.Parse(responseText)["data"];
                        firstBagTrans.GetChild(2).GetChild(1).GetComponent<Text>().text = (string)rds["award"] + "<size=48>元</size>";
                        // double 1 freezes the pulse, shows sprite [2] and disables the button.
                        // Any other value shows sprite [1] and leaves it clickable for another
                        // try.
                        if(rds["double"].AsInt == 1)
                        {
                            firstBagTrans.GetChild(2).GetChild(3).DOPause();
                            firstBagTrans.GetChild(2).GetChild(3).GetComponent<Image>().sprite = firstbagBtnSpr[2];
                            firstBagTrans.GetChild(2).GetChild(3).GetComponent<Button>().enabled = false;
                        }
                        else
                        {
                            firstBagTrans.GetChild(2).GetChild(3).GetComponent<Image>().sprite = firstbagBtnSpr[1];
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
    /// Only forwards the request to the native layer; nothing on this panel changes.
    /// </summary>
    private void ClickGetDeviceInfoBtn()
    {
        NativeHelper.OnGetDeviceInfo();
    }

    /// <summary>
    /// Splits whole seconds into zero-padded hours, minutes and seconds. Example: 3725 gives 1 h,
    /// then (3725 - 3600) / 60 = 2 min, then 5 s, so "01:02:05". Hours of 100 or more simply print
    /// more digits.
    /// </summary>
    private string FormatTime(int totalSeconds)
    {
        int hours = totalSeconds / 3600;             // 小时
        string sHours = hours < 10 ? "0" + hours : hours.ToString();
        int minutes = (totalSeconds - hours * 3600) / 60; // 分钟
        string sMinutes = minutes < 10 ? "0" + minutes : minutes.ToString();
        int seconds = totalSeconds - hours * 3600 - minutes * 60;
        string sSeconds = seconds < 10 ? "0" + seconds : seconds.ToString();

        return string.Format("{0}:{1}:{2}", sHours, sMinutes, sSeconds);
    }
}
