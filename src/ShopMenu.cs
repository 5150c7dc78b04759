/*
 * Keeps the shop submenu active and, on every enable, fades the background image's alpha from 0 up
 * to 1.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ShopMenu : MonoBehaviour
{
    [SerializeField] MainShopSubMenu submenuShop = null;

    [SerializeField]
    private Image _MenuBackground;

    private void Awake()
    {
        this.submenuShop.gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        Color tempCol = _MenuBackground.color;
        tempCol.a = 0;
        _MenuBackground.color = tempCol;
        StartCoroutine(FadeToBlack());
    }

    IEnumerator FadeToBlack()
    {
        while(_MenuBackground.color.a < 1)
        {
            Color tempCol = _MenuBackground.color;
            // At 0.025 per frame the fade takes about 40 frames, so its duration depends on frame
            // rate.
            tempCol.a += 0.025f;
            _MenuBackground.color = tempCol;
            yield return null;
        }
    }
}
