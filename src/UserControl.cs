using System;
using UnityEngine;

/// <summary>
/// The on-screen player buttons (use, crouch, run, battle mode, the sensitivity slider) call
/// these methods; each raises its static event for the player, tutorial and helper code.
/// </summary>
public class UserControl : MonoBehaviour
{
    public static UserControl Instance { get; private set; }

    public static event Action onUse;
    public static event Action<bool> onSetCrouch;
    public static event Action<bool> onSetRun;
    public static event Action<bool> onSetSwim;
    public static event Action<bool> OnSetAgresive;
    public static event Action<float> onChangeSensetivity;

    private void Awake()
    {
        Instance = this;
    }

    public void Use()
    {
        onUse?.Invoke();
    }

    public void SetCrouch(bool state)
    {
        onSetCrouch?.Invoke(state);
    }

    public void SetRun(bool state)
    {
        onSetRun?.Invoke(state);
    }

    public void SetSwim(bool state)
    {
        onSetSwim?.Invoke(state);
    }

    public void SetAgresive(bool state)
    {
        OnSetAgresive?.Invoke(state);
    }

    public void ChangeSensetivity(float value)
    {
        onChangeSensetivity?.Invoke(value);
    }
}
