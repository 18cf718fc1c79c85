using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Sells the shop's products through Unity IAP and grants what a paid purchase is due. The shop's
/// dimmed cover shows from the purchase until the store answers.
/// </summary>
public class IAPManager : IStoreListener
{
    public const string c_google_item_1 = "c_google_item_1";
    public const string c_google_item_2 = "c_google_item_2";
    public const string c_google_support = "c_google_support";
    public const string c_google_remove_ad = "c_google_remove_ad";

    /// <summary>
    /// Magic touch charges that a paid item 1 or item 2 adds.
    /// </summary>
    public const int item_1_amount = 5;
    public const int item_2_amount = 20;

    private MainManager main_manager;
    private IStoreController store_controller;

    /// <summary>
    /// Starts the store; purchases work once it has answered OnInitialized.
    /// </summary>
    public void Init(MainManager main_manager)
    {
        this.main_manager = main_manager;

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(c_google_item_1, ProductType.Consumable);
        builder.AddProduct(c_google_item_2, ProductType.Consumable);
        builder.AddProduct(c_google_support, ProductType.Consumable);
        builder.AddProduct(c_google_remove_ad, ProductType.NonConsumable);
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Does nothing but log while the store is not ready.
    /// </summary>
    public void BuyProductID(string product_id)
    {
        Product product = store_controller != null ? store_controller.products.WithID(product_id) : null;
        if (product == null)
        {
            Debug.Log("BuyProductID: store not ready or no product " + product_id);
            return;
        }

        main_manager.shop_manager.PurchaseDimmed(true);
        store_controller.InitiatePurchase(product);
    }

    /// <summary>
    /// Grants again each non-consumable (no-ads) the store holds a receipt for.
    /// </summary>
    public void RestorePurchases()
    {
        if (store_controller == null)
            return;

        foreach (Product product in store_controller.products.all)
        {
            if (product.hasReceipt && product.definition.type == ProductType.NonConsumable)
                Grant(product.definition.id);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        store_controller = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("IAP initialize failed: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        main_manager.shop_manager.PurchaseDimmed(false);
        Grant(args.purchasedProduct.definition.id);
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        main_manager.shop_manager.PurchaseDimmed(false);
        Debug.Log(string.Format("Purchase of {0} failed: {1}", product.definition.id, reason));
    }

    private void Grant(string product_id)
    {
        switch (product_id)
        {
            case c_google_item_1:
                main_manager.IncreaseMagicTouch(item_1_amount);
                break;
            case c_google_item_2:
                main_manager.IncreaseMagicTouch(item_2_amount);
                break;
            case c_google_support:
                Social.ReportProgress(GPGSIds.achievement_im_supporter, 100.0, null);
                break;
            case c_google_remove_ad:
                main_manager.remove_ad = true;
                PlayerPrefs.SetInt("REMOVE_AD", 1);
                break;
        }
    }
}
