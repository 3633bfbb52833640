using System;
using GALMEZA.Reusable;
using GameItems;
using UnityEngine;

/// <summary>
/// Anything in the world that can be hit: resources, animals, creeps and the player.
/// </summary>
public class EnvironmentObject : MonoBehaviour
{
    /// <summary>
    /// Raised for every kill that earns the player experience (EnvironmentItemSource.GetExp).
    /// A field, not an event, so that subclasses can invoke it.
    /// </summary>
    public static Action destroy;

    [SerializeField] private RangedFloatValue _health = new RangedFloatValue(0, 100, 100);
    // A share of the damage taken away: 0 takes all of it, 1 none.
    [SerializeField] private RangedFloatValue _damageReduce = new RangedFloatValue(0, 1, 0);
    [SerializeField] private DamageType _objectType;
    [SerializeField] private bool _isHitable = true;
    [SerializeField] private bool _isTameAble;
    private float _tamingBarMax;
    private float _tamingBar;

    public RangedFloatValue Health
    {
        get { return _health; }
        set { _health = value; }
    }

    public RangedFloatValue DamageReduce
    {
        get { return _damageReduce; }
        set { _damageReduce = value; }
    }

    public DamageType objectType
    {
        get { return _objectType; }
        set { _objectType = value; }
    }

    /// <summary>
    /// An object with no health left is broken and takes no more hits.
    /// </summary>
    public bool IsHitable
    {
        get { return _isHitable && Health.CurrentValue > 0; }
        set { _isHitable = value; }
    }

    public bool IsTameAble
    {
        get { return _isTameAble; }
        set { _isTameAble = value; }
    }

    public float TamingBarMax
    {
        get { return _tamingBarMax; }
        set { _tamingBarMax = value; }
    }

    public float tamingBar
    {
        get { return _tamingBar; }
        set { _tamingBar = value; }
    }

    /// <summary>
    /// An object taken back from the pool or shown again comes back whole (the player and
    /// animals keep their health and override this).
    /// </summary>
    public virtual void OnEnable()
    {
        Health.SetCurrentToMax();
    }

    /// <summary>
    /// Leaves the object without health; subclasses remove or hide it.
    /// </summary>
    public virtual bool Destroy()
    {
        Health.CurrentValue = Health.MinValue;
        return true;
    }

    public virtual void GetDamage(float damage, DamageType damageType = DamageType.Null, Transform sender = null, Vector3 hitPoint = default(Vector3), Collider hitCollider = null)
    {
        if (!IsHitable)
            return;

        Health.CurrentValue -= GetReducedDamage(damage);
        if (Health.CurrentValue <= 0)
            Destroy();
    }

    /// <summary>
    /// With DamageReduce 0.2, a damage of 10 becomes 8.
    /// </summary>
    public float GetReducedDamage(float damage)
    {
        return damage * (1 - DamageReduce.CurrentValue);
    }

    /// <summary>
    /// How far taming has come, from 0 to 1.
    /// </summary>
    public float GetTamePersents()
    {
        return TamingBarMax > 0 ? tamingBar / TamingBarMax : 0;
    }
}
