/*
 * Lays out the login panel's buttons from the shared Check flag, then logs in either through
 * WeChat or directly. The layout choice is made once, in Start, so it uses whatever Check holds at
 * that moment. Both login paths end the same way: this panel is hidden and its sibling "home" is
 * shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BestHTTP;
using SimpleJSON;
public class LoginPanel : MonoBehaviour
{
    private Button wxLoginBtn;
    private Button playBtn;
    public Button btn1;
    public Button btn2;
    // Start is called before the first frame update
    void Start()
    {
        wxLoginBtn = transform.Find("wxLogin").GetComponent<Button>();
        playBtn = transform.Find("Login").GetComponent<Button>();
        // With Check equal to 1 the WeChat button is hidden and the play button moves up to y -370
        // to fill the gap; otherwise both are shown, with play sitting lower at -527.5.
        if(Singleton<ApplicationData>.Instance.Check == 1)
        {
            wxLoginBtn.gameObject.SetActive(false);
            playBtn.transform.localPosition = new Vector3(0,-370,0);
        }
        else
        {
            wxLoginBtn.gameObject.SetActive(true);
            playBtn.transform.localPosition = new Vector3(0,-527.5f,0);
        }
        wxLoginBtn.onClick.AddListener(()=>{OnClickWxLoginBtn();});
        playBtn.onClick.AddListener(()=>{OnClickPlayBtn();});
        // btn1 and btn2 are assigned in the Inspector; each plays the click sound and opens a web
        // page in the system browser.
        btn1.onClick.AddListener(()=>{MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");Application.OpenURL("http://apigame.game-host.example/xiaoxiaole_az/web/fuwutiaokuan?app=%E7%99%BE%E4%B8%87%E7%AD%94%E9%A2%98");});
        btn2.onClick.AddListener(()=>{MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");Application.OpenURL("http://apigame.game-host.example/xiaoxiaole_az/web/app_privacy_policy?app=%E7%99%BE%E4%B8%87%E7%AD%94%E9%A2%98&gs=");});
    }
    private void OnClickWxLoginBtn()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        var map = new Dictionary<string, string>{};
        map.Add("uid", Singleton<ApplicationData>.Instance.UID);
        // The current UID is sent to "login/uid"; on success the returned uid replaces the stored
        // one before the native WeChat login starts.
        APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "login/uid", map, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var jsonNode = JSON.Parse(responseText);
                var dataJsonNode = jsonNode["data"];
                Singleton<ApplicationData>.Instance.UID = dataJsonNode["uid"];
                NativeHelper.OnWeChatLogin();
                // This handler runs when the native side reports a finished WeChat login; it sets
                // isLogin to 1 before swapping the panels.
                MonoSingleton<NativeHelperCallBack>.Instance.onWechatLoginAction = () =>
                {
                    Singleton<ApplicationData>.Instance.isLogin = 1;
                    gameObject.SetActive(false);
                    transform.parent.Find("home").gameObject.SetActive(true);
                };
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });
        
    }
    private void OnClickPlayBtn()
    {
        MonoSingleton<AudioManager>.Instance.PlayEffectAudio("click");
        // Unlike the WeChat path, this path switches to "home" without setting isLogin.
        gameObject.SetActive(false);
        transform.parent.Find("home").gameObject.SetActive(true);
        
    }
}
