/*
 * Runs one creature as a Unity component: a finite-state machine picks its behaviour, while
 * coroutines search for enemies every 2 s, grow the creature every 30 s, and let an unfinished
 * taming bar decay. Creatures form packs through a leader transform: damage is passed up to the
 * pack leader, and followers copy the leader's target. Feeding love through GetTame fills a taming
 * bar until Love detaches the creature from its spawn group and makes the player its leader. A
 * tamed, living creature can be written out as XML. Start has to run before Update or any state
 * change, because SetActiveCreep builds the state machine that SetAnimalConfig and the loaded
 * state then use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevToDev;
using static GALMEZA.Patterns.Base;
using UnityEngine;
using UnityEngine.AI;

namespace AI
{
    /// <summary>
    /// Extends EnvironmentItemSource, overriding Start, OnEnable, GetDamage and Destroy, and using
    /// its Health, IsHitable, IsTameAble, tamingBar, TamingBarMax and SummaryDMG members.
    /// </summary>
    public class SmartAI : EnvironmentItemSource
    {
        /// <summary>
        /// Key under which SaveController stores and reads the tamed-creature XML.
        /// </summary>
        public static string SMART_AI_KEY = "SMART_AI";
        /// <summary>
        /// Tag used to tell the player apart from senders, leaders and overlapped colliders.
        /// </summary>
        private const string PLAYER_TAG = "Player";
        /// <summary>
        /// Built anew on each SetActiveCreep(true), which Start calls; Update, ChangeState and the
        /// save methods dereference it.
        /// </summary>
        public FiniteStateMachine<SmartAI, States> FSM;

        public float rotationNeededAngle = 45f;
        [SerializeField]
        private Transform _dinoCollar;

        public Transform DinoCollar
        { 
            get { return _dinoCollar; } 
            set { _dinoCollar = value; }
        }

        private ColorChange _collarColor;

        public ColorChange CollarColor
        {
            get 
            {
                // Gets or adds a ColorChange on the collar object, so DinoCollar must be assigned
                // before the first read.
                if(_collarColor == null)
                {
                    _collarColor = DinoCollar.gameObject.GetOrAddComponent<ColorChange>();
                }
                return _collarColor;
            }
            private set { _collarColor = value; }
        }

        private AnimalState _loadedState;
        /// <summary>
        /// Filled by a loader before Start; SetLoadedStates applies it, and a null value means the
        /// creature starts from config values.
        /// </summary>
        public AnimalState LoadedState { get { return _loadedState; } set { _loadedState = value; } }
        private NavMeshAgent _navAgent;
        public NavMeshAgent navAgent
        {
            get
            {
                // Cached on first read. Update and GetDamage read the backing field directly, so
                // they rely on SetActiveCreep having already read this property.
                return _navAgent ??
                    (_navAgent = gameObject.GetComponent<NavMeshAgent>());
            }
            set { _navAgent = value; }
        }

        private SphereCollider _reactionSphere;
        public SphereCollider reactionSphere
        {
            get
            {
                return _reactionSphere ??
                    (_reactionSphere = GetComponent<SphereCollider>());
            }
        }

        private float _reactionDistance;

        /// <summary>
        /// радиус который использует динозавр для реагирования,
        /// при изменении задает радиус сфере 
        /// </summary>
        public float reactionDistance
        {
            get { return _reactionDistance; }
            // Mirrors the value into the trigger sphere's radius so the physics sphere always
            // matches the reaction range.
            set
            {
                _reactionDistance = value;
                reactionSphere.radius = _reactionDistance;
            }
        }

        /// <summary>
        /// Rebuilt every 2 s in FindEnemyes from damageEnemies plus overlap results. The same
        /// object can appear twice, and ClosestEnemy handles that.
        /// </summary>
        public List<EnvironmentObject> enemies = new List<EnvironmentObject>();
        /// <summary>
        /// Grow overwrites this with 4 times the square root of max health, for example 100 HP
        /// gives 40. Taming multiplies it by 0.2.
        /// </summary>
        public float PatrolDistance = 20;
        public float attackRate = 1;

        private Animator anim;

        public Animator Animator
        {
            get
            {
                // Resolved from children on first read and then cached.
                return anim
                    ?? (anim = gameObject
                        .GetComponentInChildren<Animator>());
            }
            set { anim = value; }
        }

        [SerializeField]
        private string randomAttackName = "attack";

        private Transform _selfTransform;

        public Transform selfTransform
        {
            get
            {
                return _selfTransform
                    ?? (_selfTransform = transform);
            }
            set { _selfTransform = value; }
        }

        private AudioSource _audioSource;
        public AudioSource audioSource
        {
            get
            {
                return _audioSource
                    ?? (_audioSource = gameObject.GetComponent<AudioSource>());
            }
            set { _audioSource = value; }
        }

        private Collider _rigidCollider;

        public Collider rigidCollider
        {
            get
            {
                // First non-trigger collider among the children, inactive ones included. The Unity
                // bool test means a destroyed collider triggers a fresh search.
                if (!_rigidCollider)
                {
                    _rigidCollider = GetComponentsInChildren<Collider>(true).FirstOrDefault(x => !x.isTrigger);
                }
                return _rigidCollider;
            }
        }

        private CapsuleCollider _CapsuleCollider;

        public CapsuleCollider CapsuleCollider
        {
            get
            {
                if (!_CapsuleCollider)
                {
                    // First non-trigger capsule in the children. Its size feeds AttackDistance and
                    // the length of the body-collision ray.
                    _CapsuleCollider = GetComponentsInChildren<CapsuleCollider>(true).FirstOrDefault(x => !x.isTrigger);
                }
                return _CapsuleCollider;
            }
        }

        private PositionCorrection _posCorrector;

        public PositionCorrection PosCorrector
        {
            get
            {
                if (_posCorrector == null)
                {
                    _posCorrector = transform.GetComponent<PositionCorrection>();
                }
                return _posCorrector;
            }
        }

        public SmartAIGroup spawnSpot;
        /// <summary>
        /// Scratch array that receives the OverlapSphere results fed to EnemyesClearing.
        /// </summary>
        private Collider[] enemiesDirty;

        /// <summary>
        /// Set to 8% of health, truncated, for example 250 HP gives 20.
        /// </summary>
        public int damageScores;

        [SerializeField]
        private EnvironmentObject _targetObject;
        public EnvironmentObject TargetObject
        {
            get { return _targetObject; }
        }

        [SerializeField]
        private AnimationClip[] attackAnimations;

        public AnimationClip[] AttackAnimations
        {
            get { return attackAnimations; }
        }

        [SerializeField]
        private AudioClip[] attackSounds;

        public AudioClip[] AttackSounds
        {
            get { return attackSounds; }
        }

        public bool isCanAttack;
        public bool isDie;
        public float walkSpeed;

        //коэффициент изменения скорости
        public float speedChangeFactor;
        public readonly float MINIMAL_SPEED = 0.1f;
        public float runSpeed;
        public float AttackDistance;
        private float _attackDistanceDefault;

        /// <summary>
        /// The state objects are serialized so the inspector can tune them. SetActiveCreep
        /// registers all of them with a fresh machine.
        /// </summary>
        [SerializeField]
        private IdleBehaviourState _idleState = new IdleBehaviourState();
        [SerializeField]
        private PatrolBehaviourState _patrolState = new PatrolBehaviourState();
        [SerializeField]
        private RunBehaviourState _runState = new RunBehaviourState();
        [SerializeField]
        private AttackBehaviourState _attackState = new AttackBehaviourState();
        [SerializeField]
        private DieBehaviourState _dieState = new DieBehaviourState();
        [SerializeField]
        private TameRunBehaviourState _tameRunState = new TameRunBehaviourState();
        [SerializeField]
        private TameIdleBehaviourState _tameIdleState = new TameIdleBehaviourState();
        [SerializeField]
        private RotationBehaviourState _rotationState = new RotationBehaviourState();
        [SerializeField]
        private FindPointBehaviourState _findPointState = new FindPointBehaviourState();
        [SerializeField]
        private EvadeBehaviourState _evadeState = new EvadeBehaviourState();

        /// <summary>
        /// Scale added per growth tick. SetAnimalConfig computes it so that lifeTime/30 ticks span
        /// MIN_SCALE to MAX_SCALE; for example lifeTime 600 gives 0.2*30/600 = 0.01 per tick.
        /// </summary>
        private float _scaleGrowthPerInterval;
        public readonly float MIN_SCALE = 0.2f;
        public readonly float MAX_SCALE = 0.4f;
        public const float GROWTH_TIME_INTERVAL = 30;

        /// <summary>
        /// Total love given during the current taming attempt. The decay coroutine removes 5% of it
        /// every interval, and Love and UnLove reset it to zero.
        /// </summary>
        private float _tamingDamage;

        public float TamingDamage
        {
            get { return _tamingDamage; }
            set { _tamingDamage = value; }
        }

        /// <summary>
        /// Raised with true from Love and with false from Destroy when a tamed creature dies.
        /// </summary>
        public static event Action<SmartAI,bool> OnChangeTamedAnimal; 

        /// <summary>
        /// The machine is keyed by these values, and the save data stores the current one.
        /// </summary>
        public enum States
        {
            Idle = 0,
            Patrol,
            Run,
            Attack,
            Die,
            TamePatrol,
            TameRun,
            TameIdle,
            Rotation,
            FindPoint,
            Evade
        }

        private void Awake()
        {
            // When walkSpeed is unset, falls back to a third of the agent speed. SetAnimalConfig
            // later overwrites it with the config baseSpeed when a config entry exists.
            if (walkSpeed == 0f)
            {
                walkSpeed = navAgent.speed / 3;
            }
        }

        public void SetTarget(EnvironmentObject newTarget)
        {
            // Reassigning the same instance returns early so no battle statistic is sent. With
            // both old and new null, OnTargetChangedStatistic exits because there is no old
            // target.
            if (newTarget != null 
                && _targetObject != null 
                && _targetObject.GetInstanceID() == newTarget.GetInstanceID())
            {
                return;
            }
            OnTargetChangedStatistic(newTarget);
            _targetObject = newTarget;
        }

        /// <summary>
        /// When false, the base Start is skipped, and with it whatever source setup it performs.
        /// </summary>
        public bool updateSources = true;

        public override void Start()
        {

            if(updateSources)
                base.Start();
            // Writes the stored radius back through the setter so the trigger sphere matches
            // before activation.
            reactionDistance = _reactionDistance;
            SetActiveCreep(true);
            // Must follow SetActiveCreep, because applying a loaded state calls FSM.ChangeState on
            // the machine built there.
            SetAnimalConfig();
        }

        public void ChangeState(States newState)
        {
            FSM.ChangeState(newState);
        }

        void Update()
        {
            // The state machine is not ticked while the agent is off the navmesh, so states never
            // issue path requests in that case.
            if (!_navAgent.isOnNavMesh)
            {
                return;
            }
            FSM.Update();
        }

        public void ChangeNavAgentSpeed(float newSpeed, float factor)
        {
            // Frame-rate-scaled smoothing toward newSpeed. With speed 2, target 6, factor 5 and dt
            // 0.02, t = 0.1 and the speed becomes 2.4. Lerp clamps t at 1, so a large factor jumps
            // straight to the target.
            navAgent.speed = Mathf.Lerp(navAgent.speed, newSpeed, factor * Time.deltaTime);
        }

        public override void OnEnable()
        {
        }

        private void OnDisable()
        {
        }

        public void LoadSmartAI()
        {
            string str = SaveController.GetKey<string>(SMART_AI_KEY, MySingleton.saveID);
            // An empty or missing key means nothing was saved, and the method only logs.
            if (string.IsNullOrEmpty(str))
            {
                Debug.Log("empty str");
                return;
            }
            var state = XmlSerial.GetObjectFromXML<States>(str);
        }

        private void OnSaveSmartAI(int saveID)
        {
            //при сохранении игры смарт ай проверяем, если он приручен то мы будем его сохранять
            if (InLove && !isDie)
            {

                // The taming value is stored as 0 because Love resets the bar on taming. The
                // leader fields capture the player's transform, since taming makes the player the
                // leader.
                TamedAnimalState state = new TamedAnimalState()
                {
                    animalState = new AnimalState()
                    {
                        currentHealth = Health.CurrentValue,
                        maxHealth = Health.MaxValue,
                        position = transform.position,
                        rotation = transform.rotation,
                        state = FSM.GetCurrentState(),
                        tamingValue = 0f,
                        TamingBarMax = TamingBarMax,
                        TamingDamage = TamingDamage,
                        Scale = this.scale
                    },
                    beastHungerLevel = PlayerStats.instance.BeastHunger.CurrentValue,
                    prefabName = gameObject.name,
                    leaderPosition = leader == null ? Vector3.zero : leader.transform.position,
                    leaderRotation = leader == null ? Quaternion.identity : leader.transform.rotation,
                    leaderScale = leader == null ? Vector3.zero : leader.transform.localScale,
                    inLoveState = InLove
                };
                var str = XmlSerial.GetXML(state);
                SaveController.instance.WriteKey<string>(SMART_AI_KEY, str, saveID);
            }
        }

        public string GetSmartAISaveData()
        {
            // Returns an empty string for wild or dead creatures, the same empty value LoadSmartAI
            // treats as nothing saved.
            string str = string.Empty;
            //при сохранении игры смарт ай проверяем, если он приручен то мы будем его сохранять
            if (InLove && !isDie)
            {

                TamedAnimalState state = new TamedAnimalState()
                {
                    animalState = new AnimalState()
                    {
                        currentHealth = Health.CurrentValue,
                        maxHealth = Health.MaxValue,
                        position = transform.position,
                        rotation = transform.rotation,
                        state = FSM.GetCurrentState(),
                        tamingValue = 0f,
                        TamingBarMax = TamingBarMax,
                        TamingDamage = TamingDamage,
                        Scale = this.scale
                    },
                    beastHungerLevel = PlayerStats.instance.BeastHunger.CurrentValue,
                    prefabName = gameObject.name,
                    leaderPosition = leader == null ? Vector3.zero : leader.transform.position,
                    leaderRotation = leader == null ? Quaternion.identity : leader.transform.rotation,
                    leaderScale = leader == null ? Vector3.zero : leader.transform.localScale,
                    inLoveState = InLove
                };
                str = XmlSerial.GetXML(state);
            }
            return str;
        }

        public Vector3 NewDestPoint(Vector3 origin, float distance)
        {
            // An origin at or below waterLevel switches the machine to idle first, but a point is
            // still computed and returned.
            if (origin.y <= waterLevel)
            {
                // в воду заходить нельзя
                FSM.ChangeState(_idleState);
            }
            // Draws a point inside a sphere of radius distance, then snaps it to the navmesh
            // within twice that radius. Points on or below waterLevel are rejected and redrawn.
            Vector3 dest = origin + UnityEngine.Random.insideUnitSphere * distance;
            NavMeshHit holder;

            int x = 0;
            float sampleDistance = distance * 2;
            while (!NavMesh.SamplePosition(dest, out holder, sampleDistance, NavMesh.AllAreas)
                || holder.position.y <= waterLevel)
            {
                // After 101 redraws (102 samples in all) it gives up and returns origin without
                // updating destPoint.
                if (x > 100)
                {
                    return origin;
                }
                dest = origin + UnityEngine.Random.insideUnitSphere * distance;
                x++;
            }
            destPoint = holder.position;
            return holder.position;
        }

        public string state;
        /// <summary>
        /// Also set by CheckBodyCollision to a point behind the creature when its path is blocked.
        /// </summary>
        public Vector3 destPoint;
        private Vector3 oldPos;
        private IEnumerator checkTargetDestinationBug; 
        public void CheckBug(bool state)
        {
            if (state)
            {
                // Starts a check only when none is pending. Passing false stops a pending one.
                if (checkTargetDestinationBug == null)
                {
                    checkTargetDestinationBug = CheckTargetDestinationBug();
                    StartCoroutine(checkTargetDestinationBug);
                }
            }
            else
            {
                if (checkTargetDestinationBug != null)
                    StopCoroutine(checkTargetDestinationBug);
            }
        }

        IEnumerator CheckTargetDestinationBug()
        {
            // One-shot check: moving less than 1 unit since the last check (squared distance under
            // 1, e.g. 0.8 gives 0.64) sends the creature to idle. oldPos starts at the world
            // origin, so the first check compares against it.
            if ((selfTransform.position - oldPos).sqrMagnitude < 1)
            {
                ChangeState(_idleState.StateID);
            }
            oldPos = selfTransform.position;
            // The handle is cleared before yielding so the next CheckBug(true) can start a new
            // check.
            checkTargetDestinationBug = null;
            yield return null;
        }

        public void SetAttackName(string name)
        {
            randomAttackName = name;
        }

        private Transform _leader;
        public Transform leader 
        {
            get
            {
                // With no leader but a spawn group, asks the group to elect one, and falls back to
                // this creature's own transform if still none. Assigning a leader clears the
                // cached leaderAI so it is resolved again.
                if (!_leader && spawnSpot)
                {
                    spawnSpot.NewLeader();
                }
                if (_leader == null)
                {
                    _leader = selfTransform;
                }
                return _leader;
            }  
            set 
            {
                _leaderAI = null;
                _leader = value; }
        }

        private SmartAI _leaderAI;

        /// <summary>
        /// Resolved lazily from the leader. It stays null while the leader (for example the player)
        /// has no SmartAI.
        /// </summary>
        SmartAI leaderAI
        {
            get
            {
                if (_leaderAI == null)
                {
                    _leaderAI = leader.GetComponent<SmartAI>();
                }
                return _leaderAI;
            }
        }

        /// <summary>
        /// Attackers remembered for 15 s after the latest hit, and merged into enemies on each
        /// scan.
        /// </summary>
        private List<EnvironmentObject> damageEnemies = new List<EnvironmentObject>();

        /// <summary>
        /// Passes damage up the leader chain so only the pack root stores the attacker, and the
        /// root's scan then chooses targets for the whole pack.
        /// </summary>
        void AddEnemyByDamage(EnvironmentObject eo)
        {
            //если мы сами себя спровоцировали, такого быть не может
            if (eo == this)
            {
                return;
            }

            // An inactive leader is replaced before the chain is followed.
            if(!leader.gameObject.activeInHierarchy)
            {
                spawnSpot.NewLeader();
            }

            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            //находим самого последнего в цепочке Лидера.
            //so our pack will get only leader itself, not other follower
            if (!(leader.gameObject.CompareTag(PLAYER_TAG)) && leader.gameObject.activeInHierarchy 
                && leader != selfTransform && leaderAI != this && leaderAI)
            {
                leaderAI.AddEnemyByDamage(eo);
                return;
            }

            // Null attackers, repeats, and the leader itself are skipped, so a tamed creature
            // never records the player who leads it.
            if (eo != null 
                && !damageEnemies.Contains(eo) 
                && eo.transform != leader
                )
            {
                damageEnemies.Add(eo);
                enemies.Add(eo);
            }
            // Each hit restarts the 15 s timer, so the list clears 15 s after the most recent hit.
            if (clearAttaingEnemies != null)
            {
                StopCoroutine(clearAttaingEnemies);
            }
            clearAttaingEnemies = ClearAttaingEnemies();
            StartCoroutine(clearAttaingEnemies);
        }

        IEnumerator clearAttaingEnemies;

        IEnumerator ClearAttaingEnemies()
        {
            yield return new WaitForSeconds(15);
            // Clears only the remembered attackers. enemies is rebuilt on the next scan.
            damageEnemies.Clear();
        }

        void OnDrawGizmos()
        {
            // Editor view: light blue reaction radius, reddish attack radius for attackers, and
            // leader markers placed above the agent's height.
            Gizmos.color = Color.blue + Color.white / 3f;
            Gizmos.DrawWireSphere(transform.position, reactionDistance);
            if (isCanAttack)
            {
                Gizmos.color = Color.red + Color.white / 3f;
                Gizmos.DrawWireSphere(transform.position, AttackDistance);
            }
            if (leader == null)
            {
                return;
            }
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(leader.position, 1);
            Gizmos.color = Color.yellow - Color.black / 2f;
            var size = 0.5f;
            Gizmos.DrawSphere(leader.position + Vector3.up * (navAgent.height + size), size);

        }

        public bool IsTaming;

        private event Action<Transform> _tameBeast;

        public void GetTame(int loveCount)
        {
            // Ignored unless the creature can be hit and is still tameable.
            if (!IsHitable || !IsTameAble)
            {
                return;
            }
            // First love of an attempt: enters TameIdle, registers with the player, and sets the
            // goal to current health, so a wounded creature tames sooner. For example, at 80 HP a
            // love count of 20 tames it in 4 calls. The decay timer is restarted.
            if (!IsTaming)
            {
                ChangeState(States.TameIdle);
                PlayerStats.instance.SetTamingBeast(this);
                TamingBarMax = Health.CurrentValue;
                if (tamingBarReduction != null)
                {
                    StopCoroutine(tamingBarReduction);
                }
                tamingBarReduction = TamingBarReduction();
                StartCoroutine(tamingBarReduction);
            }
            IsTaming = true;
            tamingBar += loveCount;
            TamingDamage += loveCount;
            // A full bar ends taming for good (IsTameAble false), makes the player the leader, and
            // stops the decay.
            if (tamingBar >= TamingBarMax)
            {
                IsTameAble = false;
                Love();
                if (tamingBarReduction != null)
                {
                    StopCoroutine(tamingBarReduction);
                    tamingBarReduction = null;
                }
            }
        }

        /// <summary>
        /// Every 30 s the bar loses 5% of the total love given. For example, with TamingDamage 60
        /// it loses 3 per interval, so a bar at 15 empties after five intervals (150 s) without
        /// more love.
        /// </summary>
        public const float TAMING_BAR_REDUCE_TIME_INTERVAL = 30f;
        public const float TAMING_BAR_REDUCE_PERCENT = 0.05f;
        private IEnumerator tamingBarReduction;

        IEnumerator TamingBarReduction()
        {
            IsTaming = true;
            // Runs until UnLove or Love clears IsTaming, or until the bar reaches zero, which
            // calls UnLove.
            while (IsTaming)
            {
                yield return new WaitForSeconds(TAMING_BAR_REDUCE_TIME_INTERVAL);
                tamingBar -= TAMING_BAR_REDUCE_PERCENT * TamingDamage;
                if (tamingBar <= 0)
                {
                    //потерянный интерес
                    UnLove();
                    break;
                }
            }
            tamingBarReduction = null;
        }

        private bool _inLove;
        public bool InLove
        {
            get { return _inLove; }
            set { _inLove = value; }
        }

        private float tamePatrolDistanceFactor = 0.2f;

        void Love()
        {
            // Leaves the spawn group and its hierarchy, and lets the group elect a new leader
            // before spawnSpot is cleared below.
            spawnSpot.Ai.Remove(this);
            selfTransform.SetParent(null);
            spawnSpot.NewLeader();
            SetLeader(PlayerStats.instance.transform);
            // the leader is no enemy (AddEnemyByDamage), though the player hit it before the taming
            damageEnemies.Remove(PlayerStats.instance);
            SetTarget(null);

            OnChangeTamedAnimal(this, true);
            PlayerStats.instance.ChooseTamedBeast(this);
            Health.CurrentValue = Health.MaxValue;
            // Taming counters are reset. PatrolDistance shrinks to 20%, for example 40 becomes 8,
            // so the creature stays close to the player.
            IsTaming = false;
            tamingBar = 0;
            TamingDamage = 0;
            spawnSpot = null;
            InLove = true;
            PatrolDistance *= tamePatrolDistanceFactor;
            ChangeState(States.Idle);
            
            SetActiveCollar(true);

            // Growth and old-age damage are stopped, so a tamed creature no longer ages.
            if (_growDeath != null)
            {
                StopCoroutine(_growDeath);
                _growDeath = null;
            }

            if (_growChange != null)
            {
                StopCoroutine(_growChange);
                _growChange = null;
            }
        }

        /// <summary>
        /// Resets the attempt. IsTameAble stays true, so taming can start again. The decay loop
        /// ends at its next wake-up because IsTaming is false.
        /// </summary>
        public void UnLove()
        {
            IsTaming = false;
            tamingBar = 0;
            TamingDamage = 0;
            ChangeState(States.Idle);
        }

        public IEnumerator DieAfterStarving()
        {
            while (!isDie)
            {
                yield return new WaitForSeconds(1);
                // Each second there is a 30% chance of dying, about 3.3 s on average, and the loop
                // ends once isDie is set.
                if (UnityEngine.Random.Range(0f, 1f) < 0.3f)
                {
                    Destroy();
                }
            }
        }

        public void SetActiveCollar(bool state)
        {
            DinoCollar.gameObject.SetActive(state);
            if (state)
            {
                SetCollarColor();
            }
        }

        /// <summary>
        /// Установить цвет приручённому динозавру
        /// </summary>
        public void SetCollarColor()
        {
            // Writes the player's tattoo colour to the collar material's emissive colour property.
            CollarColor.SetRendererColor(PlayerStats.instance.TattooColor, "_EmissiveColor");
        }

        public override void GetDamage(float damage, GameItems.DamageType damageType = GameItems.DamageType.Null,
            Transform sender = null, Vector3 hitPoint = default(Vector3), Collider hitCollider = null)
        {
            // Any sender other than this creature is reported as an attacker. GrowDeath passes
            // this creature's own transform, so old-age damage is not recorded.
            if (sender && sender != selfTransform)
            {
                AddEnemyByDamage(sender.GetComponentInParent<EnvironmentObject>());
            }

            // Hittability is read once, before taming changes, and that value decides every branch
            // below.
            bool isHitable = IsHitable;
            float tamedDamage = 0;

            if (sender && sender.CompareTag(PLAYER_TAG))
            {
                // While taming, player damage drains the bar first and only the rest reaches
                // health. For example, damage 30 against a bar of 20 empties the bar, calls
                // UnLove, and deals 10.
                if (IsTaming)
                {
                    tamedDamage = Mathf.Clamp(damage, 0, tamingBar);
                    tamingBar -= tamedDamage;
                    if (tamingBar <= 0)
                    {
                        UnLove();
                    }
                }
            }

            if (isHitable)
            {
                base.GetDamage(damage - tamedDamage, damageType, sender, hitPoint);
            }

            // Player hits on creatures not led by the player grant experience, even when the hit
            // was not applied.
            if (sender && sender.CompareTag(PLAYER_TAG) && !leader.CompareTag(PLAYER_TAG))
            {
                GetExp(isHitable);
            }

            // A player hit that applies damage and drops health to zero or below sends a win
            // outcome and clears the target.
            if (isHitable && sender && sender.CompareTag(PLAYER_TAG) && Health.CurrentValue <= 0)
            {
                SendBattleOutcomeEvent("win");
                SetTarget(null);
            }
            // Each hit slows the agent by the damage's share of max health. For example, 20 damage
            // at 200 max HP multiplies speed by 0.9.
            var speedFactor = (Health.MaxValue - damage) / Health.MaxValue;
            _navAgent.speed *= speedFactor;
        }
     
        public override bool Destroy()
        {
            // Does not remove the object: it switches the machine to the die state and returns
            // true.
            FSM.ChangeState(_dieState);  
            if (InLove)
            {
                OnChangeTamedAnimal(this, false);
                PlayerStats.instance.ChooseTamedBeast(null);
            }
            return true;
        }

        public void SetLeader(Transform newLeader)
        {
            _leader = newLeader;
            // Unlike the leader setter, resolves leaderAI immediately; newLeader must not be null.
            _leaderAI = _leader.GetComponent<SmartAI>();
        }

        public static float waterLevel
        {
            // Half a unit above the water surface, so shallow spots count as water for movement
            // and targeting.
            get { return GameWater.WaterLevel + 0.5f; }
        }

        public void RecalculateAttackDistance()
        {
            // Agent radius, plus the default distance scaled by x scale, plus the target's radius.
            // For example, 0.5 + 2*0.3 + 0.4 = 1.5. This assignment runs after
            // AttackDistanceBonus, so its value wins over the one written inside it.
            AttackDistance = navAgent.radius + _attackDistanceDefault * transform.lossyScale.x + AttackDistanceBonus();
        }

        public float AttackDistanceBonus()
        {
            // The target's agent radius when the target is a SmartAI, otherwise 0.
            SmartAI smart = TargetObject as SmartAI;
            if (smart)
            {
                AttackDistance = smart.navAgent.radius;
            }
            return smart ? smart.navAgent.radius : 0;
        }

        public Vector3 randomPoint;

        private IEnumerator findEnemyes;

        IEnumerator FindEnemyes()
        {
            // Every 2 s the enemy list is rebuilt, starting from the remembered attackers.
            while (!isDie)
            {
                yield return new WaitForSeconds(2);
                enemies.Clear();
                enemies.AddRange(damageEnemies);

                //если игрок является последним в цепочке (лидером) и приручил нас, то находим в округе врагов
                if (leader.CompareTag(PLAYER_TAG) && InLove)
                {
                    enemiesDirty = Physics.OverlapSphere(leader.position, reactionDistance, -1, QueryTriggerInteraction.Ignore);
                    EnemyesClearing(enemiesDirty);
                    SetTarget(ClosestEnemy());
                }
                else
                {
                    //если не в одного из лидеров нет, то ищем врагов по территории спота
                    if (Vector3.Distance(spawnSpot.transform.position, leader.position) > spawnSpot.patrolDistance)
                    {
                        if (!IsTaming)
                        {
                            SetTarget(null);
                        }
                        continue;
                    }

                    //если мы приручены но лидер чятим не я -> то проверяем предыдущего и приполучении 
                    //выбора цели ищем врагов а если нет -> то ставим за лидером следующего
                    //если ведь нет цели и за нами есть следующие
                    if (IsTaming && leader == selfTransform)
                    {
                        spawnSpot.NewLeader();
                    }
                    else if (IsTaming)
                    {
                        continue;
                    }

                    // The pack leader scans around every member and sets its own target. Followers
                    // copy the leader's target from the cached _leaderAI field, which SetLeader or
                    // an earlier leaderAI read fills; otherwise they drop theirs.
                    if (leader == selfTransform)
                    {
                        //every Dino in this spawnspot find closest enemy and set target at once
                        for (int i = 0; i < spawnSpot.Ai.Count; i++)
                        {
                            enemiesDirty = Physics.OverlapSphere(spawnSpot.Ai[i].selfTransform.position, reactionDistance, -1,
                                QueryTriggerInteraction.Ignore);
                            EnemyesClearing(enemiesDirty);
                        }
                        SetTarget(ClosestEnemy());
                    }
                    else if (_leaderAI != null && _leaderAI.TargetObject != null)
                    {
                        SetTarget(_leaderAI.TargetObject);
                    }
                    else if (!IsTaming)
                    {
                        SetTarget(null);
                    }

                }
            }
            findEnemyes = null;
        }

        public void EnemyesClearing(Collider[] enemyesDirty)
        {
            // Adds to enemies rather than removing from it. Creatures from another spawn group are
            // added when above water. Tamed creatures have no group, so they target grouped ones
            // and never each other or themselves.
            for (var i = 0; i < enemyesDirty.Length; i++)
            {
                var collider = enemyesDirty[i];
                
                var enemyAI = collider.GetComponentInParent<SmartAI>();
                if (enemyAI != null && enemyAI.spawnSpot != spawnSpot)
                {
                    Vector3 enemyPos = enemyAI.selfTransform.position;
                    if (enemyPos.y > waterLevel)
                    {
                        //хищники видят друг друга
                        enemies.Add(enemyAI);
                        continue;
                    }
                }

                //если мы не приручили, то скажем динам на нас напасть
                if (!leader.CompareTag(PLAYER_TAG) && collider.CompareTag(PLAYER_TAG))
                {
                    if (collider.transform.position.y > waterLevel) // если ниже то не реагим
                    {
                        enemies.Add(collider.GetComponentInParent<EnvironmentObject>());
                    }
                }
            }
        }

        public EnvironmentObject ClosestEnemy()
        {
            float closestDistance = Mathf.Infinity;
            EnvironmentObject closest = null;
            // Linear scan that skips non-hittable entries. Ties keep the earlier entry, and an
            // empty list returns null.
            foreach (var enemy in enemies)
            {
                float myDistance = Vector3.Distance(enemy.transform.position, selfTransform.position);
                if (closestDistance > myDistance && enemy.IsHitable)
                {
                    closest = enemy;
                    closestDistance = myDistance;
                }
            }
            return closest;
        }

        /// <summary>
        /// Включение или выключение динозавра (активно или нет)
        /// </summary>
        public void SetActiveCreep(bool state)
        {
            // Resets combat memory and health. The first child is shown or hidden, and the agent
            // is disabled then re-enabled to reset it.
            enemies.Clear();
            damageEnemies.Clear();
            transform.GetChild(0).gameObject.SetActive(state);
            navAgent.stoppingDistance = 0.15f;
            navAgent.enabled = !state;
            navAgent.enabled = state;
            isDie = !state;
            SummaryDMG = 0;
            enabled = state;
            Health.CurrentValue = Health.MaxValue;
            SetTarget(null);
            // Activation builds a fresh machine with ten state objects, starts in idle, and
            // restarts the enemy scan.
            if (state)
            {
                FSM = new FiniteStateMachine<SmartAI, States>(this);
                FSM.RegisterState(_idleState);
                FSM.RegisterState(_patrolState);
                FSM.RegisterState(_runState);
                FSM.RegisterState(_attackState);
                FSM.RegisterState(_dieState);
                FSM.RegisterState(_tameIdleState);
                FSM.RegisterState(_tameRunState);
                FSM.RegisterState(_rotationState);
                FSM.RegisterState(_findPointState);
                FSM.RegisterState(_evadeState);
                FSM.ChangeState(_idleState.StateID);

                if (findEnemyes != null)
                {
                    StopCoroutine(findEnemyes);
                }
                findEnemyes = FindEnemyes();
                StartCoroutine(findEnemyes);
            }
        } 

        [HideInInspector]
        public float ternSpeed;
        [HideInInspector]
        public AnimalData_DB animal;

        /// <summary>
        /// Получить данные конфига AnimalData.xml.
        /// </summary>
        private void SetAnimalConfig()
        {
            // With no config entry for SourceId the method returns, and inspector values stay in
            // use.
            animal = BalanceManager.GetAnimalData(SourceId);
            if (animal == null)
            {
                return;
            }
            
            // A loaded state supplies health; otherwise config health fills both max and current.
            if(!SetLoadedStates())
            {
                Health.MaxValue = animal.health;
                Health.CurrentValue = Health.MaxValue;
            }

            DropPeriod = (int)Health.MaxValue;
            // Config values 0 and 1 both mean the creature can attack; any other value means it
            // cannot.
            if (animal.IsCanAttack == 0 || animal.IsCanAttack == 1) //константные значения не трогать
                isCanAttack = true;
            else
                isCanAttack = false;
            ternSpeed = animal.ternSpeed;

            attackRate = animal.AttackRate;
            damageScores = (int)(Health.CurrentValue * 0.08f);
            // The capsule's half-diagonal plus 0.1 gives the starting attack distance.
            AttackDistance = CapsuleCollider.bounds.extents.magnitude + 0.1f;
            if (isCanAttack)
            {
                // Works out to 5*HP^0.3 for positive health, for example 1000 HP gives about 39.7.
                reactionDistance = Mathf.Pow(Mathf.Pow(5 * Mathf.Pow(Health.MaxValue, 0.3f), 2), 0.5f);
            }

            // 0.012*HP^0.9, for example 1000 HP gives about 6.0.
            animal.attackRadius = 0.012f * Mathf.Pow(Health.MaxValue, 0.9f);

            #region grow
            growHpPerSec = animal.growHpPerSec;
            _scaleGrowthPerInterval = (MAX_SCALE - MIN_SCALE) * GROWTH_TIME_INTERVAL / (animal.lifeTime);
            #endregion
            IsTameAble = true;

            SetAnimalDrop();

            // Only creatures with a spawn group grow. Tamed ones, which have no group, do not.
            if (spawnSpot != null)
            {
                if (_growChange != null)
                {
                    StopCoroutine(_growChange);
                }
                _growChange = GrowChange();
                StartCoroutine(_growChange);
            }

            walkSpeed = animal.baseSpeed;
            runSpeed = animal.runSpeed;
            speedChangeFactor = animal.addSpeed;
        } 

        /// <summary>
        /// Устанавливает загруженные состояния в том числе и роста животного.
        /// </summary>
        private bool SetLoadedStates()
        {
            // Returns false when nothing was loaded, so the caller uses config health instead.
            if (LoadedState == null)
            {
                return false;
            }
            scale = LoadedState.Scale;
            Health.MaxValue = (int)LoadedState.maxHealth;
            Health.CurrentValue = LoadedState.currentHealth;
            FSM.ChangeState(LoadedState.state);
            tamingBar = LoadedState.tamingValue;
            TamingDamage = LoadedState.TamingDamage;
            if (PosCorrector != null)
            {
                PosCorrector.Scale = scale;
            }
            // Damage taken so far is rebuilt from the loaded health, for example 150 max and 120
            // current gives 30.
            SummaryDMG = Health.MaxValue - Health.CurrentValue;
            return true;
        }

        List<AnimalDrops> animalDrops;
        List<Drops> drops;

        /// <summary>
        /// Установить дроп животному.
        /// </summary>
        private void SetAnimalDrop()
        {
            animalDrops = BalanceManager.animalDropValue;
            // The last table whose name matches SourceName wins. Without a match, drops keeps its
            // previous contents.
            foreach (AnimalDrops item in animalDrops) //лут для животных
            {
                if (item.name == SourceName)
                {
                    drops = item.files;
                }
            }

            if(drops != null)
            {
                foreach (Drops item in drops)
                {
                    // Each drop count is max health times the drop value, truncated, for example
                    // 200*0.05 = 10.
                    core.items.FirstOrDefault(x => x.name == item.Item).count = (int)(Health.MaxValue * item.Value);
                }
            }

            List<Item> items = new List<Item>();
            foreach (Item item in core.items)
            {
                if (item.count != 0)
                    items.Add(item);
            }
        }

        private int growHpPerSec;
        private IEnumerator _growChange;

        /// <summary>
        /// Функция увеличения животного (по сути "взросление" само).
        /// </summary>
        IEnumerator GrowChange()
        {
            while (!isDie)
            {
                // The limit is config health plus the growth of lifeTime/30 ticks. With 100 HP,
                // lifeTime 600 and growth 5, the limit is 200; growth runs 21 times, up to 205,
                // then old-age damage starts.
                if (Health.MaxValue > animal.health + (animal.lifeTime / 30f) * growHpPerSec)
                {
                    GrowDeathStart();
                    StopCoroutine(_growChange);
                    _growChange = null;
                }
                else
                {
                    
                    Grow();
                }
                yield return new WaitForSeconds(30);
            }
            _growChange = null;
        }

        public void Grow()
        {
            // Both max and current health rise, so growth also heals. PatrolDistance, score, drop
            // period, attack radius and drops follow the new maximum; for example 225 HP gives a
            // patrol distance of 60.
            Health.MaxValue += growHpPerSec;
            Health.CurrentValue += growHpPerSec;
            scale +=  _scaleGrowthPerInterval;
            PatrolDistance = Mathf.Pow(Health.MaxValue, 0.5f) * 4;
            damageScores = (int)(Health.MaxValue * 0.08f);
            DropPeriod = (int)Health.MaxValue;
            animal.attackRadius = 0.012f * Mathf.Pow(Health.MaxValue, 0.9f);
            SetAnimalDrop();
            if (PosCorrector != null)
            {
                PosCorrector.Scale = scale;
            }
        }

        private IEnumerator _growDeath;

        /// <summary>
        /// Размер более критичен, чем максимальное здоровье
        /// при первом достижении максиально посссибольного размера
        /// начинается размен в минус 1 єдт хдп в секунду (пока не умрёт).
        /// </summary>
        public void GrowDeathStart()
        {
            // Safe to call repeatedly: only one old-age coroutine runs at a time.
            if (_growDeath == null)
            {
                _growDeath = GrowDeath();
                StartCoroutine(_growDeath);
            }
        }

        private IEnumerator GrowDeath()
        {
            while (!isDie)
            {
                yield return new WaitForSeconds(1);
                // Deals 1 damage per second with this creature as sender, so no attacker,
                // experience or battle event is recorded. Each tick also slows the agent through
                // GetDamage.
                GetDamage(1, objectType, transform);
            }
            _growDeath = null;
        }

        /// <summary>
        /// Возвращает или устанавливает размер животного (вычисление по X)
        /// </summary>
        public float scale
        {
            get
            {
                // Scale is uniform, so only x is read; the setter writes all three axes.
                return transform.localScale.x;
            }
            set
            {
                transform.localScale = Vector3.one * value;
            }
        }

        private RaycastHit hit;

        void SyncRotation()
        {
            // Casts down from 0.2 above the pivot and tilts toward the ground normal while keeping
            // the facing direction, at a rate of 10*dt per frame. On a miss, the last stored hit
            // normal is used.
            Physics.Raycast(transform.position + Vector3.up * .2f, Vector3.down, out hit);
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(transform.forward, hit.normal), Time.deltaTime * rotSpeed);
        }

        private float rotSpeed = 10f;

        /// <summary>
        /// Полиечение смартай
        /// </summary>
        public void FullHealAfterEvade(bool enterToEvade)
        {
            // Damage taken is always reset. Only wild creatures are healed, and only on entering
            // evade. IsHitable mirrors the flag, and damage reduction sits at its maximum while
            // entering and at its minimum otherwise.
            SummaryDMG = 0f;
            if(!InLove)
            {
                if (enterToEvade)
                {
                    Health.CurrentValue = Health.MaxValue;
                }
            }

            IsHitable = enterToEvade;
            DamageReduce.CurrentValue = (!enterToEvade) ? DamageReduce.MinValue : DamageReduce.MaxValue;
        }

        public void CheckEvadeState()
        {
            // A wild creature evades when its destination lies outside the spawn area.
            if (!InLove)
            {
                if (Vector3.Distance(spawnSpot.transform.position, navAgent.destination) > spawnSpot.patrolDistance)
                {
                    FSM.ChangeState(_evadeState);
                }
            }
            else 
            {
                // A tamed attacker evades when it is itself beyond PatrolDistance from the player;
                // other tamed creatures evade when their destination is. With a tamed
                // PatrolDistance of 8, a destination 10 units from the player triggers evade.
                if (isCanAttack
                    && Vector3.Distance(leader.transform.position, transform.position) > PatrolDistance)
                {
                    FSM.ChangeState(_evadeState);
                }
                else if (Vector3.Distance(leader.transform.position, navAgent.destination) > PatrolDistance)
                {
                    FSM.ChangeState(_evadeState);
                }
            }
        }

        public bool CheckState(States state)
        {
            return state == FSM.GetCurrentState();
        }

        private IEnumerator _changeAnimationState;
        [UnityEngine.SerializeField]
        private float _animationChangeSpeed = 0.2f;

        public IEnumerator ChangeAnimationState(string state, float value)
        {
            // Damps the parameter toward value each frame with a damp time of 0.2 until
            // Mathf.Approximately reports a match.
            while (!Mathf.Approximately(Animator.GetFloat(state), value))
            {
                Animator.SetFloat(state, value, _animationChangeSpeed, Time.deltaTime);
                yield return null;
            }
            _changeAnimationState = null;
        }

        public void SetAnimationState(string state, float value)
        {
            // Only one blend runs at a time: a new call cancels the previous one, even if it
            // targets a different parameter.
            if (_changeAnimationState != null)
            {
                StopCoroutine(_changeAnimationState);
            }
            _changeAnimationState = ChangeAnimationState(state, value);
            StartCoroutine(_changeAnimationState);
        }

        private const float RAYCAST_RANGE_FACTOR = 0.75f;
        /// <summary>
        /// Reused hit buffer of 10, cleared before each cast so stale hits never count.
        /// </summary>
        RaycastHit[] _hits = new RaycastHit[10];

        private bool FindCollision()
        {
            // Returns true at the first hit that is not a visible tag, resolves to an
            // EnvironmentObject on itself or a parent, is not the player, and is not an ignored
            // object type.
            foreach(RaycastHit hit in _hits)
            {
                if (hit.collider == null)
                {
                    continue;
                }
                if(PosCorrector.VisibleTags.Contains(hit.collider.tag))
                {
                    continue;
                }
                EnvironmentObject hitedObject = hit.collider.transform.GetComponent<EnvironmentObject>()
                                              ? hit.collider.transform.GetComponent<EnvironmentObject>()
                                              : hit.collider.transform.GetComponentInParent<EnvironmentObject>();
                if (hitedObject == null || hitedObject as PlayerStats)
                {
                    continue;
                }
                EnvironmentItemSource hitedSource = hitedObject as EnvironmentItemSource;
                if (hitedSource != null && PosCorrector.IgnoredObjects.Contains(hitedSource.objectType))
                {
                    continue;
                }
                return true;
            }
            return false;
        }

        public bool CheckBodyCollision()
        {
            // Checked only while patrolling along an existing path.
            if(!CheckState(States.Patrol))
            {
                return false;
            }
            if(!PosCorrector.NavMeshAg.hasPath)
            {
                return false;
            }
            Vector3 _spherePostion = transform.position + Vector3.up;
            Vector3 _direction = PosCorrector.RotationChild != null ? PosCorrector.RotationChild.forward : transform.forward;
            // Ray length is capsule height × 0.75 × scale, for example 4*0.75*0.3 = 0.9.
            float _distance = CapsuleCollider.height * RAYCAST_RANGE_FACTOR * scale;
            Array.Clear(_hits, 0, _hits.Length);
            if (Physics.RaycastNonAlloc(_spherePostion, _direction, _hits, _distance, -1, QueryTriggerInteraction.Ignore) == 0)
            {
                return false;
            }
            if (FindCollision())
            {
                // On a blocking hit, destPoint moves the same distance behind, so the creature
                // backs away.
                destPoint = _spherePostion - _direction * _distance;
                return true;
            }
            return false;
        }

        private void OnTargetChangedStatistic(EnvironmentObject newTarget)
        {
            if(_targetObject == null)
            {
                return;
            }
            if (!isCanAttack)
            {
                return;
            }
            // Only an attacking creature dropping a player target counts. A dead player gives
            // "lose", both alive gives "leave", and a dead creature returns because GetDamage
            // already sent "win".
            if ((_targetObject.CompareTag(PLAYER_TAG) && newTarget == null))
            {
                string outcome = "lose";
                if(_targetObject.Health.CurrentValue > 0) //leave
                {
                    if(Health.CurrentValue > 0)//leave
                    {
                        outcome = "leave";
                    }
                    else
                    {
                        //battle outcome was sent previously
                        return;
                    }
                }
                SendBattleOutcomeEvent(outcome);
            } 
        }

        private void SendBattleOutcomeEvent(string battleOutcome)
        {
            string itemUsed = "None";
            GameItems.DB_Core weapon = EquipSystem.Instance.db_item;
            // The first equipped item's id is cast to the item enum for the weapon name; without
            // one, "None" is reported.
            if (weapon != null && weapon.items != null)
            {
                var item = (GameItems.AllItems) weapon.items[0].id;
                itemUsed = item.ToString();
            }
            CustomEventParams battleStateParam = new CustomEventParams();
            battleStateParam.AddParam("animal", GALMEZA.Utils.RemoveBracketsInText(name));
            battleStateParam.AddParam("used weapon", itemUsed);
            battleStateParam.AddParam("level", PlayerStats.GetCurrentLevel());
            battleStateParam.AddParam("battle outcome", battleOutcome);
            // The same parameters go to a one-time first-fight event and to a "Fight" custom
            // analytics event.
            new DevToDevOneTimeEvent("first_fight", "First fight", battleStateParam).Send();
            DevToDev.Analytics.CustomEvent("Fight", battleStateParam);
            Debug.LogFormat("<color=red>battle stat sended with outcome result:{0}, animalName:{1}</color>", battleOutcome,
                GALMEZA.Utils.RemoveBracketsInText(name));
        }
    }
}
