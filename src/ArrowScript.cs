/*
 * Flies a launched arrow in one of two ways. With a SmartAI target, it follows the target along an
 * arc and deals damage on arrival. With no target, it flies freely with gravity until a raycast
 * hits something outside the player's hierarchy. LaunchTo takes one arrow item out of the
 * inventory and picks the coroutine; both paths finish by despawning through SmartPool.
 */
using System.Collections;
using GameItems;
using AI;
using UnityEngine;

public class ArrowScript : MonoBehaviour
{
    [SerializeField]
    private TrailRenderer trailRenderer;
    [SerializeField]
    private Transform selfTrans;

    private Vector3 startPos;
    private Vector3 virtPos;
    private Vector3 actPos;
    private float startDistance;
    private float curDistance;

    public Transform targetTrans = null;

    public float launchForce = 10f;

    [SerializeField]
    [Range(0, 10)]
    private float h = 10;

    public float gravForce = 1.5f;

    private Ray ray;
    private RaycastHit hit;

    public EnvironmentObject eo = null;

    private DB_Core _core;

    /// <summary>
    /// Cached lazily from this object; items[0] supplies the id used both for inventory removal and
    /// for the damage lookup.
    /// </summary>
    public DB_Core Core
    {
        get
        {
            if (_core == null)
            {
                _core = transform.GetComponent<DB_Core>();
            }
            return _core;
        }
    }

    IEnumerator followTarget;

    float speed;
    Vector3 newPos;

    public void LaunchTo(EnvironmentObject eo = null, int startDamage = 0)
    {
        // Targets without SmartAI are dropped, so they take the free-flight path.
        if (eo && !eo.GetComponent<SmartAI>())
            eo = null;

        // One arrow is consumed from the inventory before flight, whichever path follows.
        InventoryDB.inventoryDB.AddItem(Core.items[0].id, -1, ItemSource.Null);

        this.eo = eo;

        if (eo)
            targetTrans = eo.transform;

        // Stored so that FollowTarget can stop itself by reference when it finishes.
        followTarget = eo ? FollowTarget(startDamage) : FollowTargetSimple();
        StartCoroutine(followTarget);
    }

    IEnumerator FollowTarget(int startDamage)
    {
        trailRenderer.enabled = true;

        startPos = selfTrans.position;
        virtPos = startPos;
        curDistance = Mathf.Infinity;

        // Flight ends once the ground-track point is within 1 unit of the target.
        while (curDistance > 1f)
        {
            // Recomputed every frame because the target moves while the start point stays fixed.
            startDistance = Vector3.Distance(startPos, targetTrans.position);

            virtPos = Vector3.MoveTowards(virtPos, targetTrans.position, Time.deltaTime * launchForce);

            curDistance = Vector3.Distance(virtPos, targetTrans.position);

            // The arc height is h·sin(π·(1 − cur/start)). At launch cur equals start, giving sin 0
            // = 0. Halfway, cur is start/2, giving sin(π/2) = 1, so the arrow is h above the
            // track. On arrival the height returns to 0.
            actPos = virtPos + Vector3.up * h * Mathf.Sin(Mathf.PI * (1f - curDistance / startDistance));

            // The extra 90° about X turns the arrow's local up axis to face the direction of
            // travel, the same axis FollowTargetSimple flies along.
            selfTrans.rotation = Quaternion.LookRotation(actPos - selfTrans.position) * Quaternion.Euler(90, 0, 0);
            selfTrans.position = actPos;

            yield return null;
        }

        trailRenderer.enabled = false;

        // The balance value is truncated to int before startDamage is added.
        int damage = (int)BalanceManager.GetItemData(Core.items[0].id).damageScores;

        var smAI = eo as SmartAI;
        // A SmartAI whose InLove flag is set takes no damage, though the arrow still sticks to it.
        if (!smAI || !smAI.InLove)
        {
            eo.GetDamage(damage + startDamage, DamageType.Animal, PlayerStats.instance.transform, default(Vector3));
            if (Interface_TargetInfo.instance != null)
            {
                Interface_TargetInfo.instance.SetInto(eo.Health.Percents, eo.objectType.ToString());
            }
        }

        // Parenting the arrow to the target keeps it stuck in place as the target moves until the
        // pool despawns it.
        selfTrans.parent = targetTrans;
        Debug.Log(targetTrans.name);

        SmartPool.Instance.Despawn(gameObject, 1);

        StopCoroutine(followTarget);
        followTarget = null;
    }

    IEnumerator FollowTargetSimple()
    {
        trailRenderer.enabled = true;

        while (true)
        {
            yield return null;

            // Each step moves launchForce along the arrow's up axis plus a fixed downward
            // gravForce. Because the arrow is re-aimed at newPos every frame, the path bends
            // further down on each step.
            newPos = selfTrans.position + (selfTrans.up * launchForce + Vector3.down * gravForce) * Time.deltaTime;
            speed = Vector3.Distance(newPos, selfTrans.position);

            ray = new Ray(selfTrans.position, newPos - selfTrans.position);
            // The ray covers exactly this frame's step, on all layers and ignoring triggers, so a
            // fast arrow can't pass through a collider between frames.
            if (Physics.Raycast(ray, out hit, speed, -1, QueryTriggerInteraction.Ignore))
            {
                // Hits on the player's own hierarchy are ignored so the arrow isn't stopped by its
                // shooter. An object tagged Player must exist here.
                if (hit.transform.root != GameObject.FindGameObjectWithTag("Player").transform.root)
                {
                    enabled = false;
                    break;
                }
            }

            selfTrans.LookAt(newPos);
            selfTrans.rotation = selfTrans.rotation * Quaternion.Euler(90, 0, 0);
            selfTrans.position = newPos;
        }

        trailRenderer.enabled = false;

        SmartPool.Instance.Despawn(gameObject, 3);
    }
}
