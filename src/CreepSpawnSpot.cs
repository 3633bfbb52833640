/*
 * Spawns a small group of creeps from a pooled prefab around this object, keeps them as its
 * children, and drives their state, animation and NavMesh destinations every LateUpdate. Start
 * picks a pride, spawns through SmartPool, then rebuilds the creeps array from this transform's
 * children. LateUpdate, Boss and RespawnCreepForTime all index that array by position. Each frame
 * Boss picks the first creep still parented here as leader; the leader wanders and followers path
 * to it, while non-idiot creeps also chase or flee an enemy set on their controller and run home
 * when pulled too far. Respawn refills a slot after a delay and reuses its index as the controller
 * id.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class CreepSpawnSpot : MonoBehaviour
{
    /// <summary>
    /// When true, Start replaces thisPride with a random entry of prides, so prides must then be
    /// non-empty.
    /// </summary>
    public bool isRandomize = true;

    int ran;
    /// <summary>
    /// Selects the simpler behaviour in LateUpdate: creeps only wander at random and switch between
    /// idle and walk, ignoring enemies, the home leash and the leader.
    /// </summary>
    public bool isIdiots;

    private Transform trans;
    /// <summary>
    /// Spawn position captured in Start. It is the centre for spawn offsets, the point creeps run
    /// back to, and the reference for the 100-unit leash.
    /// </summary>
    private Vector3 pridePosition;

    /// <summary>
    /// Cached components of one creep. Because creeps is an array of structs, fields such as oldPos
    /// persist only when written through creeps[i], not through a local copy.
    /// </summary>
    [System.Serializable]
    public struct Creep
    {
        public GameObject Instant;
        public Transform trans;
        public CreepController controller;
        public Animation animation;
        public NavMeshAgent navAgent;
        public AudioSource audioSrc;
        /// <summary>
        /// Position seen in the previous LateUpdate. It starts at Vector3.zero, so the first
        /// frame's measured displacement is the creep's whole position.
        /// </summary>
        public Vector3 oldPos;
        public Transform enemy;
        public Transform enemyPride;
    };
    /// <summary>
    /// Filled twice in Start: first by Spawn, then rebuilt from every child of this transform, so
    /// an index follows sibling order.
    /// </summary>
    private Creep[] creeps;
    /// <summary>
    /// Leader chosen by Boss each frame. Followers path to it, and only it wanders to random points
    /// in ChangeTarget.
    /// </summary>
    private Transform boss;
    private Vector3 differencePosition;

    /// <summary>
    /// Scratch copies for the creep being processed in the LateUpdate loop; they are overwritten on
    /// each iteration.
    /// </summary>
    private Vector3 creepPos;
    private CreepController creepContr;
    private NavMeshAgent creepNavAgent;
    private Transform creepTrans;
    private Animation creepAnim;

    private Transform targetTransform;
    [System.Serializable]
    public struct Pride
    {
        public GameObject creepPrefab;
        /// <summary>
        /// Overwritten in Start with a value from 0 to 3 before spawning, so the inspector value
        /// does not set the count.
        /// </summary>
        public int creepNum;
    }
    public Pride[] prides;
    public Pride thisPride;
    public Vector3 randomPoint;
    /// <summary>
    /// One shared handle for the idle retarget coroutine, so across all creeps only one retarget is
    /// pending at a time.
    /// </summary>
    public IEnumerator changeTargetCorr;

    // Use this for initialization
    void Start()
    {
        trans = transform;
        pridePosition = trans.position;
        if(isRandomize)
        {
            thisPride = prides[Random.Range(0, prides.Length)];
        }
        // The integer Random.Range excludes the max, giving 0 to 3. Spawn then draws 1 up to that
        // value, and 0 still yields one creep because Random.Range(1, 1) returns 1.
        thisPride.creepNum = Random.Range(0, 4);
        Spawn(thisPride.creepPrefab, thisPride.creepNum);
        // Requires an object tagged Player at start. The creep loop in LateUpdate runs only once
        // targetTransform is set.
        targetTransform = GameObject.FindGameObjectWithTag("Player").transform;

        // Rebuilt from all children, so any object parented here gets a slot; the entries Spawn
        // filled are replaced.
        creeps = new Creep[trans.childCount];
        for (int i = 0; i < trans.childCount; i++)
        {
            creeps[i].Instant = trans.GetChild(i).gameObject;
            creeps[i].trans = creeps[i].Instant.transform;
            creeps[i].controller = creeps[i].Instant.GetComponent<CreepController>();
            creeps[i].animation = creeps[i].Instant.GetComponentInChildren<Animation>();
            creeps[i].navAgent = creeps[i].Instant.GetComponent<NavMeshAgent>();
            creeps[i].audioSrc = creeps[i].Instant.GetComponent<AudioSource>();
        }
    }

    /// <summary>
    /// Sends an idiot creep to a point from its controller's RandomizePoint(25). It is skipped
    /// while the agent is disabled, since SetDestination needs an active agent.
    /// </summary>
    void ChangeTargetForIdiots(CreepController creepContr, NavMeshAgent navAgent)
    {
        if (navAgent.enabled)
        {
            Vector3 c = creepContr.RandomizePoint(25.0f);
            navAgent.SetDestination(c);
        }
    }

    void LateUpdate()
    {
        if (targetTransform == null)
        {
            targetTransform = GameObject.FindGameObjectWithTag("Player").transform;
        }
        else
        {

            // Runs before the creep loop so the leader and the per-frame stopping distance are set
            // first. The attack and flee branches below then override stoppingDistance for this
            // frame only.
            Boss();
            for (int i = 0; i < creeps.Length; i++)
            {
                // A creep with no parent has been detached from the spot and is skipped, but its
                // slot stays for RespawnCreepForTime.
                if (creeps[i].trans.parent == null)
                {
                    continue;
                }
                creepPos = creeps[i].trans.position;
                creepContr = creeps[i].controller;
                creepNavAgent = creeps[i].navAgent;
                creepTrans = creeps[i].trans;
                creepAnim = creeps[i].animation;
                creepContr.boss = boss;

                differencePosition = creepPos - creeps[i].oldPos;
                creeps[i].oldPos = creepPos;

                differencePosition = creepTrans.InverseTransformDirection(differencePosition);
                // Displacement since the last frame, in the creep's local axes, divided by
                // deltaTime; velocity is the squared speed. Example: moving 0.05 units in a 0.02 s
                // frame gives 2.5 units/s and velocity 6.25.
                float velocity = (differencePosition / Time.deltaTime).sqrMagnitude;

                if (isIdiots)
                {
                    if (creepContr.isDead)
                    {
                        creepContr.Destroy();
                    }
                    else
                    {
                        // A 0–100 draw exceeds 99.9 about once per thousand frames, so an idiot
                        // creep picks a new wander point only rarely.
                        if (Random.Range(0f, 100f) > 99.9f)
                        {
                            ChangeTargetForIdiots(creepContr, creepNavAgent);
                        }
                        // The threshold scales with agent speed and creep size. Speed 4 at scale 1
                        // gives 2, which is compared against the squared speed.
                        if (velocity < creepNavAgent.speed * creepTrans.lossyScale.x / 2f)
                        {
                            creepContr.creepState = CreepController.State.idle;
                            creepAnim.Play("idle");
                        }
                        else
                        {
                            creepContr.creepState = CreepController.State.walk;
                            creepAnim.Play("walk");
                            creepNavAgent.speed = creepContr.walkSpeed;
                        }
                    }
                }
                else
                {
                    // The branches are exclusive and checked in order: death, leash, returning
                    // home, enemy, then idle, run or walk by movement.
                    if (creepContr.creepState == CreepController.State.death)
                    {
                        creepContr.Destroy();
                    }
                    else if (Vector3.Distance(pridePosition, creepPos) > 100 &&
                        !creepContr.toTheHome)
                    {
                        // More than 100 units from home and not yet returning: the creep drops its
                        // enemy and runs back at double walk speed. toTheHome keeps this from
                        // repeating every frame.
                        creepContr.creepState = CreepController.State.run;
                        creepAnim.Play("run");
                        creepNavAgent.speed = creepContr.walkSpeed * 2f;
                        if (creepNavAgent.enabled)
                        {
                            creepNavAgent.SetDestination(pridePosition);
                        }
                        creepContr.enemy = null;
                        creepContr.toTheHome = true;
                    }
                    else if(creepContr.toTheHome)
                    {
                        // While returning, the flag clears once the creep slows below the idle
                        // threshold, whether it reached home or stalled.
                        if (velocity < creepNavAgent.speed * creepTrans.lossyScale.x / 2f)
                        {
                            creepContr.toTheHome = false;
                        }
                    }
                    else if (creepContr.enemy != null)
                    {
                        // The creep chases or flees only within 25 units; beyond that, the enemy
                        // and its pride are forgotten.
                        if (Vector3.Distance(creepPos, creepContr.enemy.position) < 25f)
                        {
                            // The target has left enemyPride and is not the player. A creep able
                            // to attack switches to another member of that pride through
                            // ChangeEnemy; otherwise it drops the target.
                            if (creepContr.enemy.parent != creepContr.enemyPride && !creepContr.enemy.CompareTag("Player"))
                            {
                                creepContr.enemy = creepContr.isCanAttack ? ChangeEnemy(creepContr.enemyPride) : null;
                            }
                            else if (creepContr.isCanAttack)
                            {
                                // Stops the agent at attack range so that the range check below
                                // can succeed.
                                creepNavAgent.stoppingDistance = creepContr.attackDistance;
                                if (creepNavAgent.enabled)
                                {
                                    creepNavAgent.SetDestination(creepContr.enemy.position);
                                }
                                if (Vector3.Distance(creepPos, creepContr.enemy.position) <= creepContr.attackDistance)
                                {
                                    creepContr.creepState = CreepController.State.attack;
                                    creepAnim.Play("attack");
                                    creepTrans.rotation = Quaternion.LookRotation(creepContr.enemy.position - creepPos, Vector3.up);
                                    // attackCor guards against overlap: a new AttackCor starts
                                    // only while the field is null.
                                    if (creepContr.attackCor == null)
                                    {
                                        creepContr.attackCor = creepContr.AttackCor(1.0f, creepContr.enemy);
                                        StartCoroutine(creepContr.attackCor);
                                    }
                                }
                                else
                                {
                                    creepContr.creepState = CreepController.State.run;
                                    creepAnim.Play("run");
                                    creepNavAgent.speed = creepContr.walkSpeed * 2f;
                                }
                            }
                            else
                            {
                                // Fleeing: the enemy is turned toward the creep only to read its
                                // forward vector, then its rotation is restored. runPoint lies 30
                                // units from the enemy along the line through the creep, which is
                                // beyond the creep because it is within 25 units.
                                creepNavAgent.stoppingDistance = 0f;
                                Vector3 oldRot = creepContr.enemy.eulerAngles;
                                creepContr.enemy.LookAt(creepPos);
                                Vector3 runPoint = creepContr.enemy.position + (creepContr.enemy.forward * 30f);
                                if (creepNavAgent.enabled)
                                {
                                    creepNavAgent.SetDestination(runPoint);
                                }
                                creepContr.enemy.eulerAngles = oldRot;
                                creepContr.creepState = CreepController.State.run;
                                creepAnim.Play("run");
                                creepNavAgent.speed = creepContr.walkSpeed * 2f;
                            }
                        }
                        else
                        {
                            creepContr.enemyPride = null;
                            creepContr.enemy = null;
                        }
                    }else if (velocity < creepNavAgent.speed * creepTrans.lossyScale.x / 2f)
                    {
                        // An idle creep with no enemy goes idle and starts the shared retarget
                        // coroutine, unless one is already pending for any creep.
                        creepContr.toTheHome = false;
                        creepContr.creepState = CreepController.State.idle;
                        creepAnim.Play("idle");
                        if(changeTargetCorr == null)
                        {
                            changeTargetCorr = ChangeTargetCorr(creepContr, creepNavAgent);
                            StartCoroutine(changeTargetCorr);
                        }
                    }
                    else if (Vector3.Distance(creepNavAgent.destination, transform.position) > 20f)
                    {
                        // A moving creep runs when its destination is more than 20 units from the
                        // spawn spot, and walks otherwise.
                        creepContr.creepState = CreepController.State.run;
                        creepAnim.Play("run");
                        creepNavAgent.speed = creepContr.walkSpeed * 2f;
                    }
                    else
                    {
                        creepContr.creepState = CreepController.State.walk;
                        creepAnim.Play("walk");
                        creepNavAgent.speed = creepContr.walkSpeed;
                    }

                    
                }
            }
        }
    }
    /// <summary>
    /// Returns a random child of pride, or null when pride has no children; pride must not be null.
    /// The list is first ordered by descending lossyScale magnitude with an adjacent swap that
    /// restarts the scan (i = -1 becomes 0 after i++), and the random index is drawn over the whole
    /// list.
    /// </summary>
    public Transform ChangeEnemy(Transform pride)
    {
        var monsters = new System.Collections.Generic.List<Transform>();
        int i;
        for (i = 0; i < pride.childCount; i++)
        {
            monsters.Add(pride.GetChild(i));
        }

        for(i = 0; i < monsters.Count - 1; i++)
        {
            if(monsters[i].lossyScale.magnitude < monsters[i + 1].lossyScale.magnitude)
            {
                monsters.Reverse(i, 2);
                i = -1;
            }
        }

        Transform creepTr;
        if (pride.childCount > 0)
        {
            int r = Random.Range(0, monsters.Count);
            creepTr = monsters[r];
            pride = creepTr.parent;
        }
        else
        {
            creepTr = null;
            pride = null;
        }

        // Assigns the local parameter and returns the chosen child.
        return pride = creepTr;
    }
    /// <summary>
    /// The leader goes to a point from RandomizePoint(100), stored on its controller, and every
    /// other creep paths to the leader's current position. boss must be set, which Boss does before
    /// the loop.
    /// </summary>
    void ChangeTarget(CreepController creepContr, NavMeshAgent navAgent)
    {
        if (boss == creepContr.transform)
        {
            creepContr.randomPoint = creepContr.RandomizePoint(100.0f);
            if (navAgent.enabled)
            {
                Vector3 c = creepContr.randomPoint;
                navAgent.SetDestination(c);
            }
        }
        else
        {
            if (navAgent.enabled)
            {
                navAgent.SetDestination(boss.position);
            }
        }
    }

    /// <summary>
    /// Waits 1 to 4 whole seconds (the integer Random.Range excludes 5) and retargets the creep if
    /// it is still active. It then clears the shared handle so another idle creep can start one.
    /// </summary>
    public IEnumerator ChangeTargetCorr(CreepController creepContr, NavMeshAgent navAgent)
    {
        yield return new WaitForSeconds(Random.Range(1, 5));
        if (creepContr.gameObject.activeSelf)
        {
            ChangeTarget(creepContr, navAgent);
        }
        if(changeTargetCorr != null)
        {
            StopCoroutine(changeTargetCorr);
        }
        changeTargetCorr = null;
    }

    /// <summary>
    /// Sets each creep's stopping distance to 10 divided by its x scale (scale 2 gives 5). It then
    /// takes the first creep still parented here as leader; if none is, boss keeps its previous
    /// value.
    /// </summary>
    void Boss()
    {
        for (int i = 0; i < creeps.Length; i++)
        {
            creeps[i].navAgent.stoppingDistance = 10 / creeps[i].trans.lossyScale.x;
        }
        for (int i = 0; i < creeps.Length; i++)
        {
            if (creeps[i].trans.parent == null)
            {
                continue;
            }
            boss = creeps[i].trans;
            break;
        }
    }

    /// <summary>
    /// Draws 1 to count creeps (count 3 gives 1, 2 or 3). Each is placed 0–2 units along +x and +z
    /// from home with a random yaw, parented here, its agent enabled, its controller activated and
    /// given its index as id.
    /// </summary>
    void Spawn(GameObject prefab, int count)
    {
        int countOfSpawn = Random.Range(1, count + 1);
        creeps = new Creep[countOfSpawn];
        for (int i = 0; i < countOfSpawn; i++)
        {
            if (creeps[i].Instant != null)
            {
                SmartPool.Instance.Despawn(creeps[i].Instant);
            }
            Vector3 pos = pridePosition + 
                new Vector3(Random.Range(
                    0f, 2f), 
                0, Random.Range(0f, 2f));
            creeps[i].Instant =
            SmartPool.Instance.Spawn(prefab, pos, Quaternion.identity);
            creeps[i].trans = creeps[i].Instant.transform;
            creeps[i].controller = creeps[i].Instant.GetComponent<CreepController>();
            creeps[i].animation = creeps[i].Instant.GetComponentInChildren<Animation>();
            creeps[i].navAgent = creeps[i].Instant.GetComponent<NavMeshAgent>();
            creeps[i].audioSrc = creeps[i].Instant.GetComponent<AudioSource>();
            creeps[i].trans.SetParent(transform);
            creeps[i].trans.Rotate(0, Random.rotation.eulerAngles.y, 0);
            creeps[i].navAgent.enabled = true;
            creeps[i].controller.SetActiveCreep(true);
            creeps[i].controller.id = i;
        }
    }

    /// <summary>
    /// Public entry for scheduling a slot's replacement; id must be a valid index into creeps.
    /// </summary>
    public void Respawn(float delay, int id)
    {
        StartCoroutine(RespawnCreepForTime(delay, id));
    }

    /// <summary>
    /// After the delay, returns the slot's current instance to the pool, spawns a fresh one near
    /// home and refills the slot's cached components. The controller is null-checked before
    /// activation and id assignment.
    /// </summary>
    public IEnumerator RespawnCreepForTime(float delay, int id)
    {
        yield return new WaitForSeconds(delay);
        if (creeps[id].Instant != null)
        {
            SmartPool.Instance.Despawn(creeps[id].Instant);
        }
        creeps[id].Instant =
            SmartPool.Instance.Spawn(thisPride.creepPrefab, pridePosition + 
            new Vector3(Random.Range(0f, 2f), 0, Random.Range(0f, 2f)), Quaternion.identity);
        if (creeps[id].Instant != null)
        {
            creeps[id].trans = creeps[id].Instant.transform;
            creeps[id].controller = creeps[id].Instant.GetComponent<CreepController>();
            creeps[id].animation = creeps[id].Instant.GetComponentInChildren<Animation>();
            creeps[id].navAgent = creeps[id].Instant.GetComponent<NavMeshAgent>();
            creeps[id].audioSrc = creeps[id].Instant.GetComponent<AudioSource>();
            creeps[id].trans.SetParent(trans);
            creeps[id].trans.Rotate(0, Random.rotation.eulerAngles.y, 0);
            creeps[id].navAgent.enabled = true;
            if (creeps[id].controller)
            {
                creeps[id].controller.SetActiveCreep(true);
                creeps[id].controller.id = id;
            }
        }
    }
}
