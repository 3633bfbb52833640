/*
 * Sends an analytics event with category, action and label when the lifecycle point chosen in type
 * is reached, or on BtnSend. Subclasses replace SendEvent to change the destination.
 */
using Analytics;
using UnityEngine;

public class SendAnalyticsEvent : MonoBehaviour
{
    public string category;
    public string action;
    public string label;

    private enum EventType
    {
        start,
        update,
        onEnable,
        onDisable,
        manual
    }


    [SerializeField] private EventType type;

    public void Start()
    {
        if (type == EventType.start) SendEvent();
    }

    public void OnEnable()
    {
        if (type == EventType.onEnable) SendEvent();
    }

    public void OnDisable()
    {
        if (type == EventType.onDisable) SendEvent();
    }

    /// <summary>
    /// For UI buttons; it sends regardless of the selected type.
    /// </summary>
    public void BtnSend()
    {
        SendEvent();
    }

    protected virtual void SendEvent()
    {
        MySingleton.Instance.Analytics.SendEvent(category, action, label);
    }
}
