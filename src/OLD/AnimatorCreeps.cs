/*
 * Drives an animal NPC on a NavMesh as a small state machine. A trigger sphere sized to
 * reactionDistance picks up the Player as target and activates the creep. Each Update then
 * measures the distance, optionally chooses a CreepState, plays the matching legacy Animation clip
 * or Animator parameters and steers the NavMeshAgent. Creeps that cannot attack flee to random
 * terrain points, and attacks run as a repeating coroutine that damages the target while it is in
 * range. Start keeps the creep inactive until the player enters the trigger.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AI;
namespace OLD
{
    /// <summary>
    /// Script attached to NPC ( animals) using mechanim
    /// 
    /// </summary>
    [RequireComponent(typeof(NavMeshAgent))]
    public class AnimatorCreeps : EnvironmentObject {



        public enum CreepState
        {
            WalkToPlayer,
            Attack,
            Idle,
            Death,
            RunAway
        };




        public enum Animal
        {
            defaultAnimal,
            Lion,
            Cow,
            Elephant
        };

        public Animal _animals;


        /// <summary>
        /// When false, Update never calls SetState, and _creepState must be set elsewhere.
        /// </summary>
        public bool AutoSetState = true;
        public bool isCanAttack = true;
        public bool isAnimationUsed = true;
        public GameObject[] dropPrefab;
        /// <summary>
        /// Lets Update spawn the drops only once.
        /// </summary>
        private bool isDroped = false;
        /// <summary>
        /// Makes the death clip play only once.
        /// </summary>
        bool isDead = false;


        private Animation animation;



        public Animation _animation
        {
            // Looks on this object first, then in children, and keeps whatever it finds.
            get
            {
                if (animation == null)
                {
                    animation = GetComponent<Animation>();
                }


                if (animation == null)
                {
                    animation = GetComponentInChildren<Animation>();
                }
                return animation;

            }

            set
            {
                animation = value;
            }
        }
        /// <summary>
        /// When non-empty, each attack picks one of these clips at random by name.
        /// </summary>
        public AnimationClip[] animationsAttack;


        public int damageScore = 10;
        public float attackDistance = 2;
        public float reactionDistance = 15;

        Animator animator;
        /// <summary>
        /// Name of the current attack clip; it starts as "attack" and is replaced only when
        /// animationsAttack has entries.
        /// </summary>
        string animRandomAttack = "attack";

        public Animator _animator
        {
            get
            {
                if (animator == null)
                {
                    animator = GetComponent<Animator>();

                }
                return animator;

            }

            set
            {
                animator = value;
            }
        }

        /// <summary>
        /// Distance to target transfom.
        /// </summary>
        public float distanceToTarget;

        /// Shortcuts for performance
        public NavMeshAgent _nav;

        Transform thisTransform;

        CreepSpawnSpot spawnSpot;
        Collider _colldier;
        public Collider colide
        {
            get
            {
                if (_colldier == null)
                {
                    // Taken from a MeshCollider under the first child and disabled by Destroy.
                    _colldier = transform.GetChild(0).GetComponentInChildren<MeshCollider>();
                }

                return _colldier;
            }

            set
            {
                _colldier = value;
            }
        }

        /// <summary>
        /// Spawns every drop prefab near the creep, schedules a despawn after 60 to 119 seconds
        /// (integer Random.Range excludes the max), disables the collider, sets Death and returns
        /// true.
        /// </summary>
        public override bool Destroy()
        {
            foreach (GameObject i in dropPrefab)
            {
                SmartPool.Instance.Spawn(i, transform.position + Vector3.up + Random.insideUnitSphere, Quaternion.identity);
            }

            SmartPool.Instance.Despawn(gameObject, Random.Range(60, 120));
            colide.enabled = false;
            _creepState = CreepState.Death;
            return true;
        }



        #region 
        //Predfine position for lion|AI
        public Vector3 randomPoint;

        /// <summary>
        /// Refresh position.
        /// Method to calculate random position when AI  need to appear again 
        /// </summary>
        public void refreshPoint()
        {


            // insideUnitSphere plus up gives a vertical offset of 0 to 2 before scaling by 200 to
            // 299, so the point never starts below the creep. For example, a point 250 units up is
            // snapped to the first Terrain-tagged hit in the RaycastAll results; with no such hit,
            // the raised point is kept.
            randomPoint = thisTransform.position + (Random.insideUnitSphere + Vector3.up) * Random.Range(200, 300);
            RaycastHit[] _height = Physics.RaycastAll(randomPoint, Vector3.down);

            foreach (RaycastHit i in _height)
            {
                if (i.collider.CompareTag("Terrain"))
                {
                    randomPoint = i.point;


                    break;
                }
            }
        }
        public void SetActiveCreep(bool state)
        {


            // Only the animation system selected by isAnimationUsed is toggled.
            if (!isAnimationUsed)
            {
                _animator.enabled = state;
            }
            else
            {

                _animation.enabled = state;
            }


            GetComponentInChildren<SkinnedMeshRenderer>().enabled = state;

            _nav.enabled = state;
            // Disabling the script stops Update, but Unity still sends trigger messages to
            // disabled behaviours, which lets OnTriggerEnter reactivate the creep.
            this.enabled = state;
        }
        // Start method 
        void Start()
        {
            // Gives attacking hysteresis. For example, an inspector value of 2 becomes 3: SetState
            // enters Attack below 3 / 1.5 = 2 and leaves it only beyond 3.
            attackDistance *= 1.5f;
            // Makes the trigger radius equal reactionDistance, so targeting starts at the same
            // range that SetState reacts to.
            GetComponent<SphereCollider>().radius = reactionDistance;
            toRotate = transform.GetChild(0);
            // Must be assigned before refreshPoint, which reads it.
            thisTransform = GetComponent<Transform>();


            refreshPoint();

            spawnSpot = GetComponentInParent<CreepSpawnSpot>();
            // The creep starts hidden and inactive.
            SetActiveCreep(false);

        }

        public CreepState _creepState = CreepState.Idle;


        public Transform toRotate;
        public Transform target;

        /// <summary>
        /// Sets state depending on distance and creep state.
        /// </summary>
        public void SetState()
        {
            // Nothing in SetState ever leaves Death.
            if (_creepState == CreepState.Death)
            {
                return;
            }
            else
            {
                // Beyond reactionDistance the creep idles.
                if (reactionDistance >= distanceToTarget)
                {
                    if (isCanAttack)
                    {
                        if (_creepState == CreepState.Attack)
                        {
                            // While already attacking, the creep stays in Attack until the
                            // distance exceeds attackDistance.
                            if (distanceToTarget > attackDistance / 1)
                            {
                                _creepState = CreepState.WalkToPlayer;
                            }

                        }
                        else if (distanceToTarget < attackDistance / 1.5f)
                        {
                            _creepState = CreepState.Attack;
                        }
                        else
                        {
                            _creepState = CreepState.WalkToPlayer;
                        }
                    }
                    else
                    {
                        // A creep that cannot attack flees whenever the target is within
                        // reactionDistance.
                        _creepState = CreepState.RunAway;
                    }
                }
                else
                {
                    _creepState = CreepState.Idle;
                }
            }

        }


        /// Method  witch call corresponding method in AI animator
        public void SwitchAnimation()
        {

            if (isAnimationUsed)
            {

                switch (_creepState)
                {


                    case CreepState.Attack:

                        // A new attack starts only after the current attack clip stops playing, so
                        // the coroutine is not restarted every frame.
                        if (!_animation.IsPlaying(animRandomAttack))
                        {
                            if (animationsAttack.Length > 0)
                            {
                                animRandomAttack = animationsAttack[Random.Range(0, animationsAttack.Length)].name;

                            }

                            // Stopping coroutines first ends the previous Attack loop, so only one
                            // damage loop runs; every other state stops it as well.
                            StopAllCoroutines();
                            StartCoroutine(Attack(0.9f));
                            _animation.Play(animRandomAttack);
                        }



                        break;

                    case CreepState.Idle:
                        StopAllCoroutines();
                        _animation.Play("idle");



                        break;

                    case CreepState.WalkToPlayer:
                        StopAllCoroutines();
                        // Cows and elephants walk toward the target, and other animals run.
                        if (_animals != Animal.Cow && _animals != Animal.Elephant)
                        {

                            _animation.Play("run");
                        }
                        else
                        {
                            _animation.Play("walk");

                        }




                        break;
                    case CreepState.RunAway:
                        StopAllCoroutines();

                        // When fleeing, only cows walk; elephants run.
                        if (_animals != Animal.Cow)
                        {

                            _animation.Play("run");
                        }
                        else
                        {
                            _animation.Play("walk");

                        }

                        break;

                    case CreepState.Death:
                        StopAllCoroutines();
                        if (!isDead)
                        {
                            _animation.Play("death");
                            isDead = true;
                        }

                        break;

                }
            }
            else
            {
                // Animator branch: once Die is set, no parameter changes any more, and RunAway has
                // no case here.
                if (_animator.GetBool("Die") == false)
                {

                    switch (_creepState)
                    {


                        case CreepState.Attack:
                            _nav.Stop();
                            _animator.ResetTrigger("Fly Forward");
                            _animator.ResetTrigger("Bite Attack");
                            _animator.SetTrigger("Bite Attack");
                            break;

                        case CreepState.Idle:
                            _animator.ResetTrigger("Bite Attack");
                            _animator.ResetTrigger("Fly Forward");
                            _animator.SetInteger("Walk", 0);
                            break;

                        case CreepState.WalkToPlayer:
                            _animator.ResetTrigger("Bite Attack");
                            _animator.SetInteger("Walk", 1);
                            break;
                        case CreepState.Death:
                            _animator.SetTrigger("Die");

                            break;
                    }
                }


            }



        }


        /// Depending on CreepState sets navigation actions.
        /// Uses switch on enum CreepState to seek for correct action to compete.
        /// 
        void SetAction()
        {


            switch (_creepState)
            {

                case CreepState.Attack:
                    _nav.Stop();

                    // Faces the target along the full vector, so the creep also pitches when the
                    // heights differ.
                    transform.rotation = Quaternion.LookRotation(target.position - transform.position);



                    break;

                case CreepState.Idle:
                    // Stop is guarded because calling it on an agent that is not on a NavMesh
                    // raises an error.
                    if (_nav.isOnNavMesh)
                    {
                        _nav.Stop();
                    }
                    break;

                case CreepState.WalkToPlayer:

                    _nav.Resume();
                    // While MySingleton reports the player inside, the creep heads back to its
                    // spawn spot instead of chasing.
                    if (!MySingleton.Instance.isPlayerInside)
                    {
                        _nav.SetDestination(target.position);
                    }
                    else
                    {
                        _nav.SetDestination(spawnSpot.transform.position);
                    }

                    break;
                case CreepState.RunAway:

                    _nav.Resume();
                    if (!MySingleton.Instance.isPlayerInside)
                    {
                        _nav.SetDestination(randomPoint);
                        // A squared distance under 5 means within about 2.24 units, and a new flee
                        // point is then chosen.
                        if ((transform.position - randomPoint).sqrMagnitude < 5)
                        {
                            refreshPoint();
                        }
                    }
                    else
                    {
                        _nav.SetDestination(spawnSpot.transform.position);
                    }




                    break;
                case CreepState.Death:

                    _nav.Stop();


                    break;
            }
        }

        #endregion

        private Vector3 my_normal;

       /// <summary>
       /// Method for rotating surface to terrain normal
       /// </summary>
        void ToSyncRotation()
        {

            RaycastHit _hit;
            // Casts a 0.1-radius sphere down from 0.2 units above the pivot; multiplying
            // FromToRotation onto the current rotation tilts toRotate's up axis onto the hit
            // normal and keeps its heading.
            Physics.SphereCast(transform.position + Vector3.up * 0.2f, 0.1f, Vector3.down, out _hit);
            toRotate.rotation = Quaternion.FromToRotation(toRotate.up, _hit.normal) * toRotate.rotation;

        }
        #region FSM

        // creep sets target only if player is in the trigger
        void OnTriggerEnter(Collider _Collider)
        {
            if (_Collider.CompareTag("Player"))
            {
                target = _Collider.transform;
                SetActiveCreep(true);

            }
        }

        // when player left trigger creep sets target as NULL
        void OnTriggerExit(Collider _Collider)
        {
            if (_Collider.CompareTag("Player"))
            {
                // Without a target, Update skips all state logic, so the creep keeps its last
                // state and stays active.
                target = null;

            }
        }

        #endregion


        
        
        void Update()
        {



            // Runs every frame, even without a target.
            ToSyncRotation();
            if (target != null)
            {
                distanceToTarget = Vector3.Distance(target.transform.position, thisTransform.position);

                if (AutoSetState)
                {
                    SetState();
                }

                SwitchAnimation();
                SetAction();
                // On the first frame with Health at or below zero, this disables child box
                // colliders and spawns drops around a point raised by up to 3 units. It runs only
                // while a target is set.
                if (Health.CurrentValue <= 0 && !isDroped)
                {

                    BoxCollider[] boxColliders = GetComponentsInChildren<BoxCollider>();

                    foreach (var e in boxColliders)
                    {

                        e.enabled = false;
                    }

                    for (int i = 0; i < dropPrefab.Length; i++)
                    {
                        SmartPool.Instance.Spawn(dropPrefab[i], transform.position + (Random.insideUnitSphere + Vector3.up) * 1.5f, Quaternion.identity);


                    }

                    isDroped = true;


                }
            }




        }


        IEnumerator Attack(float attackRate)
        {

            // The lion sound plays at the start of every attack cycle.
            if (_animals == Animal.Lion)
            {
                SoundSystem.instance.playLionAttackSound();
            }



            yield return new WaitForSeconds(attackRate);
            // Damage is dealt only if the target is still within attackDistance + 1 after the
            // wait. For example, a scaled value of 3 allows 4 units.
            if (distanceToTarget <= attackDistance + 1)
            {
                target.GetComponent<PlayerStats>().GetDamage(damageScore, GameItems.DamageType.Null, null, new Vector3(), null);
            }

            if (animationsAttack.Length > 0)
            {

                animRandomAttack = animationsAttack[Random.Range(0, animationsAttack.Length)].name;
            }
            // The coroutine restarts itself, so attacks repeat every attackRate seconds until
            // SwitchAnimation calls StopAllCoroutines.
            StartCoroutine(Attack(attackRate));



        }

    }
}
