// Stand-in for Stan's Assets' Ultimate Mobile billing (UM_InAppPurchaseManager, UM_InAppProduct, UM_BillingConnectionResult): never connected to a store, so nothing is bought; only StandIn.Billing.Paid (tests) turns it on.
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

public class UM_InAppPurchaseManager
{
    public static UM_InAppPurchaseManager Client { get; } = new UM_InAppPurchaseManager();

    public bool IsConnected { get { return StandIn.Billing.Paid; } }
    public event Action<UM_BillingConnectionResult> OnServiceConnected;
}

namespace StandIn
{
    /// <summary>Billing answers unpaid (not connected, nothing owned) unless a test sets Paid.</summary>
    public static class Billing
    {
        public static bool Paid;
    }
}
