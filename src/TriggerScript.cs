using System;
using UnityEngine;

/// <summary>
/// A zone of the tutorial island: the player walking in raises the static event of the zone's kind.
/// </summary>
public class TriggerScript : MonoBehaviour
{
    public enum TriggerType
    {
        Crouch,
        Bucket,
        RockFall,
        CubeEnter,
        LionAgression
    }

    public static Action crouch;
    public static Action bucket;
    public static Action rockFall;
    public static Action cubeEnter;
    public static Action lionAgression;

    [SerializeField] private TriggerType _type;

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        Action action = _type == TriggerType.Crouch ? crouch
            : _type == TriggerType.Bucket ? bucket
            : _type == TriggerType.RockFall ? rockFall
            : _type == TriggerType.CubeEnter ? cubeEnter
            : lionAgression;
        if (action != null)
        {
            action();
        }
    }
}
