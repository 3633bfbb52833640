using GameEvents;
using UnityEngine;

/// <summary>
/// The water surface. WaterLevel is the height swimming, animals and sounds go by (a lake
/// trigger moves it while the camera is inside). The view is under water while the camera is
/// below that height, or while madness makes the player feel drowning.
/// </summary>
public class GameWater : MonoBehaviour
{
    public static GameWater instance;

    public static float WaterLevel { get; set; }

    public static bool IsUnderWater { get; private set; }

    private bool _drowning;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        Camera cam = Camera.main;
        bool underWater = _drowning || (cam != null && cam.transform.position.y < WaterLevel);
        // Coming up leaves drops on the lens.
        if (IsUnderWater && !underWater)
            EventManager.Instance.RaiseOnDryLense();
        IsUnderWater = underWater;
    }

    public void SetDrowing(bool state)
    {
        _drowning = state;
    }
}
