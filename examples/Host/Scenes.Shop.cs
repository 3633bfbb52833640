// The wipe-reward window, a scene the main menu's CompensationController adds once when a save from before the wipe exists:
// its text and the button that takes the gold (and deletes the old saves).
using Compensation;
using StandIn;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterShop()
        {
            Engine.RegisterScene("Wipe Reward", () =>
            {
                var root = new GameObject("WipeReward", typeof(Canvas));
                var window = root.AddComponent<CompensationUIController>();
                MakeLabel(root, "Message", "The world was renewed. Your old saves are gone: take 3000 gold.");
                AnalyticsEvent<SendAnalyticsEvent>(root, "Compensation", "Offer", "Wipe Reward", "start");
                var receive = MakeButton(root, "Receive", "Receive");
                receive.onClick.AddListener(AnalyticsEvent<SendAnalyticsEvent>(receive.gameObject, "Compensation", "Received", "Wipe Reward", "manual").BtnSend);
                receive.onClick.AddListener(window.Btn_RecieveCompensation);
            });
        }
    }
}
