/*
 * Reports a map screen to analytics and raises the map-opened event, with true on OpenMap and
 * false on CloseMap.
 */
using UnityEngine;
using GameEvents;

public class OpenMapScr : MonoBehaviour
{
    public OpenMapScr()
    {
    }

    public void OpenMap()
    {
        MySingleton.Instance.Analytics.SendScreen("Screen _ OpenMap");
        EventManager.Instance.RaiseOnMapOpened(true);
    }

    public void CloseMap()
    {
        MySingleton.Instance.Analytics.SendScreen("Screen _ CloseMap");
        EventManager.Instance.RaiseOnMapOpened(false);
    }
}
