using System;
using UnityEngine;

/// <summary>
/// The player's money. Each currency ("GOLD") is a PlayerPrefs int under its own name, kept outside
/// the save slots: it survives SaveController.DeleteSave (the wipe reward adds gold, then deletes the
/// save) and is shared by all slots.
/// </summary>
public static class Wallet
{
    public const string GOLD = "GOLD";

    public static event Action<string> OnCurrencyChanged;
    public static event Action OnGoldChanged;

    public static int Gold
    {
        get { return GetCurrency(GOLD); }
    }

    public static int GetCurrency(string currency)
    {
        return PlayerPrefs.GetInt(currency, 0);
    }

    public static void AddCurrency(string currency, int amount)
    {
        PlayerPrefs.SetInt(currency, GetCurrency(currency) + amount);

        if (OnCurrencyChanged != null)
            OnCurrencyChanged(currency);
        if (currency == GOLD && OnGoldChanged != null)
            OnGoldChanged();
    }

    public static bool CanBuy(int cost)
    {
        return Gold >= cost;
    }

    /// <summary>
    /// Callers check CanBuy first.
    /// </summary>
    public static void Buy(int cost)
    {
        AddCurrency(GOLD, -cost);
    }
}
