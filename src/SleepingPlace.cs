/*
 * Interactable bed usable only at night. Use starts the sleep sequence: it fades the interface to
 * black, waits 1.5 real seconds, advances and skips day time by SLEEP_TIME, clears extras via
 * PickupTrigger and applies the player's sleep.
 */
using System.Collections;
using UnityEngine;

using Random = UnityEngine.Random;

public class SleepingPlace : GameItems.InteractableBase
{
    public override GameObject icon { get; set; }
    private const float SLEEP_TIME = 800f;

    public override float interactTime
    {
        get { return 1f; }
    }

    public override string path
    {
        get { return GameItems.IconPath.SleepIcon.ToString(); }
    }

    public override bool canInteract
    {
        get { return SunController.IsNight; }
    }

    public override void Use()
    {
        Sleep();
    }

    public void Sleep()
    {
        // The icon is removed even when it is not night and no sleep starts.
        if (SunController.IsNight)
        {
            StartCoroutine(Sleeping());
        }

        DespawnIcon();
    }

    public IEnumerator Sleeping()
    {
        StartCoroutine(InterfaceController.Instance.InterfaceSleep(3, Color.black));
        // Waits in real time, so Time.timeScale does not stretch or stop the delay.
        yield return new WaitForSecondsRealtime(1.5f);

        SunController.Instance.CurrentDayTime += SLEEP_TIME;
        SunController.Instance.SkipTime(SLEEP_TIME);

        PickupTrigger.instance.RemoveExtras();

        PlayerStats.instance.Sleep();
    }
}
