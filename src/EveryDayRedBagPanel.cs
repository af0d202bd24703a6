/*
 * Runs a daily red-packet panel against a web API. Each time the panel is enabled,
 * red_packet/check_today decides what to show. While ApplicationData.isOpen is 0, a pulsing
 * first-bag prompt appears and isOpen is set to 1. Otherwise the panel shows either the single
 * unopened bag or four bags filled from red_packet/info. Opening a bag and doubling its reward go
 * through a rewarded video. The video's close callback logs a video/in event and then calls
 * red_packet/today, red_packet/get or red_packet/double_four. Each bag GameObject's name carries
 * the r_id sent back to the server.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using System.Collections.Generic;
using DG.Tweening;
using BestHTTP;

public class EveryDayRedBagPanel : MonoBehaviour
{
    /// <summary>
    /// openFourBtn is a descendant of the unopen bag, so it can only be clicked while oneunopenObj
    /// is active.
    /// </summary>
    private Button closeBtn, openBtn, openFourBtn;
    private Transform oneunopenObj, fourbagObj,firstBagTrans;
    /// <summary>
    /// Copied from check_today's is_video (1 gives true) on every successful check. OnClickOpen
    /// reads it to decide whether a rewarded video must play before red_packet/today.
    /// </summary>
    private bool is_video;

    /// <summary>
    /// Unity runs OnEnable before Start on first activation, so Init's response handler relies on
    /// these transforms being assigned by the time the response arrives.
    /// </summary>
    void Start()
    {
        closeBtn = transform.Find("close").GetComponent<Button>();
        openBtn = transform.Find("unopen").GetComponent<Button>();
        openFourBtn = transform.Find("unopen/Image/Text (2)").GetComponent<Button>();
        oneunopenObj = transform.Find("unopen");
        fourbagObj = transform.Find("four");
        firstBagTrans = transform.Find("firstBag");
        closeBtn.onClick.AddListener(OnClickClose);
        openBtn.onClick.AddListener(OnClickOpen);
        openFourBtn.onClick.AddListener(OnClickOpenFour);
    }

    private void OnEnable()
    {
        Init();
        // The banner stays up while the panel is open; OnClickClose hides it again.
        NativeHelper.OnShowBanner(true);
    }

    private void Init()
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", ApplicationData.Instance.UID);
        APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "red_packet/check_today", dic, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var data = JSON.Parse(responseText)["data"];
                // Setting isOpen to 1 here means the first-bag prompt shows only while isOpen is
                // 0; later enables take the else branch.
                if (ApplicationData.Instance.isOpen == 0)
                {
                    ApplicationData.Instance.isOpen = 1;
                    firstBagTrans.gameObject.SetActive(true);
                    // The first-bag button reuses OnClickOpen. The scale tween uses -1 loops with
                    // yoyo, so it pulses between normal size and 1.1 indefinitely.
                    firstBagTrans.GetChild(1).GetChild(2).GetComponent<Button>().onClick.AddListener(OnClickOpen);
                    firstBagTrans.GetChild(1).GetChild(2).DOScale(1.1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
                }
                else
                {
                    firstBagTrans.gameObject.SetActive(false);
                    // A truthy status switches to the four-bag view and loads its details;
                    // otherwise only the single unopened bag is shown.
                    if (data["status"])
                    {
                        oneunopenObj.gameObject.SetActive(false);
                        fourbagObj.gameObject.SetActive(true);
                        ShowFourBagInfo();
                    }
                    else
                    {
                        oneunopenObj.gameObject.SetActive(true);
                        fourbagObj.gameObject.SetActive(false);
                    }
                }
                // This runs in both branches, so is_video is refreshed even on the first-bag path.
                if (data["is_video"].AsInt == 1)
                    is_video = true;
                else
                    is_video = false;
            }
        });
    }

    /// <summary>
    /// Called from Init and OnClickOpenFour. It redraws every bag child from the server list, so it
    /// can be called repeatedly.
    /// </summary>
    private void ShowFourBagInfo()
    {
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add("uid", ApplicationData.Instance.UID);
        APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "red_packet/info", dic, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var data = JSON.Parse(responseText)["data"];
                // Children 0 and 1 of fourbagObj are not bags, so data entry k maps to child k+2;
                // four entries fill children 2 to 5. fourbagObj needs at least data.Count+2
                // children.
                for (int i = 2; i < data.Count + 2; i++)
                {
                    Button btn;
                    // The list id stored as the bag's name is read back later as r_id: directly in
                    // OnFourBagVideoClose, and through the overlay's parent in OnDoubleVideoClose.
                    fourbagObj.GetChild(i).name = data[i - 2]["list"];
                    // Statuses other than 1, 2 and 3 leave the child as it was.
                    switch (data[i - 2]["status"].AsInt)
                    {
                        case 1://可以玩
                            // Child 1 of a bag is its result overlay, holding the award text at
                            // index 0 and the status label at index 2. It stays hidden until the
                            // bag is played.
                            fourbagObj.GetChild(i).GetChild(1).gameObject.SetActive(false);
                            btn = fourbagObj.GetChild(i).GetComponent<Button>();
                            // Listeners are cleared before adding, so repeated refreshes do not
                            // stack handlers on the same bag.
                            btn.onClick.RemoveAllListeners();
                            btn.onClick.AddListener(delegate {
                                MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
                                NativeHelper.OnShowRewardVideo();
                                // The close callback receives the bag itself, not its overlay,
                                // which is why OnFourBagVideoClose indexes into GetChild(1).
                                MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () => { OnFourBagVideoClose(btn.gameObject); };
                            });
                            break;
                        case 2://点击翻倍
                            Button _btn;
                            fourbagObj.GetChild(i).GetChild(1).gameObject.SetActive(true);
                            fourbagObj.GetChild(i).GetChild(1).GetChild(0).GetComponent<Text>().text ="+"+ (string)data[i - 2]["award"];
                            // A double_num of 0 gives the first-doubling label in color1; any
                            // other value gives the repeat label in color2.
                            if (data[i - 2]["double_num"].AsInt == 0)
                            {
                                fourbagObj.GetChild(i).GetChild(1).GetChild(2).GetComponent<Text>().text = "点击翻10倍";
                                fourbagObj.GetChild(i).GetChild(1).GetChild(2).GetComponent<Text>().color = color1;
                            }
                            else
                            {
                                fourbagObj.GetChild(i).GetChild(1).GetChild(2).GetComponent<Text>().text = "再次翻倍";
                                fourbagObj.GetChild(i).GetChild(1).GetChild(2).GetComponent<Text>().color = color2;
                            }

                            // For doubling, the overlay is the button and is the object passed on.
                            // OnDoubleVideoClose therefore treats obj as the overlay and takes
                            // r_id from its parent.
                            _btn = fourbagObj.GetChild(i).GetChild(1).GetComponent<Button>();
                            _btn.onClick.RemoveAllListeners();
                            _btn.onClick.AddListener(delegate {
                                OnClickDouble(_btn.gameObject);
                            });
                            break;
                        case 3://已领取
                            fourbagObj.GetChild(i).GetChild(1).gameObject.SetActive(true);
                            fourbagObj.GetChild(i).GetChild(1).GetChild(0).GetComponent<Text>().text = "+" + (string)data[i - 2]["award"];
                                fourbagObj.GetChild(i).GetChild(1).GetChild(2).GetComponent<Text>().text = "已领取";
                            fourbagObj.GetChild(i).GetChild(1).GetChild(2).GetComponent<Text>().color = color3;
                            break;
                    }
                }
            }
        });
    }
    /// <summary>
    /// obj is a bag's result overlay. Its handler logic runs only once the rewarded video reports
    /// closing.
    /// </summary>
    private void OnClickDouble(GameObject obj)
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        NativeHelper.OnShowRewardVideo();
        MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () => { OnDoubleVideoClose(obj); };
    }

    /// <summary>
    /// Logs the ad view with type 2, then requests the doubling for the bag owning this overlay.
    /// </summary>
    void OnDoubleVideoClose(GameObject obj)
    {
        //上ADLOG
        var dic = new Dictionary<string, string>();
        dic.Add("uid", ApplicationData.Instance.UID);
        dic.Add("type", "2");
        dic.Add("online_time", ApplicationData.Instance.Time.ToString());
        dic.Add("kill_pass", ApplicationData.Instance.CURRENT_LEVEL.ToString());
        // Random.Range with int bounds excludes the upper bound. temp is always two digits (10–99)
        // and the prefix always six digits (100000–999999), so the code starts and ends with
        // fixed-width parts. For example, temp 37 is appended as "37" after the encrypted text.
        int temp = UnityEngine.Random.Range(10, 100);
        dic.Add("code", UnityEngine.Random.Range(100000, 1000000).ToString() + UtilTools.EncryptString("sb2" + temp + ApplicationData.Instance.UID) + temp);
        // The log call's result is only checked for logging. The reward request below is sent
        // without waiting for it.
        APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "video/in", dic, (apiRequest, isSuccess, responseText) =>
        {
            if (!isSuccess)
            {
                Debug.LogError("APIRquest Error");
            }
        });

        Dictionary<string, string> dic1 = new Dictionary<string, string>();
        dic1.Add("uid", ApplicationData.Instance.UID);
        // The overlay's parent is the bag whose name was set from the list id in ShowFourBagInfo.
        dic1.Add("r_id", obj.transform.parent.name);
        APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "red_packet/double_four", dic1, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var data = JSON.Parse(responseText)["data"];
                // The same overlay layout as ShowFourBagInfo: child 0 holds the award, child 2
                // holds the status label.
                obj.transform.GetChild(0).GetComponent<Text>().text = "+"+(string)data["award"];
                // Listeners are cleared first and re-added only when the server allows another
                // doubling. A claimed bag is left with no click handler.
                obj.GetComponent<Button>().onClick.RemoveAllListeners();
                if (data["double"].AsInt == 1)//已领取
                {
                    obj.transform.GetChild(2).GetComponent<Text>().text = "已领取";
                    obj.transform.GetChild(2).GetComponent<Text>().color = color3;
                }
                else
                {
                    obj.transform.GetChild(2).GetComponent<Text>().text = "再次翻倍";
                    obj.transform.GetChild(2).GetComponent<Text>().color = color2;
                    obj.GetComponent<Button>().onClick.AddListener(delegate {
                        OnClickDouble(obj);
                    });
                }
            }
        });
    }
    /// <summary>
    /// obj is the bag (child of fourbagObj). It logs type 3, then claims the bag through
    /// red_packet/get with r_id taken from its name.
    /// </summary>
    void OnFourBagVideoClose(GameObject obj)
    {
        //上ADLOG
        var dic = new Dictionary<string, string>();
        dic.Add("uid", ApplicationData.Instance.UID);
        dic.Add("type", "3");
        dic.Add("online_time", ApplicationData.Instance.Time.ToString());
        dic.Add("kill_pass", ApplicationData.Instance.CURRENT_LEVEL.ToString());
        int temp = UnityEngine.Random.Range(10, 100);
        dic.Add("code", UnityEngine.Random.Range(100000, 1000000).ToString() + UtilTools.EncryptString("sb3" + temp + ApplicationData.Instance.UID) + temp);
        APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "video/in", dic, (apiRequest, isSuccess, responseText) =>
        {
            if (!isSuccess)
            {
                Debug.LogError("APIRquest Error");
            }
        });

        Dictionary < string, string > dic1 = new Dictionary<string, string>();
        dic1.Add("uid", ApplicationData.Instance.UID);
        dic1.Add("r_id", obj.name);
        APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "red_packet/get", dic1, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var data = JSON.Parse(responseText)["data"];
                // The overlay is revealed only after a successful claim. A failed request leaves
                // the bag looking unplayed.
                obj.transform.GetChild(1).gameObject.SetActive(true);
                obj.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = "+" + (string)data["award"];
                // A truthy stop_double marks the bag as final and removes the overlay's click
                // handler.
                if (data["stop_double"])//领取
                {
                    obj.transform.GetChild(1).GetChild(2).GetComponent<Text>().text = "已领取";
                    obj.transform.GetChild(1).GetChild(2).GetComponent<Text>().color = color3;
                    obj.transform.GetChild(1).GetComponent<Button>().onClick.RemoveAllListeners();
                }
                else
                {
                    obj.transform.GetChild(1).GetChild(2).GetComponent<Text>().text = "点击翻10倍";
                    obj.transform.GetChild(1).GetChild(2).GetComponent<Text>().color = color1;
                    obj.transform.GetChild(1).GetComponent<Button>().onClick.RemoveAllListeners();
                    // The overlay clears its own listeners when tapped, so extra taps while the
                    // video plays do nothing. OnDoubleVideoClose adds the handler back if more
                    // doubling is allowed.
                    obj.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(delegate {
                        OnClickDouble(obj.transform.GetChild(1).gameObject);
                        obj.transform.GetChild(1).GetComponent<Button>().onClick.RemoveAllListeners();
                    });
                }
            }
        });
    }



    /// <summary>
    /// Closing hides the panel and banner, shows an interstitial, restores background volume only
    /// when HomePanel reports voice playback on, and then broadcasts RefreshInfo so other listeners
    /// can update.
    /// </summary>
    private void OnClickClose()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        gameObject.SetActive(false);
        NativeHelper.OnShowBanner(false);
        NativeHelper.OnShowInsertVideo();
        if (HomePanel.Instance.isVoicePlay)
        {
            MonoSingleton<AudioManager>.Instance.SetBgVolume(1f);
        }
        MonoSingleton<EventManager>.Instance.Send("RefreshInfo");
    }

    private void OnClickOpen()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");

        //先判断是否登录
        if (ApplicationData.Instance.isLogin == 0)
        {
            NativeHelper.OnWeChatLogin();
            MonoSingleton<NativeHelperCallBack>.Instance.onWechatLoginAction = () => {
                ApplicationData.Instance.isLogin = 1;
            };
            return;
        }
        // With is_video set, the bag opens in OnOpenVideoClose after the video. Otherwise
        // red_packet/today is called directly with the same display steps.
        if (is_video)
        {
            NativeHelper.OnShowRewardVideo();
            MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = OnOpenVideoClose;
        }
        else
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("uid", ApplicationData.Instance.UID);
            APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "red_packet/today", dic, (apiRequest, isSuccess, responseText) =>
            {
                if (isSuccess)
                {
                    var data = JSON.Parse(responseText)["data"];
                    firstBagTrans.gameObject.SetActive(false);
                    oneunopenObj.gameObject.SetActive(true);
                    // Child 1 of the unopened bag is its result overlay; child 0 of that overlay
                    // shows the award with a leading plus sign.
                    oneunopenObj.GetChild(1).gameObject.SetActive(true);
                    oneunopenObj.GetChild(1).GetChild(0).GetComponent<Text>().text = "+"+(string)data["award"];
                }
            });
        }
    }

    /// <summary>
    /// Logs the ad view with type 4, then opens today's bag. The UI update matches OnClickOpen's
    /// no-video path.
    /// </summary>
    void OnOpenVideoClose()
    {
        //上ADLOG
        var dic = new Dictionary<string, string>();
        dic.Add("uid", ApplicationData.Instance.UID);
        dic.Add("type", "4");
        dic.Add("online_time", ApplicationData.Instance.Time.ToString());
        dic.Add("kill_pass", ApplicationData.Instance.CURRENT_LEVEL.ToString());
        int temp = UnityEngine.Random.Range(10, 100);
        dic.Add("code", UnityEngine.Random.Range(100000, 1000000).ToString() + UtilTools.EncryptString("sb4" + temp + ApplicationData.Instance.UID) + temp);
        APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "video/in", dic, (apiRequest, isSuccess, responseText) =>
        {
            if (!isSuccess)
            {
                Debug.LogError("APIRquest Error");
            }
        });

        Dictionary<string, string> dic1 = new Dictionary<string, string>();
        dic1.Add("uid", ApplicationData.Instance.UID);
        APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "red_packet/today", dic1, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var data = JSON.Parse(responseText)["data"];
                firstBagTrans.gameObject.SetActive(false);
                oneunopenObj.gameObject.SetActive(true);
                oneunopenObj.GetChild(1).gameObject.SetActive(true);
                oneunopenObj.GetChild(1).GetChild(0).GetComponent<Text>().text = "+"+(string)data["award"];
            }
        });
    }

    /// <summary>
    /// Switches from the single bag to the four-bag view before requesting bag details, so the view
    /// is visible even if the request fails.
    /// </summary>
    private void OnClickOpenFour()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");

        fourbagObj.gameObject.SetActive(true);
        oneunopenObj.gameObject.SetActive(false);
        ShowFourBagInfo();
    }


    /// <summary>
    /// color1 marks a bag that has not been doubled yet.
    /// </summary>
    private Color color1 = Color.white;
    /// <summary>
    /// color2 is an opaque yellow for bags that can be doubled again; 229/255f is about 0.898.
    /// </summary>
    private Color color2 = new Color(255 / 255f, 229 / 255f, 68 / 255f, 1);
    /// <summary>
    /// color3 is a pale yellow at half alpha, used for claimed bags.
    /// </summary>
    private Color color3 = new Color(255 / 255f, 244 / 255f, 180 / 255f, 0.5f);
}
