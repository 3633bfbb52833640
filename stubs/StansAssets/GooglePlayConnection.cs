// Stand-in for Stan's Assets' GooglePlayConnection and its SA.Android.Vending.Billing / SA.Common.Pattern namespaces: a plain sign-in that always reports connected; the namespaces hold only internal placeholders because src merely imports them.
public class GooglePlayConnection
{
    public static GooglePlayConnection Instance { get; } = new GooglePlayConnection();

    public bool IsConnected { get { return true; } }
}

namespace SA.Android.Vending.Billing
{
    internal static class NamespacePlaceholder { }
}

namespace SA.Common.Pattern
{
    internal static class NamespacePlaceholder { }
}
