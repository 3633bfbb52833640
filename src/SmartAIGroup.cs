/*
 * Manages one animal nest: it spawns a flock around the nest position, keeps the live members in a
 * list, elects a leader, and refills the flock one animal at a time through a timed coroutine.
 * Awake reads the flock size, respawn delay and nest size from the balance data of the
 * CreepToSpawn prefab, so that prefab must carry a SmartAI. On a new game it also sets the nest's
 * health and queues a full flock. Each save writes the members' transforms, health, FSM state and
 * taming values as XML, and LoadGroup rebuilds them and queues spawns for the missing places.
 * SpawnCount, _currentSpawnTimer and _delayRespawn are shared by the respawn methods so that only
 * one countdown runs at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AI;
using static GALMEZA.Patterns.Base;
using GALMEZA.Reusable;
using RootMotion;
using UnityEngine;

public class SmartAIGroup : MonoBehaviour
{
    /// <summary>
    /// LateUpdate replaces this list every frame with a copy that leaves out destroyed or
    /// unhittable animals, so a reference to an older list goes stale.
    /// </summary>
    public List<SmartAI> Ai = new List<SmartAI>();
    public bool isRandomize = true;
    public int groupMaxMembers = 3;

    public GameObject[] possibleCreeps;

    public GameObject CreepToSpawn;

    public float patrolDistance = 20;

    [SerializeField]
    public Dictionary<EnvironmentObject,int> enemiesList = new Dictionary<EnvironmentObject, int>();

    private Vector3 nestPosition;

    private float _spawnTime = 3;
    private Transform playerTrans;
    private string[] _successLayers = new string[] {"Terrain"};
    private Ray _ray = new Ray();
    private float _castHight = 5;

    [SerializeField]
    private float _spawnRadius = 2;

    [SerializeField]
    private float _minSpawnHight = 0.3f;

    [SerializeField]
    private float _maxSpawnHight = 1f;

    private SmartAIGroupSaveData _groupSaveData;
    private const string ANIMALS_GROUP_KEY = "ANIMALS_DATA";
    /// <summary>
    /// Nest health is the animal's health times this, e.g. an animal with 20 health gives a nest
    /// with 300.
    /// </summary>
    private const float NEST_HEALTH_MULTIPLIER = 15f;
    /// <summary>
    /// Part of the save key; the SetSpawnSpotInstID context menu fills it from the instance ID, and
    /// SerializeField stores that value with the object.
    /// </summary>
    [SerializeField]
    private int _spawnSpotInstID;
    private EnvironmentItemSource _nestItemSource;
    private Transform _nest;
    private AnimalData_DB _animalData;
    private int _spawnCount = 0;
    /// <summary>
    /// Seconds left before the next respawn; it is saved as SpawnTime, so a loaded game resumes the
    /// countdown instead of restarting it.
    /// </summary>
    private float _currentSpawnTimer;
    private int _layerMask;
    private RaycastHit _hit;
    private SmartAI _groupLeader;
    private IEnumerator _delayRespawn;

    public int SpawnSpotInstID {
        get { return _spawnSpotInstID; }
        set { _spawnSpotInstID = value; }
    }

    public EnvironmentItemSource NestItemSource {
        get {
            _nestItemSource = Nest == null ? null : Nest.GetComponent<EnvironmentItemSource>();
            return _nestItemSource;
        }
    }

    public Transform Nest {
        get {
            // Searches this object and its children only while nothing is cached; if several carry
            // the Nest tag, the last one found wins.
            if (_nest == null) {
                Transform[] children = gameObject.GetComponentsInChildren<Transform>();
                foreach (Transform child in children) {
                    if (child.CompareTag("Nest")) {
                        _nest = child;
                    }
                }
            }
            return _nest;
        }
        set { _nest = value; }
    }

    public int SpawnCount {
        get {
            return _spawnCount;
        }
        set {
            _spawnCount = value;
        }
    }

    public float SpawnTime {
        get { return _spawnTime; }
        set {
            _spawnTime = value;
        }
    }

    void Awake()
    {
        Init();
        _layerMask = (int)LayerMaskExtensions.NamesToMask(_successLayers);
    }

    void Start()
    {
        NewLeader();
    }

    void Init()
    {
        // Needs a SmartAI on CreepToSpawn; the balance entry found here is what ResetNest and
        // LoadGroup use later, and LoadGroup spawns nothing if it is null.
        _animalData = BalanceManager.GetAnimalData(CreepToSpawn.GetComponent<SmartAI>().SourceId);
        groupMaxMembers = _animalData.flockCount;
        _spawnTime = _animalData.SpawnTime;
        patrolDistance = 75;
        nestPosition = transform.position;
        Nest.localScale = Vector3.one * _animalData.NestSize;

        if (MySingleton.isNewGame) {
            NestItemSource.LoadedHealth = new RangedFloatValue();
            float health = _animalData.health * NEST_HEALTH_MULTIPLIER;
            NestItemSource.LoadedHealth.SetValues(0, health, health);
            UpdateDelayRespawn(groupMaxMembers, _spawnTime);
        }
    }

    void OnEnable() {
        SaveController.onSaveID += OnSaveHandler;
    }

    void OnDisable() {
        SaveController.onSaveID -= OnSaveHandler;
    }

    /// <summary>
    /// Picks the largest-scale member that is hittable and not being tamed, then points every
    /// member at it. With scales 0.5, 0.8 and 0.8 the first 0.8 wins because the comparison is
    /// strict. If no member qualifies, the previously chosen leader, if any, is kept and
    /// reassigned.
    /// </summary>
    public void NewLeader()
    {
        float maxScale = 0;
        int index = 0;

        SmartAI ai = null;
        for (index = 0; index < Ai.Count;index++)
        {
            ai = Ai[index];
            if (maxScale < ai.scale && ai.IsHitable && !ai.IsTaming)
            {
                _groupLeader = ai;
                maxScale = ai.scale;
            }
        }

        if(_groupLeader == null) { return; }

        for (index = 0; index < Ai.Count; index++) {
            Ai[index].SetLeader(_groupLeader.transform);
        }
    }

    /// <summary>
    /// Spawns between 1 and groupMaxMembers animals, since the int Random.Range excludes its upper
    /// bound, each reset to minimum scale and untamed and parented under this group.
    /// </summary>
    public void SpawnAi(GameObject prefab, int groupMaxMembers, float maxScale ) {
        if (Nest == null) { return; }

        int groupSize = UnityEngine.Random.Range(1, groupMaxMembers + 1);

        for (int i = 0; i < groupSize; i++)
        {
            Vector3 spawnPos = nestPosition + UnityEngine.Random.insideUnitSphere * _spawnRadius;

            // The ray starts _castHight above the random point and runs _castHight + _spawnRadius,
            // so with 5 and 2 it spans from 5 above to 2 below it.
            _ray.origin = spawnPos + Vector3.up * _castHight;
            _ray.direction = Vector3.down;

            bool hasHit = Physics.Raycast(_ray, out _hit, _castHight + _spawnRadius, _layerMask,QueryTriggerInteraction.Ignore);

            if (hasHit)
            {
                // On a Terrain hit the height is held between _minSpawnHight and _maxSpawnHight
                // above the ground; with ground at y 10 and defaults the animal lands between 10.3
                // and 11. Without a hit the random height stays.
                spawnPos.y = Mathf.Clamp(spawnPos.y, _hit.point.y + _minSpawnHight, _hit.point.y + _maxSpawnHight);
            }

            GameObject go = SmartPool.Instance.Spawn(prefab, spawnPos, Quaternion.identity);
            SmartAI aiLogick = go.GetComponent<SmartAI>();

            aiLogick.transform.parent = transform;
            aiLogick.scale = aiLogick.MIN_SCALE;
            aiLogick.SetActiveCreep(true);
            aiLogick.spawnSpot = this;
            aiLogick.CapsuleCollider.enabled = true;
            aiLogick.InLove = false;
            aiLogick.leader = null;
            aiLogick.IsTameAble = true;
            aiLogick.SetActiveCollar(false); 
            Ai.Add(aiLogick);
        }
    }

	void LateUpdate() {
        Ai = Ai.Where(x => x != null && x.IsHitable).ToList();
    }

	void OnSaveHandler(int saveID) {
		SmartAIGroupSaveData saveData = new SmartAIGroupSaveData ();
		saveData.groupSize = groupMaxMembers;
		saveData.animalStates = new List<AnimalState> ();
        saveData.SpawnTime = _currentSpawnTimer;
		_groupSaveData = saveData;

		foreach (var animal in Ai) {
			AnimalState animalState = new AnimalState () {
				position = animal.transform.position,
				rotation = animal.transform.rotation,
				currentHealth = animal.Health.CurrentValue,
				maxHealth = animal.Health.MaxValue,
				state = animal.FSM.GetCurrentState(),
                TamingBarMax = animal.TamingBarMax,
                tamingValue = animal.tamingBar,
                TamingDamage = animal.TamingDamage,
                Scale = animal.scale
			};

			_groupSaveData.animalStates.Add (animalState);
		}
		var convert = XmlSerial.GetXML (_groupSaveData);

        // The key ends with SpawnSpotInstID, so groups sharing an ID overwrite each other's saves.
        SaveController.instance.WriteKey(ANIMALS_GROUP_KEY + SpawnSpotInstID, convert, saveID);
    }

    /// <summary>
    /// With no saved data a full flock is queued at the configured delay. Otherwise each saved
    /// animal is spawned from the Resources prefab named after the balance entry and given its
    /// AnimalState through LoadedState; animals saved in a tame state are registered again with
    /// PlayerStats as the taming beast.
    /// </summary>
    public void LoadGroup()
	{
        var data = SaveController.GetKey<string>(ANIMALS_GROUP_KEY + SpawnSpotInstID, MySingleton.saveID);

        if (string.IsNullOrEmpty(data))
        {
            UpdateDelayRespawn(groupMaxMembers, _spawnTime);
            return; 
        }

        _groupSaveData = XmlSerial.GetObjectFromXML<SmartAIGroupSaveData>(data);

        if (_animalData != null) {
            GameObject creepToSpawn = GetAnimalFromResources(_animalData.name);

            foreach (AnimalState animalState in _groupSaveData.animalStates) {
                GameObject go = SmartPool.Instance.Spawn(creepToSpawn, animalState.position, animalState.rotation);
                SmartAI aiLogick = go.GetComponent<SmartAI>();

                aiLogick.transform.parent = transform;
                aiLogick.spawnSpot = this;
                aiLogick.LoadedState = animalState;

                if (animalState.state == SmartAI.States.TameIdle ||
                    animalState.state == SmartAI.States.TameRun)
                {
                    PlayerStats.instance.SetTamingBeast(aiLogick);
                    aiLogick.IsTaming = true;
                }

                aiLogick.SetActiveCollar(false);
                Ai.Add(aiLogick);
            }

            // Queues only the missing members and resumes the saved countdown; a flock of 3 with 1
            // saved animal queues 2, and a zero or negative difference queues nothing.
            UpdateDelayRespawn(groupMaxMembers - Ai.Count, _groupSaveData.SpawnTime);
        }
    }

    /// <summary>
    /// Spawns one animal each time the countdown reaches zero until SpawnCount runs out; the first
    /// wait uses timer and later ones the full _spawnTime. If the nest resolves to null mid-wait it
    /// stops and clears _delayRespawn but keeps SpawnCount, so SetActiveNest(true) can restart it.
    /// </summary>
    public IEnumerator DelayRespawn(float timer) {
        _currentSpawnTimer = timer;

        while (SpawnCount > 0) {
            while(_currentSpawnTimer > 0) {
                if (Nest == null) {
                    _delayRespawn = null;
                    yield break;
                }
                _currentSpawnTimer -= Time.deltaTime;
                yield return null;
            }
            SpawnAi(CreepToSpawn, 1, 0.5f);
            --SpawnCount;
            _currentSpawnTimer = _spawnTime;
        }
        _delayRespawn = null;
    }

    /// <summary>
    /// Always adds to SpawnCount but starts a coroutine only when none runs; a running one picks up
    /// the extra count and ignores the new timer.
    /// </summary>
    public void UpdateDelayRespawn(int addAnimalCount, float timer) {
        if (addAnimalCount > 0) {
            SpawnCount += addAnimalCount;

            if (_delayRespawn == null) {
                _delayRespawn = DelayRespawn(timer);
			    StartCoroutine(_delayRespawn);
            }
        }
    }

    /// <summary>
    /// Weighted random choice by spawnChance: with chances 1 and 3 the total is 4, and a roll of
    /// 2.5 passes the first (sum 1) and picks the second (sum 4). The chosen animal also sets
    /// groupMaxMembers and resets nest health; if none is chosen, the first animal's name is used.
    /// </summary>
    private GameObject GetActiveCreep()
    {
        float weight = GetSpawnChanceWeight();
        var rand = UnityEngine.Random.Range(0, weight);
        var sum = 0f;
        var allAnimals = BalanceManager.GetAllAnimals();
        string animalName = allAnimals[0].name;

        foreach (var item in allAnimals)
        {
            sum += item.spawnChance;
            if (rand < sum)
            {
                animalName = item.name;
                groupMaxMembers = item.flockCount;
                ResetNest();
                break;
            }
        }

        return GetAnimalFromResources(animalName);
    }

    private float GetSpawnChanceWeight() {
        float sum = 0f;
        var allAnimals = BalanceManager.GetAllAnimals();

        foreach (var item in allAnimals) {
            sum += item.spawnChance;
        }

        return sum;
    }

    public void ResetNest() { 
        if (Nest == null) { return; }

        int animalHealth = _animalData.health;

        NestItemSource.Health.MaxValue = animalHealth * NEST_HEALTH_MULTIPLIER;
        NestItemSource.Health.CurrentValue = animalHealth * NEST_HEALTH_MULTIPLIER;
	}

	public void SetActiveNest(bool state) {
		if (state) {
			ResetNest ();
			// Restarts respawning only when animals are still owed and no coroutine runs, e.g.
			// after DelayRespawn stopped because the nest was missing.
			if (Nest && SpawnCount > 0 && _delayRespawn == null) {
                _delayRespawn = DelayRespawn(_spawnTime);
				StartCoroutine(_delayRespawn);
			}
		} else {
			Nest = null;
		}
	}

    [ContextMenu("SetSpawnSpotInstID")]
    public void SetSpawnSpotInstID() {
        SpawnSpotInstID = this.gameObject.GetInstanceID();
    }

    private GameObject GetAnimalFromResources(string name) {
        return Resources.Load("NewAnimals/" + name) as GameObject;
    }
}
