/*
 * Shows a seven-day sign-in panel: each time it is enabled it asks the server for the week's
 * sign-in state and paints each day slot from the reply, and it signs today automatically if today
 * is not yet signed. Signing and doubling both go through a rewarded-video step: a close callback
 * stored on NativeHelperCallBack calls OnSignVideoClose or OnDoubleVideoClose, which report the
 * view to "video/in" and then post the sign or double request. After a response, day slots are
 * found again by their GameObject name. Init sets that name to "today" for the current day and to
 * the index string for the others, so Init must run before either callback. A separate hidden
 * press counter on btn fetches device info.
 */
using BestHTTP;
using SimpleJSON;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class SignPanel : MonoBehaviour
{
    /// <summary>
    /// Expected to hold at least seven slots in day order. In each slot, child 0 is the reward
    /// icon, child 1 the amount text, child 2 the status text, and child 3 an object shown once the
    /// day is fully claimed. Init rewrites each slot's own name.
    /// </summary>
    public GameObject[] daysObj;
    public Button closeBtn;
    /// <summary>
    /// Indexed as 0 for an ordinary day, 1 for today, 2 for the seventh day, and 3 for the seventh
    /// day when it is today.
    /// </summary>
    public Sprite[] statusSprite;
    /// <summary>
    /// Index 1 is applied to doubleBtn once doubling is done.
    /// </summary>
    public Sprite[] btnSprite;
    /// <summary>
    /// Index 0 marks an unsigned day and index 1 a signed one.
    /// </summary>
    public Sprite[] rewardSprite;
    public Button doubleBtn;
    public Button btn;
    private int today;

    /// <summary>
    /// Counts btn presses that arrive less than a second apart. isClick hands each press to Update,
    /// which adds it on the next frame, and timer measures the time since the last press.
    /// </summary>
    private int clickCount = 0;
    private bool isClick;
    private float timer;
    void Start()
    {
        closeBtn.onClick.AddListener(OnClickClose);
        // The double button always asks to double the slot named "today", which is the name Init
        // gives the current day.
        doubleBtn.onClick.AddListener(delegate { OnClickGetReward("today"); });
        btn.onClick.AddListener(OnClickBtn);
    }

    private void Update()
    {
        if (isClick)
        {
            clickCount += 1;
            isClick = false;
        }

        // OnClickBtn resets timer on every press, so the count survives only while presses keep
        // coming within one second of each other; a longer pause clears it.
        timer += Time.deltaTime;
        if (timer > 1)
        {
            timer = 0;
            clickCount = 0;
            isClick = false;
        }
    }

    /// <summary>
    /// Runs Init on every enable, so reopening the panel refreshes it from the server. OnClickClose
    /// hides the banner shown here.
    /// </summary>
    private void OnEnable()
    {
        Init();
        NativeHelper.OnShowBanner(true);
    }

    private void Init()
    {
        Dictionary<string, string> lstKeyValue = new Dictionary<string, string>();
        lstKeyValue.Add("uid", ApplicationData.Instance.UID);
        // The callback reads data as an array indexed 0 to 6, one entry per day, and assumes that
        // both it and daysObj have at least seven entries.
        APIRequest.Create("").Send(HTTPMethods.Get, "sign/info", lstKeyValue, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var jar = JSON.Parse(responseText);
                var data = jar["data"];
                for (var i = 0; i < 7; i++)
                {
                    if (i > 6) return;
                    int isauto = data[i]["is_auto"];
                    // Today's slot is renamed "today" so that OnSignVideoClose and
                    // OnDoubleVideoClose can find it by name when their requests return.
                    if (data[i]["is_today"])
                    {
                        today = i;
                        if (i == 6)
                        {
                            daysObj[i].GetComponent<Image>().sprite = statusSprite[3];
                        }
                        else
                        {
                            daysObj[i].GetComponent<Image>().sprite = statusSprite[1];
                        }
                        
                        daysObj[i].name = "today";
                        if (data[i]["sign"].AsInt == 1)
                        {
                            daysObj[i].transform.GetChild(0).GetComponent<Image>().sprite = rewardSprite[1];
                            daysObj[i].transform.GetChild(1).GetComponent<Text>().text = "+" + (string)data[i]["award"];
                            // When today is already signed and already doubled, the slot shows the
                            // claimed state and doubleBtn is switched to btnSprite[1] and
                            // disabled.
                            if (data[i]["double"].AsInt == 1)
                            {
                                daysObj[i].transform.GetChild(3).gameObject.SetActive(true);
                                daysObj[i].transform.GetChild(2).GetComponent<Text>().text = "已签到";
                                doubleBtn.GetComponent<Image>().sprite = btnSprite[1];
                                doubleBtn.enabled = false;
                            }
                            else
                            {
                                
                                daysObj[i].transform.GetChild(3).gameObject.SetActive(false);
                                daysObj[i].transform.GetChild(2).GetComponent<Text>().text = "点击翻倍";
                                // Removing earlier listeners first keeps repeated enables from
                                // stacking several double handlers on the same slot.
                                daysObj[i].GetComponent<Button>().onClick.RemoveAllListeners();
                                var index = daysObj[i].name;
                                daysObj[i].GetComponent<Button>().onClick.AddListener(delegate { OnClickGetReward(index); });
                            }
                        }
                        else
                        {
                            daysObj[i].transform.GetChild(0).GetComponent<Image>().sprite = rewardSprite[0];
                            daysObj[i].transform.GetChild(3).gameObject.SetActive(false);
                            daysObj[i].transform.GetChild(1).GetComponent<Text>().text = "未签到";
                            daysObj[i].transform.GetChild(2).GetComponent<Text>().text = "今天";
                          
                            // Today is unsigned, so signing starts now; is_auto from the server
                            // decides between signing at once and signing after a rewarded video.
                            sign(isauto);
                        }
                    }
                    else
                    {
                        if (i == 6)
                        {
                            daysObj[i].GetComponent<Image>().sprite = statusSprite[2];
                        }
                        else
                        {
                            daysObj[i].GetComponent<Image>().sprite = statusSprite[0];
                        }
                       
                        // Other days are named by their index: the third slot becomes "2" and, if
                        // unsigned, shows "3天" from (i + 1).
                        daysObj[i].name = i.ToString();
                        if (data[i]["sign"].AsInt == 1)
                        {
                            daysObj[i].transform.GetChild(0).GetComponent<Image>().sprite = rewardSprite[1];
                            daysObj[i].transform.GetChild(1).GetComponent<Text>().text = "+" + (string)data[i]["award"];
                            daysObj[i].transform.GetChild(3).gameObject.SetActive(true);
                            if (data[i]["double"].AsInt == 1)
                            {
                                daysObj[i].transform.GetChild(2).GetComponent<Text>().text = "已签到";
                            }
                            else
                            {
                                daysObj[i].transform.GetChild(2).GetComponent<Text>().text = "点击翻倍";
                            }
                        }
                        else
                        {
                            daysObj[i].transform.GetChild(0).GetComponent<Image>().sprite = rewardSprite[0];
                            daysObj[i].transform.GetChild(3).gameObject.SetActive(false);
                            daysObj[i].transform.GetChild(1).GetComponent<Text>().text = "未签到";
                            daysObj[i].transform.GetChild(2).GetComponent<Text>().text = (i + 1).ToString() + "天";
                        }
                    }
                }
            }
        }, null);
    }

    /// <summary>
    /// With isAuto 0 the sign request goes out at once; any other value shows a rewarded video and
    /// signs only when its close callback fires. Assigning onVideoCloseAction replaces any callback
    /// stored before, so only the latest video request is answered.
    /// </summary>
    private void sign(int isAuto)
    {
        if (isAuto == 0)
        {
            OnSignVideoClose();
            return;
        }

        NativeHelper.OnShowRewardVideo();
        MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
        {
            OnSignVideoClose();
        };
    }

    

    private void OnSignVideoClose()
    {
        Dictionary<string, string> lstKeyValue = new Dictionary<string, string>();
        lstKeyValue.Add("uid", ApplicationData.Instance.UID);
        lstKeyValue.Add("type", "17");
        lstKeyValue.Add("online_time", ApplicationData.Instance.Time.ToString());
        lstKeyValue.Add("kill_pass", ApplicationData.Instance.CURRENT_LEVEL.ToString());
        int rd = UnityEngine.Random.Range(10, 100);
        // The code value has three parts: a random six-digit number (100000 to 999999), then the
        // EncryptString output of a prefix, rd and the UID, then rd itself, which always has two
        // digits (10 to 99). Type "17" and prefix "sb17" pair up here the same way "18" and "sb18"
        // do in OnDoubleVideoClose.
        lstKeyValue.Add("code", UnityEngine.Random.Range(100000, 1000000) + UtilTools.EncryptString("sb17" + rd + ApplicationData.Instance.UID) + rd);
        // The video report and the sign request are sent without waiting on each other, so a
        // failed report is only logged and does not stop the sign.
        APIRequest.Create("").Send(HTTPMethods.Get, "video/in", lstKeyValue, (apiRequest, isSuccess, responseText) =>
        { 
            if (!isSuccess)
            {
                Debug.LogError( "APIRquest Error");
            }
        }, null);
        Dictionary<string, string> lstKeyValue2 = new Dictionary<string, string>();
        lstKeyValue2.Add("uid", ApplicationData.Instance.UID);
        APIRequest.Create("").Send(HTTPMethods.Post, "sign/go", lstKeyValue2, (apiRequest1, isSuccess1, responseText1) =>
        {
            if (isSuccess1)
            {
                var jar = JSON.Parse(responseText1);
                var data = jar["data"];
                for (var i = 0; i < 7; i++)
                {
                    // Only the slot that Init renamed "today" is updated; if Init has not run, no
                    // slot matches and the response changes nothing.
                    if (daysObj[i].name == "today")
                    {
                        daysObj[i].transform.GetChild(0).GetComponent<Image>().sprite = rewardSprite[1];
                        daysObj[i].transform.GetChild(1).GetComponent<Text>().text = "+" + (string)data["award"];
                        // If the server does not set stop_double, the slot becomes clickable for
                        // doubling. Otherwise the day is shown as fully claimed and both the slot
                        // button and doubleBtn are disabled.
                        if (!data["stop_double"])
                        {
                            daysObj[i].transform.GetChild(2).GetComponent<Text>().text = "点击翻倍";
                            DialogPanel.Instance.showDialog("签到成功！");
                            daysObj[i].GetComponent<Button>().onClick.RemoveAllListeners();
                            string index = daysObj[i].name;
                            daysObj[i].GetComponent<Button>().onClick.AddListener(delegate { OnClickGetReward(index); });
                        }
                        else
                        {
                            daysObj[i].transform.GetChild(2).GetComponent<Text>().text = "已签到";
                            DialogPanel.Instance.showDialog("签到成功！");
                            daysObj[i].transform.GetChild(3).gameObject.SetActive(true);
                            daysObj[i].GetComponent<Button>().enabled = false;
                            doubleBtn.GetComponent<Image>().sprite = btnSprite[1];
                            doubleBtn.enabled = false;
                        }
                    }
                }
            }
        }, null);
    }

    void OnClickClose()
    {
        AudioManager.Instance.PlayEffectAudio(audioName: "click");
        gameObject.SetActive(false);
        NativeHelper.OnShowInsertVideo();
        NativeHelper.OnShowBanner(false);
        // Background volume is restored only when HomePanel's voice flag is set and the sibling
        // named tixianPanel is not showing. That sibling must exist under the same parent, because
        // Find returns null and the gameObject access would then throw.
        if (HomePanel.Instance.isVoicePlay)
        {
            var tixianPanel = transform.parent.Find("tixianPanel").gameObject;
            if (tixianPanel.activeInHierarchy == false)
            {
                AudioManager.Instance.SetBgVolume(1);
            }
        }
        // Tells other listeners of "RefreshInfo" to reload once the panel has closed.
        EventManager.Instance.Send("RefreshInfo");
    }

    /// <summary>
    /// day is not sent until the video closes; the close callback carries it to OnDoubleVideoClose.
    /// The listeners wired in this class always pass "today".
    /// </summary>
    void OnClickGetReward(string day)
    {
        AudioManager.Instance.PlayEffectAudio("click");
        NativeHelper.OnShowRewardVideo();
        MonoSingleton<NativeHelperCallBack>.Instance.onVideoCloseAction = () =>
        {
            OnDoubleVideoClose(day);
        };
    }



    private void OnDoubleVideoClose(string day)
    {
        Dictionary<string, string> lstKeyValue = new Dictionary<string, string>();
        lstKeyValue.Add("uid", ApplicationData.Instance.UID);
        lstKeyValue.Add("type", "18");
        lstKeyValue.Add("online_time", ApplicationData.Instance.Time.ToString());
        lstKeyValue.Add("kill_pass", ApplicationData.Instance.CURRENT_LEVEL.ToString());
        int rd = UnityEngine.Random.Range(10, 100);
        lstKeyValue.Add("code", UnityEngine.Random.Range(100000, 1000000) + UtilTools.EncryptString("sb18" + rd + ApplicationData.Instance.UID) + rd);
        APIRequest.Create("").Send(HTTPMethods.Get, "video/in", lstKeyValue, (apiRequest, isSuccess, responseText) =>
        {
            if (!isSuccess)
            {
                Debug.LogError("APIRquest Error");
            }
        }, null);
        Dictionary<string, string> lstKeyValue2 = new Dictionary<string, string>();
        lstKeyValue2.Add("uid", ApplicationData.Instance.UID);
        lstKeyValue2.Add("day", day);
        // The day string is posted unchanged and is also used to find the slot by name, so it must
        // match a name that Init assigned.
        APIRequest.Create("").Send(HTTPMethods.Post, "sign/double", lstKeyValue2, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var jar = JSON.Parse(responseText);
                var data = jar["data"];
                for (var i = 0; i < 7; i++)
                {
                    if (daysObj[i].name == day)
                    {
                        // Shows the server's message, then disables the slot and doubleBtn so the
                        // double cannot be requested again from this panel.
                        DialogPanel.Instance.showDialog(jar["message"]);
                        daysObj[i].transform.GetChild(1).GetComponent<Text>().text = "+" + (string)data["award"];
                        daysObj[i].transform.GetChild(2).GetComponent<Text>().text = "已签到";
                        daysObj[i].transform.GetChild(3).gameObject.SetActive(true);
                        daysObj[i].GetComponent<Button>().enabled = false;
                        doubleBtn.GetComponent<Image>().sprite = btnSprite[1];
                        doubleBtn.enabled = false;
                    }
                }
            }
        }, null);
    }


    /// <summary>
    /// Each press resets timer and sets isClick, and the count read here does not yet include this
    /// press. Example: after ten quick presses clickCount is 10, so the eleventh press sees 10 &gt;
    /// 9, resets the count and calls NativeHelper.OnGetDeviceInfo.
    /// </summary>
    private void OnClickBtn()
    {
        isClick = true;
        timer = 0;
        print(clickCount);
        if (clickCount > 9)
        {
            clickCount = 0;
            NativeHelper.OnGetDeviceInfo();
        }

    }
}
