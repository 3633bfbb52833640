using GALMEZA.Reusable;
using UnityEngine;

namespace PG.EnvironmentStates
{
    /// <summary>
    /// A damaged environment object and the health it has left.
    /// </summary>
    public class EnvironmentItem
    {
        public int UniqueID;
        public RangedFloatValue SavedHealth;
    }

    /// <summary>
    /// A hidden environment object (or tree top), shown again when SpawnTimer runs out.
    /// </summary>
    public class EnvironmentItemDeactivated
    {
        public int UniqueID;
        public float SpawnTimer;
        public Transform Element;
    }

    /// <summary>
    /// A destroyed environment object, spawned again from its prefab when SpawnTimer runs out.
    /// </summary>
    public class EnvironmentItemDestroyed
    {
        public int UniqueID;
        public Vector3 Position;
        public Quaternion Rotation;
        public string PrefabName;
        public Vector3 Scale;
        public float SpawnTimer;
    }

    /// <summary>
    /// The saved state of one environment object: its health, or how it was hidden or destroyed.
    /// </summary>
    public class EnvironmentItemStorage
    {
        public int id;
        public RangedFloatValue SavedHealth;
        public DeactivatedEnvironmentInfo DeactivateInfo;
        public DestroyedEnvironmentInfo DestroyedInfo;
    }

    public class DeactivatedEnvironmentInfo
    {
        public float SpawnTimer;
    }

    public class DestroyedEnvironmentInfo
    {
        public float SpawnTimer;
        public Vector3 Scale;
    }
}
