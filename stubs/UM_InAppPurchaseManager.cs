// Stand-in for the billing plugin (UM_InAppPurchaseManager and its result types). It answers unpaid: the catalogue is
// read from billing_catalogue.txt, nothing is purchased unless a test's own call marks it, and every purchase fails.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class UM_BaseResult
{
    public bool IsSucceeded { get; protected set; }
}

public class UM_BillingConnectionResult : UM_BaseResult
{
    public bool isSuccess;

    public UM_BillingConnectionResult(bool success) { isSuccess = success; IsSucceeded = success; }
}

public class UM_PurchaseResult : UM_BaseResult
{
    public bool isSuccess;

    public UM_PurchaseResult(bool success) { isSuccess = success; IsSucceeded = success; }
}

public class UM_InAppProduct
{
    public string id;
    public string Description;
    public string LocalizedPrice;
}

public class UM_InAppPurchaseManager : SA_Singleton<UM_InAppPurchaseManager>
{
    private readonly HashSet<string> purchased = new HashSet<string>();

    public static event Action<UM_BillingConnectionResult> OnBillingConnectFinishedAction;
    public static event Action<UM_PurchaseResult> OnPurchaseFlowFinishedAction;
    public static event Action<UM_BaseResult> OnPurchasesRestoreFinishedAction;

    public bool IsInited { get; private set; }

    public List<UM_InAppProduct> InAppProducts { get; } = new List<UM_InAppProduct>();

    internal static void ResetEvents()
    {
        OnBillingConnectFinishedAction = null;
        OnPurchaseFlowFinishedAction = null;
        OnPurchasesRestoreFinishedAction = null;
    }

    /// <summary>Connects: reads the store catalogue and reports success.</summary>
    public void Init()
    {
        InAppProducts.Clear();
        foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "billing_catalogue.txt")))
        {
            string[] p = line.Split('\t');
            if (p.Length == 3 && !line.StartsWith("#")) InAppProducts.Add(new UM_InAppProduct { id = p[0], Description = p[1], LocalizedPrice = p[2] });
        }
        IsInited = true;
        if (OnBillingConnectFinishedAction != null) OnBillingConnectFinishedAction(new UM_BillingConnectionResult(true));
    }

    public bool IsProductPurchased(string productId)
    {
        return productId != null && purchased.Contains(productId);
    }

    /// <summary>For a test's own call only: marks a product as bought on the store's side.</summary>
    public void MarkPurchasedForTest(string productId)
    {
        purchased.Add(productId);
    }

    /// <summary>Unpaid: the purchase flow ends without success.</summary>
    public void Purchase(string productId)
    {
        if (OnPurchaseFlowFinishedAction != null) OnPurchaseFlowFinishedAction(new UM_PurchaseResult(false));
    }
}
