// Stand-in for Ultimate Mobile billing: a host-registered catalogue; every purchase/restore is unpaid unless SetPaidForTest.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UM_InAppProduct
{
    public string id;
    public string LocalizedPrice;
}

public class UM_BillingConnectionResult
{
    public bool isSuccess;
}

public class UM_PurchaseResult
{
    public bool isSuccess;
    public UM_InAppProduct product;
}

public class UM_InAppPurchaseManager
{
    static readonly Dictionary<string, UM_InAppProduct> catalogue = new Dictionary<string, UM_InAppProduct>();
    static readonly HashSet<string> paid = new HashSet<string>();
    static UM_InAppPurchaseManager client;
    static UM_InAppPurchaseManager() { Host.WorldReset += () => { catalogue.Clear(); paid.Clear(); client = null; }; }

    public static UM_InAppPurchaseManager Client => client ??= new UM_InAppPurchaseManager();
    public static void RegisterProduct(string id, string price) => catalogue[id] = new UM_InAppProduct { id = id, LocalizedPrice = price };
    public static void SetPaidForTest(string id) => paid.Add(id);
    public static UM_InAppProduct GetProductById(string id) => catalogue.TryGetValue(id, out var p) ? p : null;

    public event Action<UM_BillingConnectionResult> OnServiceConnected;
    public event Action<UM_PurchaseResult> OnPurchaseFinished;
    public bool IsConnected { get; private set; }

    /// <summary>
    /// Always succeeds and raises OnServiceConnected inside Connect, whereas a real store
    /// connection completes asynchronously.
    /// </summary>
    public void Connect()
    {
        IsConnected = true;
        OnServiceConnected?.Invoke(new UM_BillingConnectionResult { isSuccess = true });
    }

    public bool IsProductPurchased(string id) => IsConnected && paid.Contains(id);

    /// <summary>
    /// No store dialog appears: OnPurchaseFinished is raised at once inside Purchase, unlike the
    /// real flow, which waits on the store.
    /// </summary>
    public void Purchase(string id)
    {
        var product = GetProductById(id) ?? new UM_InAppProduct { id = id, LocalizedPrice = "" };
        OnPurchaseFinished?.Invoke(new UM_PurchaseResult { isSuccess = IsConnected && catalogue.ContainsKey(id) && paid.Contains(id), product = product });
    }

    public void RestorePurchases()
    {
        foreach (var p in new List<UM_InAppProduct>(catalogue.Values))
            OnPurchaseFinished?.Invoke(new UM_PurchaseResult { isSuccess = IsConnected && paid.Contains(p.id), product = p });
    }
}
