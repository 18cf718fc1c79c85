/*
 * Runs the shop panel, and Init must be called before it is used. Init keeps the MainManager,
 * hooks up the buttons, hides the purchase overlay and picks the description text from
 * main_manager.locale. Purchase buttons pass a product ID to main_manager.iap_manager. OnShow and
 * OnClose work as a pair, saving the game state and switching to SHOP, then restoring it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Advertisements;

public class ShopManager : MonoBehaviour
{
    private MainManager main_manager;

    [SerializeField]
    private GameObject dimmed;

    [SerializeField]
    private Button btn_close;

    [SerializeField]
    private ShopItem item_ad, item_cash, item_cash2, item_support;

    [SerializeField]
    private Text txt_desc;

    private CurrentState before_state;

    private void Awake()
    {
    }

    public void Init(MainManager main_manager)
    {
        this.main_manager = main_manager;

        // AddListener adds rather than replaces, so each further Init call attaches another copy
        // of every handler.
        btn_close.onClick.AddListener(OnClose);

        item_ad.button.onClick.AddListener(OnShowAd);
        item_cash.button.onClick.AddListener(OnCash);
        item_cash2.button.onClick.AddListener(OnCash2);
        item_support.button.onClick.AddListener(OnSupport);

        PurchaseDimmed(false);

        txt_desc.text = string.Empty;

        switch (main_manager.locale)
        {
            // Any locale without its own case, English included, gets this text.
            default:
                txt_desc.text = "This item can flip\none tile.";
                break;
            case SystemLanguage.Japanese:
                txt_desc.text = "このアイテムは1つの\nタイルを反転できます。";
                break;
            case SystemLanguage.ChineseSimplified:
                txt_desc.text = "这个项目可以翻转一个瓷砖。";
                break;
            case SystemLanguage.ChineseTraditional:
                txt_desc.text = "這個項目可以翻轉一個瓷磚。";
                break;
            case SystemLanguage.Thai:
                txt_desc.text = "รายการนี้สามารถพลิกหนึ่งแผ่น";
                break;
            case SystemLanguage.Korean:
                txt_desc.text = "이 아이템은 하나의 타일을\n뒤집을 수 있습니다.";
                break;
        }
    }

    void OnShowAd()
    {
        // With no ad ready at the placement, the click does nothing.
        if (Advertisement.IsReady(State.PLACEMENT_ID))
        {
            main_manager.ShowRewardAd();
        }
    }

    void OnCash()
    {
        main_manager.iap_manager.BuyProductID(IAPManager.c_google_item_1);
    }

    void OnCash2()
    {
        main_manager.iap_manager.BuyProductID(IAPManager.c_google_item_2);
    }

    void OnSupport()
    {
        main_manager.iap_manager.BuyProductID(IAPManager.c_google_support);
    }

    void OnRestore()
    {
        main_manager.iap_manager.RestorePurchases();
    }

    public void PurchaseDimmed(bool dimmed = false)
    {
        // The parameter shadows the field, so this.dimmed names the overlay object.
        this.dimmed.SetActive(dimmed);
    }

    public void OnShow()
    {
        // Calling OnShow twice without OnClose would store SHOP here, and OnClose would then leave
        // the state at SHOP.
        before_state = main_manager.state;
        main_manager.state = CurrentState.SHOP;
        gameObject.SetActive(true);
    }

    public void OnClose()
    {
        main_manager.state = before_state;
        gameObject.SetActive(false);
    }
}
