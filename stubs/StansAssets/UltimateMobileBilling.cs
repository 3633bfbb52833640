// Stand-in for Stan's Assets' Ultimate Mobile billing (UM_InAppPurchaseManager, UM_InAppProduct, UM_BillingConnectionResult, UM_PurchaseResult): connects, so the product list shows, but buys nothing: every purchase fails and nothing is owned; only StandIn.Billing.Paid (tests) lets a purchase go through.
using System;

public class UM_InAppProduct
{
    public string id { get; set; }
    public string Title { get; set; }
}

public class UM_BillingConnectionResult
{
    public bool isSuccess { get; set; }
}

public class UM_PurchaseResult
{
    public bool isSuccess { get; set; }
    public UM_InAppProduct product { get; set; }
}

public class UM_InAppPurchaseManager
{
    public static UM_InAppPurchaseManager Client { get; } = new UM_InAppPurchaseManager();

    public bool IsConnected { get; private set; }
    public event Action<UM_BillingConnectionResult> OnServiceConnected;
    public event Action<UM_PurchaseResult> OnPurchaseFinished;

    public void Connect()
    {
        IsConnected = true;
        OnServiceConnected?.Invoke(new UM_BillingConnectionResult { isSuccess = true });
    }

    public void Purchase(UM_InAppProduct product)
    {
        bool paid = IsConnected && StandIn.Billing.Paid;
        UnityEngine.Debug.Log("[Billing] Purchase " + product.id + (paid ? " paid" : " failed: unpaid"));
        OnPurchaseFinished?.Invoke(new UM_PurchaseResult { isSuccess = paid, product = product });
    }
}

namespace StandIn
{
    /// <summary>Billing answers unpaid (every purchase fails, nothing owned) unless a test sets Paid; only the test assembly sees it (Stubs.csproj InternalsVisibleTo).</summary>
    public static class Billing
    {
        internal static bool Paid;
    }
}
