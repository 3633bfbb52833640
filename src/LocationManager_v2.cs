/*
 * Streams world segments in and out as additive scenes around the player, and keeps runtime tables
 * of damaged, deactivated and destroyed environment items that it counts down, saves and restores.
 * On enable it reads the segment map and subscribes to the start or load signal, the per-frame
 * player update, Unity's sceneLoaded and the save event. After a start or load, WaitButton
 * disables the character controller, queues segments in range into ToLoadScenes and loads them,
 * and SceneLoaded drains that queue until the player is released. Each player update may move the
 * loaded area, then unloads dropped scenes and ticks the respawn timers. OnSaveLevel writes the
 * item tables as XML, and LoadEnvironment replays them when "island_1000" loads from a save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;
using AI;
using GALMEZA.Patterns;
using XmlSerial = GALMEZA.Patterns.Base.XmlSerial;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using PG.Reusable;
using GALMEZA.Reusable;


using AssetBundles;
using PG.EnvironmentStates;



/// <summary>
/// Publishes itself through the static instance field on enable, so the most recently enabled
/// component is the one reached through it.
/// </summary>
public class LocationManager_v2 : MonoBehaviour

{

    /// <summary>
    /// Replaced as a whole by GetMap. Each WorldSegment supplies root, x, sceneName, bundleName and
    /// isBundle to the range and loading code below.
    /// </summary>
    [Header("Сцены:")]
    public List<WorldSegment> segments = new List<WorldSegment>();


    public static LocationManager_v2 instance;

    /// <summary>
    /// World units per segment cell; multiplies both the segment root and its size x when segment
    /// centres and reach are computed.
    /// </summary>
    [Header("Размер сегмента:")]
    public float segmentScale = 100;

    /// <summary>
    /// Multiplied by segmentScale to give the flat distance the player must travel before
    /// ChangeWorld runs; with 1 and 100 that is 100 units.
    /// </summary>
    [Header("Шаг проверки (сколько сегментов):")]
    public float changeStep = 1;

    /// <summary>
    /// FindScenesToLoad uses the value set here on the first load, but ChangeWorld sets it to 200
    /// on every call, so later range checks use 200.
    /// </summary>
    [Header("Обзор (сколько сегментов):")] public float visibilityRadius = 250;

    /// <summary>
    /// Stays null until WaitButton finishes, which keeps PlayerUpdate from doing anything during
    /// the first load.
    /// </summary>
    [Header("Игрок:")]
    public Transform player;

    [Header("Корректор пивота:")] public Vector3 offSet;

    /// <summary>
    /// Player position with y set to 0 at the last range check; PlayerUpdate measures movement
    /// against it.
    /// </summary>
    private Vector3 oldPos;

    /// <summary>
    /// Filled by ChangeWorld with scenes that fell out of range, and emptied by UnloadScenes on the
    /// next player update.
    /// </summary>
    List<string> scenesToRemove = new List<string>();

    /// <summary>
    /// When an out-of-range segment has an entry here, ChangeWorld destroys its objects and drops
    /// the entry instead of queuing the scene for unload.
    /// </summary>
    private Dictionary<WorldSegment, GameObject[]> fogs = new Dictionary<WorldSegment, GameObject[]>();

    private List<Scene> LoadedScenes = new List<Scene>();

    /// <summary>
    /// ChangeWorld is held back while this is non-zero.
    /// </summary>
    public int newCubes;

    private void OnEnable()
    {
        instance = this;

        string x = MySingleton.Instance.name;

        GetMap();


        // Only one of the two start signals is subscribed, depending on whether this is a new
        // game; OnDisable removes both, and in C# removing a handler that was never added has no
        // effect.
        if (MySingleton.isNewGame)
            PlayerStats.playerStart += OnLevelLoaded;
        else
            SaveController.onLoad += OnLevelLoaded;

        PlayerStats.playerUpdate += PlayerUpdate;
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneLoaded;
        SaveController.onSaveID += OnSaveLevel;
    }

    private void OnDisable()
    {
        PlayerStats.playerStart -= OnLevelLoaded;
        PlayerStats.playerUpdate -= PlayerUpdate;
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= SceneLoaded;
        SaveController.onLoad -= OnLevelLoaded;

        SaveController.onSaveID -= OnSaveLevel;
    }

    public void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Если в очереди еще что-то есть - значит игрок переходит
        bool firstLoad = ToLoadScenes.Count == 0;

        Debug.Log(scene.name);
        // Takes every queued segment whose sceneName matches the loaded scene, duplicates
        // included, and copies them into a new list so the queue can be changed while they are
        // being removed.
        List<WorldSegment> loaded =
            ToLoadScenes.Where(obj => obj.sceneName == scene.name).ToList();

        foreach (WorldSegment l in loaded)
        {
            ToLoadScenes.Remove(l);
        }


        // Releases the player only if it is frozen, the queue was non-empty on entry and is now
        // empty. With the queue [A, B], loading A leaves one entry and the player stays frozen;
        // loading B empties it and the player is released.
        if (setKinematic && !firstLoad)
            if (ToLoadScenes.Count == 0)
            {
                SetKinematicPlayer(false);
            }

        // Load SmartAI GROUP
        if (!MySingleton.isNewGame && scene.name.Equals("island_1000"))
        {
            // Saved state is restored only for a loaded game and only when this scene arrives, in
            // the order AI groups, environment items, tamed animal.
            LoadSmartAiGroups();
            LoadEnvironment();
            LoadTamedAnimal();
        }
    }

    /// <summary>
    /// For scene names containing "island", hands every EnvironmentItemSource game object to
    /// NetworkController, then registers the player's ThirdPersonCharacter object as its moving
    /// object prefab when one is found.
    /// </summary>
    private void LoadObjectsToNetworkController(Scene scene)
    {
        // Add EnvironmentItemSource objects
        if (scene.name.Contains("island"))
        {
            EnvironmentItemSource[] envObjects = FindObjectsOfType(typeof(EnvironmentItemSource)) as EnvironmentItemSource[];
            List<GameObject> environmentObjects = new List<GameObject>();
            foreach (EnvironmentItemSource source in envObjects)
            {
                environmentObjects.Add(source.gameObject);
            }
            NetworkController.Instance.LoadObjectsFromScene(environmentObjects);

            var playerObject = FindObjectOfType(typeof(ThirdPersonCharacter)) as ThirdPersonCharacter;
            if (playerObject != null)
            {   
                NetworkController.Instance.SetMovingObjectPrefab(playerObject.gameObject);
            }
            
        }
    }

    private void LoadSmartAiGroups()
    {
        // FindObjectsOfType searches every loaded scene, so groups from all segments loaded so far
        // are restored, not only those in the scene just loaded.
        List<SmartAIGroup> smartAiGroups = new List<SmartAIGroup>(FindObjectsOfType<SmartAIGroup>());
        foreach (SmartAIGroup group in smartAiGroups)
        {
            group.LoadGroup();
        }
    }

    private void LoadTamedAnimal()
    {
        // Reads the tamed animal XML for the current save slot; an empty or missing value means
        // nothing to restore.
        string resValue = SaveController.GetKey<string>(SmartAI.SMART_AI_KEY, MySingleton.saveID);

        if (string.IsNullOrEmpty(resValue))
        {
            Debug.Log("empty str");
            return;
        }

        TamedAnimalState res = XmlSerial.GetObjectFromXML<TamedAnimalState>(resValue);


        if (res != null)
        {
            // save animal
            GameObject objectToSpawn = Resources.Load("NewAnimals/" + res.prefabName) as GameObject;
            // The prefab is loaded from Resources under "NewAnimals/" plus the saved prefab name
            // and spawned through SmartPool at the saved pose.
            SmartAI spawnObject =
                SmartPool.Instance.Spawn(objectToSpawn, res.animalState.position, res.animalState.rotation)
                    .GetComponent<SmartAI>();

            spawnObject.InLove = res.inLoveState;

            // Without a PlayerStats instance the animal is spawned with its love state only.
            // Otherwise SetLeader runs first, then the saved animal state, the leader pose, the
            // collar, the selection and the hunger level are applied.
            if (PlayerStats.instance != null)
            {
                spawnObject.SetLeader(PlayerStats.instance.transform);
                spawnObject.LoadedState = res.animalState;

                // load leader state
                spawnObject.leader.position = res.leaderPosition;
                spawnObject.leader.rotation = res.leaderRotation;
                spawnObject.SetActiveCollar(true);
                PlayerStats.instance.ChooseTamedBeast(spawnObject);
                PlayerStats.instance.BeastHunger.CurrentValue = res.beastHungerLevel;
            }
        }
    }

    public void GetMap()
    {
        // Empties the current list before it is replaced by the file contents.
        segments.Clear();
        // Reads the map from persistent data first; when that yields nothing, the fallback below
        // is used.
        segments = XmlSerial.ReadXml<List<WorldSegment>>(Application.persistentDataPath + "/_globalMap.xml") ?? new List<WorldSegment>();
        if (segments == null || segments.Count == 0)
        {
            Debug.Log("Checking streamingAssetsPath _globalMap.xml");

            // The streaming assets copy is read in a coroutine, so segments stays empty until the
            // callback assigns it; WaitButton waits on segments.Count for this reason.
            StartCoroutine(Base.GetFileInStreamingAssets(Application.streamingAssetsPath + "/_globalMap.xml",
                delegate(string data)
                {
                    Debug.Log("Checking streamingAssetsPath True");
                    segments = XmlSerial.GetObjectFromXML<List<WorldSegment>>(data);
                }));
        }
    }

    private void PlayerUpdate()
    {
        if (player == null)
        {
            return;
        }

        // Only horizontal movement counts. Example: oldPos (100, 0, 0) and player at (250, 10, 0)
        // give 150, which is more than 1 × 100, so the world changes, but only when newCubes is 0
        // and no scene is still queued.
        if (Vector3.Distance(GetProectedPosition(player.position), oldPos) > changeStep * segmentScale &&
            newCubes == 0 &&
            ToLoadScenes.Count == 0)
        {
            ChangeWorld();
        }

        // Unloading and timer updates run on every player update, whether or not the world moved.
        UnloadScenes();

        UpdateEnvironmentItems();
    }

    private void UnloadScenes()
    {
        // Walks backwards so that removing entries does not skip any; each entry is dropped
        // whether or not its scene was loaded.
        for (int i = scenesToRemove.Count - 1; i >= 0; i--)
        {
            if (UnityEngine.SceneManagement.SceneManager.GetSceneByName(scenesToRemove[i]).isLoaded)
            {
                UnityEngine.SceneManagement.SceneManager.UnloadScene(scenesToRemove[i]);
            }

            scenesToRemove.Remove(scenesToRemove[i]);
        }
    }

    void OnLevelLoaded()
    {
        // Freezes the player before scene loading starts; the player is released again by
        // SceneLoaded, AddScene or WaitButton.
        SetKinematicPlayer(true);
        StartCoroutine(WaitButton());
    }

    /// <summary>
    /// Maps an element type to its List&lt;T&gt;, stored as object; each type has at most one list.
    /// </summary>
    private Dictionary<Type, object> _chachedTables = new Dictionary<Type, object>();
    public Dictionary<Type, object> ChachedTables
    {
        get { return _chachedTables; }
        set { _chachedTables = value; }
    }

    public List<T> GetTableLocal<T>() where T : new()
    {
        // A missing key yields the default pair, whose Value is null, so an empty list is added
        // and looked up again. The same list instance is returned each time, so callers change the
        // cached table in place.
        var getDict = ChachedTables.FirstOrDefault(x => x.Key == typeof(T));
        if (getDict.Value == null)
        {
            ChachedTables.Add(typeof(T), new List<T>());
            getDict = ChachedTables.FirstOrDefault(x => x.Key == typeof(T));
        }

        return getDict.Value as List<T>;
    }

    public void InsertOrReplaceCache<T>(List<T> newTable) where T : new()
    {
        // Callers pass the list they got from GetTableLocal, so in practice this stores the same
        // instance again under its type.
        var val = ChachedTables.FirstOrDefault(x => x.Key == typeof(T));
        if (val.Value == null)
        {
            ChachedTables.Add(typeof(T), newTable);
        }
        else
        {
            ChachedTables[typeof(T)] = newTable;
        }
    }

    // Перезаписывает или добавлят новый элемент в таблице
    public void UpdateItem(int id, RangedFloatValue health)
    {
        // Entries are matched by UniqueID; the health object is stored as passed in.
        List<EnvironmentItem> db = GetTableLocal<EnvironmentItem>();
        EnvironmentItem item = db.FirstOrDefault(x => x.UniqueID == id);

        if (item == null)
        {
            item = new EnvironmentItem()
            {
                UniqueID = id, 
                SavedHealth = health,
            };

            db.Add(item);
        }
        else
        {
            item.SavedHealth = health;
        }
        
        InsertOrReplaceCache(db);
    }

    // Удаляет элемент из таблицы
    public void RemoveItem(int id)
    {
        // Does nothing when the id is not in the damaged table.
        List<EnvironmentItem> db = GetTableLocal<EnvironmentItem>();
        EnvironmentItem item = db.FirstOrDefault(x => x.UniqueID == id);
        if (item == null)
        {
            return;
        }
        
        db.Remove(item);
        InsertOrReplaceCache(db);
    }
    

    // Добавляет элемент в таблицу с информацией для объектов null TYPE и ROCK
    public void AddDeactivated(int id, Transform transf, float timer)
    {
        // Drops any damaged-health entry first, so a deactivated id is not also saved with its
        // health.
        RemoveItem(id);

        List<EnvironmentItemDeactivated> db = GetTableLocal<EnvironmentItemDeactivated>();
        EnvironmentItemDeactivated item = db.FirstOrDefault(x => x.UniqueID == id);

        // An existing entry keeps its original timer; calling again does not restart the
        // countdown.
        if (item != null)
        {
            return;
        }

        item = new EnvironmentItemDeactivated()
        {
            UniqueID = id, 
            SpawnTimer = timer,
            Element = transf
        };

        db.Add(item);

        InsertOrReplaceCache(db);
    }

    // Удаляет элемент из таблицы
    public void RemoveDeactivated(int id)
    {
        List<EnvironmentItemDeactivated> db = GetTableLocal<EnvironmentItemDeactivated>();
        EnvironmentItemDeactivated item = db.FirstOrDefault(x => x.UniqueID == id);
        if (item == null)
        {
            return;
        }
        
        db.Remove(item);
        InsertOrReplaceCache(db);
    }

    // Проверяет уничтожен ли ENV.item или нет.
    public bool CheckDeactivated(int id)
    {
        List<EnvironmentItemDeactivated> db = GetTableLocal<EnvironmentItemDeactivated>();
        // Only entries whose timer is still above zero count; entries at zero or below are removed
        // by the next update.
        EnvironmentItemDeactivated item = db.FirstOrDefault(x => x.UniqueID == id && x.SpawnTimer > 0);

        return !(item == null);
    }

    private void UpdateDeactivatedItems()
    {
        List<int> keysToRemove = new List<int>();
        List<EnvironmentItemDeactivated> db = GetTableLocal<EnvironmentItemDeactivated>();
        List<EnvironmentItemSource> recoveryItems = new List<EnvironmentItemSource>();
        foreach (EnvironmentItemDeactivated pair in db)
        {
            // Counts down by frame time. Example: 0.05 with frames of 0.02 goes to 0.03, 0.01,
            // then -0.01, and the element is reactivated on the third frame.
            pair.SpawnTimer -= Time.deltaTime;
            if (pair.SpawnTimer <= 0)
            {
                pair.Element.gameObject.SetActive(true);
                // Looks for the source on the element itself and falls back to its parent.
                EnvironmentItemSource source = pair.Element.GetComponent<EnvironmentItemSource>() ?
                                               pair.Element.GetComponent<EnvironmentItemSource>() :
                                               pair.Element.parent.GetComponent<EnvironmentItemSource>();
                recoveryItems.Add(source);
                keysToRemove.Add(pair.UniqueID);
            }
        }
        // Ids are collected during the loop and removed afterwards, because changing a List<T>
        // inside its own foreach throws.
        db.RemoveAll(x => keysToRemove.Contains(x.UniqueID));
        InsertOrReplaceCache(db);

        // Sources are refreshed only after the table is updated, so a CheckDeactivated call made
        // from them no longer finds the restored id.
        foreach (EnvironmentItemSource item in recoveryItems)
        {
            item.UpdateValues();
            item.UpdateNest(true);
        }
    }

    // Перезаписывает или добавлят новый элемент в таблице
    public void AddDestroyed(int id, string name, Transform transf, float timer, GameItems.DamageType type)
    {
        // Animal and Construction items, the default exception types, are never recorded as
        // destroyed.
        if (ExceptionTypes.Contains(type))
        {
            return;
        }
        // Drops any damaged-health entry so the id is kept in one table only.
        RemoveItem(id);

        List<EnvironmentItemDestroyed> db = GetTableLocal<EnvironmentItemDestroyed>();
        EnvironmentItemDestroyed item = db.FirstOrDefault(x => x.UniqueID == id);

        // An existing entry wins and its timer is left unchanged.
        if (item != null)
        {
            return;
        }

        // Position, rotation and scale are read from the transform at call time; these are value
        // types, so later moves of the transform do not change the entry.
        item = new EnvironmentItemDestroyed()
        {
            UniqueID = id, 
            Position = transf.position,
            Rotation = transf.rotation,
            PrefabName = name,
            Scale = transf.localScale,
            SpawnTimer = timer
        };

        db.Add(item);

        InsertOrReplaceCache(db);

    }

    // Удаляет элемент из таблицы
    public void RemoveDestroyed(int id)
    {
        List<EnvironmentItemDestroyed> db = GetTableLocal<EnvironmentItemDestroyed>();
        EnvironmentItemDestroyed item = db.FirstOrDefault(x => x.UniqueID == id);
        if (item == null)
        {
            return;
        }
        db.Remove(item);

        InsertOrReplaceCache(db);
    }

    public void ChangeDestroyed(int id, float timer)
    {
        // Does nothing unless the destroyed table already holds this id.
        List<EnvironmentItemDestroyed> db = GetTableLocal<EnvironmentItemDestroyed>();
        EnvironmentItemDestroyed item = db.FirstOrDefault(x => x.UniqueID == id);
        if (item == null)
        {
            return;
        }
        // newItem is the same object as item; removing and re-adding it only moves it to the end
        // of the list with the new timer.
        EnvironmentItemDestroyed newItem = item;
        newItem.SpawnTimer = timer;

        db.RemoveAll(x => x.UniqueID == id);
        db.Add(newItem);
        
        InsertOrReplaceCache(db);
    }

    private void UpdateEnvironmentItems()
    {
        // Deactivated items are handled first, then destroyed items are counted down and
        // respawned.
        UpdateDeactivatedItems();

        List<int> keysToRemove = new List<int>();
        List<EnvironmentItemDestroyed> db = GetTableLocal<EnvironmentItemDestroyed>();
        foreach (EnvironmentItemDestroyed pair in db)
        {
            pair.SpawnTimer -= Time.deltaTime;
            if (pair.SpawnTimer <= 0)
            {
                // The id is queued for removal before the prefab lookup, so an entry whose prefab
                // name is not found is dropped without a respawn.
                keysToRemove.Add(pair.UniqueID);
                
                // Create new object
                GameObject prefab = EnvironmentManager.Instance.GetEnvironmentObject(pair.PrefabName);
                if (prefab == null)
                {
                    continue;
                }
                GameObject newObject = null;
                newObject = SmartPool.Instance.Spawn(prefab, pair.Position, pair.Rotation);
                if (newObject != null)
                {
                    // Reuses the spawned object's source or adds one, then restores the saved id
                    // and scale so later saves and loads match the same entry.
                    EnvironmentItemSource source = newObject.GetComponent<EnvironmentItemSource>() ?
                                                   newObject.GetComponent<EnvironmentItemSource>() :
                                                   newObject.AddComponent<EnvironmentItemSource>();
                    source.UniqueId = pair.UniqueID;
                    source.transform.localScale = pair.Scale;
                    source.UpdateValues();
                }
            }
        }
        db.RemoveAll(x => keysToRemove.Contains(x.UniqueID));
        InsertOrReplaceCache(db);
    }

    private void OnSaveLevel(int saveID)
    {
        // Read Environment schema data and save in to SaveController
        List<EnvironmentItemStorage> items = new List<EnvironmentItemStorage>();

        // Flattens the three tables into one list: damaged items carry SavedHealth, deactivated
        // items DeactivateInfo, destroyed items DestroyedInfo. LoadEnvironment tells them apart by
        // which part is set.
        foreach (var d in GetTableLocal<EnvironmentItem>())
        {
            EnvironmentItemStorage it = new EnvironmentItemStorage() {id = d.UniqueID, SavedHealth = d.SavedHealth};
            items.Add(it);
        }

        foreach (var d in GetTableLocal<EnvironmentItemDeactivated>())
        {

            DeactivatedEnvironmentInfo deactivateInfo = new DeactivatedEnvironmentInfo()
            {
                SpawnTimer = d.SpawnTimer
            };

            EnvironmentItemStorage it = new EnvironmentItemStorage()
            {
                id = d.UniqueID, 
                DeactivateInfo = deactivateInfo
            };

            items.Add(it);
        }

        foreach (var d in GetTableLocal<EnvironmentItemDestroyed>())
        {
            // Only the timer and scale of a destroyed item go into the stored record.
            DestroyedEnvironmentInfo destroyInfo = new DestroyedEnvironmentInfo()
            {
                SpawnTimer = d.SpawnTimer,
                Scale = d.Scale
            };
            EnvironmentItemStorage it = new EnvironmentItemStorage()
            {
                id = d.UniqueID,
                DestroyedInfo = destroyInfo
            };

            items.Add(it);

        }

        string gamestateToXml = XmlSerial.GetXML(items);
        // Stored per save slot under ENVIRONMENT_ITEMS_KEY, the key LoadEnvironment reads.
        SaveController.instance.WriteKey(ENVIRONMENT_ITEMS_KEY, gamestateToXml, saveID);

    }

    private const string ENVIRONMENT_ITEMS_KEY = "ENVIRONMENT_DATA";

    private void LoadEnvironment()
    {
        string resValue = SaveController.GetKey<string>(ENVIRONMENT_ITEMS_KEY, MySingleton.saveID);

        if (string.IsNullOrEmpty(resValue))
        {
            Debug.Log("empty str");
            return;
        }

        List<EnvironmentItemStorage> res = XmlSerial.GetObjectFromXML<List<EnvironmentItemStorage>>(resValue);

        if (res != null)
        {
            EnvironmentItemSource[] envObjects = FindObjectsOfType(typeof(EnvironmentItemSource)) as EnvironmentItemSource[];
            if (envObjects != null)
            {
                foreach (EnvironmentItemSource envObject in envObjects)
                {
                    // Exception types are skipped, matching AddDestroyed, which never records
                    // them.
                    if (ExceptionTypes.Contains(envObject.objectType))
                    {
                        continue;
                    }

                    // Matches a scene object to its saved record by id; the first record with that
                    // id is used.
                    EnvironmentItemStorage item = res.Find(x => x.id == envObject.UniqueId);
                    if (item == null)
                    {
                        continue;
                    }

                    if (item.DestroyedInfo != null)
                    {
                        // Pickup types, Null by default, are returned through their core; all
                        // others are destroyed, and the saved timer is then applied to their
                        // destroyed entry.
                        if (PickupAbleTypes.Contains(envObject.objectType))
                        {
                            envObject.core.Despawn();
                        }
                        else
                        {
                            envObject.Destroy();
                        }
                        ChangeDestroyed(item.id, item.DestroyedInfo.SpawnTimer);
                    }
                    else if (item.DeactivateInfo != null)
                    {
                        envObject.DeactivateItem(null, item.DeactivateInfo.SpawnTimer);
                    }
                    else
                    {
                        // Restores saved health, and only items below maximum are put back in the
                        // damaged table. Example: 40 of 100 is re-added so the next save keeps it,
                        // while 100 of 100 is not.
                        envObject.LoadedHealth = item.SavedHealth;
                        envObject.Health = item.SavedHealth;

                        if (envObject.Health.CurrentValue < envObject.Health.MaxValue)
                        {
                            UpdateItem(envObject.UniqueId, envObject.Health);
                        }
                    }
                }
            }
        }
    }


    private List<GameItems.DamageType> _exceptionTypes = new List<GameItems.DamageType>() { GameItems.DamageType.Animal, GameItems.DamageType.Construction};

    public List<GameItems.DamageType> ExceptionTypes
    {
        get { return _exceptionTypes; }
        set { _exceptionTypes = value; }
    }

    private List<GameItems.DamageType> _pickupAbleTypes = new List<GameItems.DamageType>() { GameItems.DamageType.Null };

    public List<GameItems.DamageType> PickupAbleTypes
    {
        get { return _pickupAbleTypes; }
        set { _pickupAbleTypes = value; }
    }

    private List<GameItems.DamageType> _deactTypes = new List<GameItems.DamageType>() { GameItems.DamageType.Rock, GameItems.DamageType.Tree, GameItems.DamageType.Nest };

    public List<GameItems.DamageType> DeactTypes
    {
        get { return _deactTypes; }
        set { _deactTypes = value; }
    }

    IEnumerator WaitButton()
    {
        // Waits for ContentManager and for the segment map, which may still be coming from
        // streaming assets.
        while (!ContentManager.Instance)
            yield return null;

        while (segments.Count == 0)
            yield return null;

        Transform playerTransform = PlayerStats.instance.transform;
        oldPos = GetProectedPosition(playerTransform.position);

        // Находим сцены для загрузки
        WorldSegment[] ws = FindScenesToLoad(oldPos);
        if (ws.Length > 0)
        {
            // Runs AddScene inside this coroutine. The player stays frozen until the queue
            // empties; when nothing is in range, the player is released straight away.
            yield return AddScene(ws);
        }
        else
        {
            SetKinematicPlayer(false);
        }


        // Set only at the end, so PlayerUpdate and ChangeWorld cannot start while the first
        // segments load.
        player = playerTransform;
    }

    /// <summary>
    /// True while the character controller is disabled; SceneLoaded checks it before releasing the
    /// player.
    /// </summary>
    protected bool setKinematic;

    private void SetKinematicPlayer(bool state)
    {
        setKinematic = state;
        // Freezing disables the character controller, and releasing it enables the controller
        // again and unloads "loadingScene".
        PlayerAnimator.Instance.charMain.charContr.enabled = !state;

        if (!state)
        {
            UnityEngine.SceneManagement.SceneManager.UnloadScene("loadingScene"); // Hard fix.
        }
    }

    WorldSegment[] FindScenesToLoad(Vector3 oldPos)
    {

        foreach (var t in segments)
        {
            // Segment centre is root × scale plus half its size on x and z. Example: root (2, 0,
            // 3), x 1, scale 100 gives (200, 0, 300) + (50, 0, 50) = (250, 0, 350). The segment
            // loads when it is within visibilityRadius + x × scale, here 250 + 100 = 350.
            Vector3 pos = t.root * segmentScale + (Vector3.one - Vector3.up) * t.x * segmentScale / 2;
            Debug.Log(pos);
            if (Vector3.Distance(oldPos, pos) > visibilityRadius + t.x * segmentScale)
            {
                continue;
            }

            WorldSegment world = t;
            // WorldSegment is compared with null elsewhere, so it is a reference type; lowercasing
            // here changes the segment object held in segments as well.
            world.bundleName = world.bundleName.ToLower();
            ToLoadScenes.Add(world);
        }

        Debug.Log(ToLoadScenes.Count + "FOUND ISLADS TO LOAD");

        // Returns the whole queue, including any entries that were already in it.
        return ToLoadScenes.ToArray();
    }

    void ChangeWorld()
    {
        scenesToRemove.Clear();
        oldPos = GetProectedPosition(player.position);
        // From here on, range checks use 200 no matter what the inspector value was.
        visibilityRadius = 200;
        foreach (var t in segments)
        {
            Vector3 pos = t.root * segmentScale + (Vector3.one - Vector3.up) * t.x * segmentScale / 2;
            Debug.Log(pos);
            // In-range segments whose scene is not loaded yet are queued; out-of-range ones either
            // lose their fog objects or are queued for unload.
            if (Vector3.Distance(oldPos, pos) < visibilityRadius + t.x * segmentScale)
            {
                if (!UnityEngine.SceneManagement.SceneManager.GetSceneByName(t.sceneName).isLoaded)
                {
                    ToLoadScenes.Add(t);
                }
            }
            else
            {
                var key = fogs.Keys.FirstOrDefault(x => x.sceneName == t.sceneName);
                if (key != null)
                {
                    GameObject[] segmentFogs = fogs[key];
                    foreach (var o in segmentFogs)
                    {
                        Destroy(o);
                    }

                    fogs.Remove(key);
                }
                else
                    scenesToRemove.Add(t.sceneName);
            }
        }

        // Loads from a copy of the queue, because AddScene and SceneLoaded remove entries from
        // ToLoadScenes while it runs.
        StartCoroutine(AddScene(ToLoadScenes.ToArray()));
    }

    Vector3 GetProectedPosition(Vector3 vector)
    {
        // Sets height to 0 so every distance in this class is measured on the horizontal plane.
        Vector3 tPos = vector;
        tPos.y = 0;
        return tPos;
    }

    /// <summary>
    /// Scene names the player declined in the dialog; AddScene skips them and removes them from the
    /// queue.
    /// </summary>
    public List<string> notLoadBundles = new List<string>();

	/// <summary>
	/// Segments waiting to load. Entries are removed by SceneLoaded, by AddScene when a scene is
	/// already loaded or declined, and their count decides when the player is released.
	/// </summary>
	public List<WorldSegment> ToLoadScenes = new List<WorldSegment>();



    IEnumerator AddScene(WorldSegment[] scenesToLoad)
    {

		AssetBundleManager.DebugLoadedBundles ();
        foreach (WorldSegment scene in scenesToLoad)
        {

            // The player is asked only for a non-bundle scene that is neither loaded nor loading,
            // has not been declined and has no PlayerPrefs key with its name.
            if (!scene.isBundle
                && !AssetBundleManager.IsBundleLoaded(scene.sceneName)
                && !AssetBundleManager.IsBundleLoading(scene.sceneName)
                && !notLoadBundles.Contains(scene.sceneName)
                && !PlayerPrefs.HasKey(scene.sceneName))
            {
                
                yield return ShowMessage(scene.sceneName);

            }

            // Checked again after the dialog, because declining adds the name to notLoadBundles.
            if (!notLoadBundles.Contains(scene.sceneName))
            {
                while (!ContentManager.Instance)
                    yield return null;

                if (UnityEngine.SceneManagement.SceneManager.GetSceneByName(scene.sceneName).isLoaded)
                {
                    ToLoadScenes.Remove(scene);
                    if (ToLoadScenes.Count == 0)
                        SetKinematicPlayer(false);
                    continue;
                }

                // Non-bundle scenes load through ContentManager and are awaited; isBundle scenes
                // start with SceneManager.LoadSceneAsync and are not awaited, so the next scene
                // begins at once.
                if (!scene.isBundle)
                {
					Debug.LogWarning (" ContentManager LoadSceneAnync");
                    yield return ContentManager.Instance.LoadSceneAnync(scene.bundleName, scene.sceneName,
                        UnityEngine.SceneManagement.LoadSceneMode.Additive, null);
                }
                else
                {
                    UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(scene.sceneName,
                        UnityEngine.SceneManagement.LoadSceneMode.Additive);
                }
            }
            else
            {
                if (ToLoadScenes.Contains(scene))
                {
                    ToLoadScenes.Remove(scene);
                }
                if (ToLoadScenes.Count == 0)
                {
                    SetKinematicPlayer(false);
                }

            }
        }
    }

    bool reciveMarker;

    /// <summary>
    /// Either button sets the marker; the load argument is only logged, and declining is recorded
    /// in notLoadBundles by the cancel callback.
    /// </summary>
    void ReciveMessage(bool load)
    {
		Debug.LogWarning ("ReciveMessage " + load);
        reciveMarker = true;
    }

    IEnumerator ShowMessage(string bundleName)
    {
		Debug.LogWarning ("ShowMessage");
		// Shows the loading indicator titled with the name, which AddScene passes as the scene
		// name.
		ContentManager.Instance.indicatior.SetCanvas (true);
        ContentManager.Instance.indicatior.SetTitle(bundleName);
        while (!ErrorDialog.Instance)
            yield return null;

        string text = Localization.GetError("Congratulations! You have found new island. Do you want to load it?");
        // OK sends an analytics event and closes the dialog. Cancel also hides the indicator and
        // adds the name to notLoadBundles before closing.
        ErrorDialog.Instance.SetError(text,
            delegate
            {
                MySingleton.Instance.Analytics.SendEvent("Interface", "Load Island okButton", "LoadingIslands", 1);
                ReciveMessage(true);
                ErrorDialog.Instance.SetActive(false);
            },
            delegate
            {
                MySingleton.Instance.Analytics.SendEvent("Interface", "Load Island canselButton", "LoadingIslands", 1);

                ReciveMessage(false);
				ContentManager.Instance.indicatior.SetCanvas (false);
                notLoadBundles.Add(bundleName);
                ErrorDialog.Instance.SetActive(false);
            });


        // Waits for either button; resetting the marker afterwards makes the next prompt wait for
        // a new answer.
        while (!reciveMarker)
            yield return null;

        reciveMarker = false;
    }
}
