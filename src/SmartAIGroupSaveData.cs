/*
 * Plain records that SmartAIGroup fills and serializes to XML on save: one per group, with its
 * flock size, remaining respawn countdown and one AnimalState per live animal.
 */
using AI;
using System.Collections.Generic;
using UnityEngine;

public class AnimalState
{
    public Vector3 position;
    public Quaternion rotation;
    public SmartAI.States state;

    public float currentHealth;
    public float maxHealth;
    public float Scale
    {
        get;
        set;
    }
    public float tamingValue;
    public float TamingBarMax;
    public float TamingDamage;
}

public class SmartAIGroupSaveData
{
    public int animalID;

    public int groupSize;

    public List<AnimalState> animalStates; 

    public float SpawnTime;
}
