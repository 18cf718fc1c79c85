/*
 * Fades every image of a button together with DOTween: ResetFade sets alpha 0 at once, while
 * ShowFade and HideFade tween to 1 or 0 over half a second.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ButtonItem : MonoBehaviour
{
    [SerializeField]
    Image[] images;
    [SerializeField]
    public Button button;

    public void ResetFade()
    {
        for (int i = 0; i < images.Length; i++)
        {
            images[i].DOFade(0.0f, 0.0f);
        }
    }
    public void ShowFade()
    {
        for (int i = 0; i < images.Length; i++)
        {
            images[i].DOFade(1.0f, 0.5f);
        }
    }

    public void HideFade()
    {
        for (int i = 0; i < images.Length; i++)
        {
            images[i].DOFade(0.0f, 0.5f);
        }
    }
}
