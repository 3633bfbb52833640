/*
 * Plain data holders: per-animal stats, per-animal drop lists, and drop entries that pair an item
 * name with a float value. They hold no logic, so any meaning given to these values comes from the
 * code that fills and reads them.
 */
using System.Collections.Generic;

public class AnimalData_DB
{
    public int id { get; set; }
    public string name { get; set; }
    public int health { get; set; }
    public float baseSpeed { get; set; }
    public float runSpeed { get; set; }
    public float addSpeed { get; set; }
    public float ternSpeed { get; set; }
    /// <summary>
    /// Stored as an int rather than a bool; callers decide what its values mean.
    /// </summary>
    public int IsCanAttack { get; set; }

    public float AttackRate { get; set; }
    public int DamageScore { get; set; }
    public float attackDistance { get; set; }
    public float AttackDistanceBonus { get; set; }
    public float ReactionDistance { get; set; }
    public int growHpPerSec { get; set; }
    public int lifeTime { get; set; }
    public int flockCount { get; set; }
    public float attackRadius { get; set; }
    public float spawnChance { get; set; }
    public float NestSize { get; set; }
    public float SpawnTime { get; set; }
}
public class AnimalDrops
{
    public string name { get; set; }
    public int id { get; set; }
    /// <summary>
    /// Starts as an empty list, so callers can add drops without a null check.
    /// </summary>
    public List<Drops> files = new List<Drops>();
}

public class Drops
{
    public string Item { get; set; }
    public float Value { get; set; }
}
