/*
 * Shows a short toast message: the panel comes to the front, shows the text, turns fully opaque at
 * once, holds for one second, fades out over one second and rises to local y 50.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DialogPanel : MonoSingleton<DialogPanel>
{
    public void showDialog(string str)
    {
        // While a previous toast is still fading, alpha is above zero, so new messages are
        // dropped.
        if (transform.GetComponent<Image>().color.a != 0)
            return;
        transform.SetAsLastSibling();
        transform.GetChild(0).GetComponent<Text>().text = str;
        transform.DOLocalMoveY(50,2).onComplete = () => {
            transform.DOLocalMoveY(0, 0);
        };
        transform.GetComponent<Image>().DOFade(1, 0).onComplete = () => {
            transform.GetComponent<Image>().DOFade(0, 1) .SetDelay(1); 
        };
        transform.GetChild(0).GetComponent<Text>().DOFade(1, 0).onComplete = () => {
            transform.GetChild(0).GetComponent<Text>().DOFade(0, 1).SetDelay(1);
        };
    }
}
