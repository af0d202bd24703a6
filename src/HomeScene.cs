/*
 * Shows a loading bar in the first scene while asking the server for a flag, then switches to the
 * "main" scene. Start sends the check request, then tweens the slider to 1 over two seconds and
 * loads "main" when the tween completes. The tween and the reply run independently of each other.
 * The reply stores 0 or 1 in the shared ApplicationData.Check, which LoginPanel reads later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using BestHTTP;
using SimpleJSON;
public class HomeScene : MonoBehaviour
{
    private Slider slider;
    private Text text;
    private void Awake()
    {
        Application.targetFrameRate = 60;
    }
    // Start is called before the first frame update
    void Start()
    {
        OnCheck();
        slider = transform.Find("Slider").GetComponent<Slider>();
        text = transform.Find("Slider/Text").GetComponent<Text>();
        slider.DOValue(1, 2).OnComplete(()=>{
            SceneManager.LoadScene("main");
        });
    }

    public void ShowProcess()
    {
        // The int cast truncates, so a slider value of 0.456 shows 45%.
        text.text = "加载中..." + (int)(slider.value * 100) + "%";
    }
    private void OnCheck()
    {
        var map = new Dictionary<string, string>{};
        APIRequest.Create(APIRequest.kAPIBaseUrl).Send(HTTPMethods.Get, "core/a", map, (apiRequest, isSuccess, responseText) =>
        {
            if (isSuccess)
            {
                var jsonNode = JSON.Parse(responseText);
                var dataJsonNode = jsonNode["data"];
                // Check becomes 0 only when data.a is 1 and data.b is 2, and any other values give
                // 1; a failed request leaves Check unchanged.
                if(dataJsonNode["a"].AsInt == 1 && dataJsonNode["b"].AsInt == 2)
                {
                    Singleton<ApplicationData>.Instance.Check = 0;
                }
                else
                {
                    Singleton<ApplicationData>.Instance.Check = 1;
                }
            }
            else
            {
                Debug.LogError("APIRquest Error");
            }
        });
    }
}
