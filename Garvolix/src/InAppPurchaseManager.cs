/*
 * Adapts the game to UnityIAPManager. It registers every in-app profile that is not of MICRO type
 * as a consumable and lets only one purchase run at a time. Each start, success and failure is
 * reported to the state manager. The wrapped manager calls back through PurchasingInitialized,
 * ProcessPurchase and OnPurchaseFailed. Each outcome clears the in-progress flag and fires the
 * caller's callbacks at most once before they are dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class InAppPurchaseManager : Garvolix.IUnityIAPResponder
{
    private Garvolix.UnityIAPManager manager;

    private StateManager stateManager;

    public InAppPurchaseManager(StateManager stateManager)
    {
        manager = new Garvolix.UnityIAPManager(this, ELVIVEX.GameBridge.Instance.Username, ELVIVEX.GameBridge.UDID, "MC");
        this.stateManager = stateManager;
    }

    public static InAppPurchaseManager Instance {
        get { return GameController.Instance.InAppPurchaseManager; }
    }

    private static Garvolix.InAppObject[] GetListOfInAppPurchases() {
        List<Profile> profiles = GameController.Instance.GameProfile.GetAllProfiles<InAppProfile>();
        List<Garvolix.InAppObject> result = new List<Garvolix.InAppObject>();

        for(int i = 0; i < profiles.Count; i++) {
            InAppProfile profile = (InAppProfile)profiles[i];
            // MICRO-type profiles are left out of the store product list.
            if(profile.Type != Garvolix.UnityIAPManager.Type.MICRO) {
                Garvolix.InAppObject inApp = new Garvolix.InAppObject(profile.ProductId, profile.ApplePID, profile.GooglePID, ProductType.Consumable);
                result.Add(inApp);
            }
        }

        return result.ToArray();
    }

    public void Init() {
        manager.InitializePurchasing(GetListOfInAppPurchases(), true);
    }

    public void Clean() {
        manager.Clean();
        manager = null;

        stateManager = null;
    }

    /// <summary>
    /// Set by Purchase and cleared only by ProcessPurchase or OnPurchaseFailed; while set, new
    /// purchases are refused.
    /// </summary>
    private bool purchaseInProgress;
    private Action OnSuccess;
    private Action<string> OnFailure;
    /// <summary>
    /// It is the caller's job to make sure that the Purchasing Manager is initialized:<br/>
    /// <code>InAppPurchaseManager.IsInitialized()</code>
    /// </summary>
    /// <param name="productId"></param>
    /// <returns></returns>
    public bool Purchase(string productId, Action OnSuccess = null, Action<string> OnFailure = null) {
        // A second request while one is running returns false and keeps the first caller's
        // callbacks.
        if(!purchaseInProgress) {
            purchaseInProgress = true;
            this.OnSuccess = OnSuccess;
            this.OnFailure = OnFailure;
            manager.PurchaseProduct(productId);
            stateManager.InAppStart(productId);
            return true;
        }
        return false;
    }

    public string GetLocalizedPriceString(InAppProfile profile) {
        Product product = manager.GetProductWithId(profile.ProductId);

        // With no store product (null fails the is check), a profile priced at 4.99 shows as
        // "4.99$".
        return product is Product ? product.metadata.localizedPriceString : string.Format("{0}$", profile.PriceInDollars);
    }

    public float GetLocalizedPrice(InAppProfile profile) {
        Product product = manager.GetProductWithId(profile.ProductId);

        // Falls back to the profile's dollar price when the store has no product for this id.
        return product is Product ? (float) product.metadata.localizedPrice : profile.PriceInDollars;
    }

    public bool IsInitialized() {
        return Garvolix.UnityIAPManager.IsInitialized();
    }

    public void PurchasingInitialized() {
        EventManager.Instance.CallEvent(EventData.Create(GameEvent.PurchasingInitialized, null));
    }

    public bool ProcessPurchase(string productId, string transactionId) {
        purchaseInProgress = false;
        // A purchase the state manager refuses is sent down the failure path with
        // transactionFinished false, and the success callback is not invoked.
        bool result = stateManager.InAppSuccess(productId, transactionId);
        if(result) {
            if(OnSuccess != null) {
                OnSuccess.Invoke();
            }
            OnSuccess = null;
            OnFailure = null;
        } else {
            OnPurchaseFailed(productId, "ProcessingValidPurchaseFailed", false);
        }
        return result;
    }

    public void OnPurchaseFailed(string productId, string failureReason, bool transactionFinished = true) {
        // Clears the flag and both callbacks afterwards so the next purchase can start.
        stateManager.InAppFail(productId, failureReason, transactionFinished);
        if(OnFailure != null) {
            OnFailure.Invoke(failureReason);
        }

        Debug.LogWarningFormat("[InAppPurchaseManager] Purchase failed ({0}).", failureReason);

        purchaseInProgress = false;
        OnSuccess = null;
        OnFailure = null;
    }
}
