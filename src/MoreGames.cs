using UnityEngine;

public static class MoreGames
{
    /// <summary>PlayerPrefs key MySingleton checks: the prompt is offered only while it is absent.</summary>
    private const string SHOW_RATE_US_KEY = "ShowRateUs";

    /// <summary>
    /// Asks the player to rate the game. With rememberShown the prompt is marked as shown, so it is
    /// not offered again on later launches.
    /// </summary>
    public static void ShowRateUs(bool rememberShown)
    {
        Debug.Log("[RateUs] Do you like the game? Please rate us!");
        // the player may leave for the store to rate: no ad when the game comes back
        if (Advertise.AdvertiseService.Instance != null)
            Advertise.AdvertiseService.Instance.SetIgnoreADAfterRateUs(true);
        if (rememberShown)
            PlayerPrefs.SetInt(SHOW_RATE_US_KEY, 1);
    }
}
