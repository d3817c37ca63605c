using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// In-app purchase of runners. Sits on the GlobalManager prefab, registers Runner1 to Runner8 with the
/// store and raises BoughtEvent with the product id of a paid purchase, or null for a failed one.
/// </summary>
public class Purchaser : MonoBehaviour, IStoreListener {

    public static string kProductIDChar = "char";

    public event Action<string> BoughtEvent;

    IStoreController storeController;

    void Awake()
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        for (int i = 1; i < 9; i++)
            builder.AddProduct(kProductIDChar + i, ProductType.NonConsumable);
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// The store's price string, or null while the store has no such product.
    /// </summary>
    public string GetProductCost(string productId)
    {
        Product product = storeController.products.WithID(productId);
        return product == null ? null : product.metadata.localizedPriceString;
    }

    public void BuyProductID(string productId)
    {
        storeController.InitiatePurchase(productId);
    }

    public void OnInitialized(IStoreController controller)
    {
        storeController = controller;
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        if (BoughtEvent != null)
            BoughtEvent(e.purchasedProduct.definition.id);
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log("purchase failed: " + product.definition.id + ", " + reason);
        if (BoughtEvent != null)
            BoughtEvent(null);
    }
}
