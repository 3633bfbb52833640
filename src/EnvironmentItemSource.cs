/*
 * Models a harvestable world object such as a tree, rock, bush, nest or animal, with a health bar
 * that drops items as damage builds up and then hides for a respawn or is removed. Start calls
 * UpdateValues, which reads the base GameObject name, loads balance data through SetValues and
 * restores any health saved by the location manager. GetDamage is the main path: it scales the hit
 * by type, builds up drop points, lowers health, reports the change and pays out drops through
 * core. AddEfector then sinks rocks or fells trees, and Destroy either deactivates the object
 * through LocationManager_v2 with a type-based respawn time or records it as destroyed and removes
 * the GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GALMEZA;
using GALMEZA.Patterns;
using GALMEZA.Reusable;
using UnityEngine;
using AI;
using GameItems;

public class EnvironmentItemSource : EnvironmentObject
{
    public int SourceId;
    public string SourceName;

    public int UniqueId;

    /// <summary>
    /// Damage points that must build up in SummaryDMG for one drop; GetDamage subtracts it at most
    /// once per hit.
    /// </summary>
    public int DropPeriod = 20;
    public int DropsPerObj = 5; //Кол-во итемов за добычу одного ресурса    
    private const float TREE_TOP_HEIGHT_CORRECTOR = 0.25f;
    private const float TREE_TOP_RADIUS_CORRECTOR = 3.5f;
    // Время респауна ресурсов
    private const float RESPAWN_TIME = 3600;
    private const float RESPAWN_ROCK_TIME = 7200;
    private const float RESPAWN_BUSH_TIME = 1800;
    /// <summary>
    /// Vector3.zero means the rock's resting position has not been recorded yet; AddEfector stores
    /// it on the first call.
    /// </summary>
    private Vector3 startPosition = Vector3.zero;
    /// <summary>
    /// Depth a rock sinks below its start position once its health reaches zero.
    /// </summary>
    private float maxHigh = .5f;

    /// <summary>
    /// Health restored from saved data; while it is set, SetValues(Resource) uses it in place of
    /// full HP, and UpdateValues clears it afterwards.
    /// </summary>
    private RangedFloatValue _loadedHealth;
    /// <summary>
    /// Хелсбар загруженного объекта (сериализуется)
    /// </summary>
    public RangedFloatValue LoadedHealth { get { return _loadedHealth; } set { _loadedHealth = value; } }

    /// <summary>
    /// Damage carried over toward the next drop, counted after the type reduction but before
    /// GetReducedDamage.
    /// </summary>
    public float SummaryDMG;
    private MeshChange meshChangeScript;
    
    public EnvironmentItemSource(int SourceId, string SourceName, int HP, int DropPeriod, int DropsPerObj, DamageType objectType, float DamageReduce)
    {
        this.SourceId = SourceId;
        this.SourceName = SourceName;
        Health.SetValues(0, HP, HP);
        this.DropPeriod = DropPeriod;
        this.DropsPerObj = DropsPerObj;
        this.objectType = objectType;
        this.DamageReduce.CurrentValue = DamageReduce;
    }

    public EnvironmentItemSource()
    {
        SourceId = 0;
        SourceName = string.Empty;
        Health.SetValues(0, 0, 0);
        DropPeriod = 0;
        DropsPerObj = 0;
        DamageReduce.CurrentValue = 0;        
    }

    private void SetValues(int SourceId, string SourceName, int HP, int DropPeriod, int DropsPerObj, float DamageReduce)
    {
        this.SourceId = SourceId;
        this.SourceName = SourceName;
        Health.SetValues(0, HP, HP);
        this.DropPeriod = DropPeriod;
        this.DropsPerObj = DropsPerObj;
        this.DamageReduce.CurrentValue = DamageReduce;

        // Runs only when IsHitable is false and the location manager has not listed this id as
        // deactivated.
        if (!IsHitable && !CheckInDeactivated())
        core.Init(true);
    }

    private void SetValues(BalanceManager.Resource source)
    {
        if (source == null)
            return;

        this.SourceId = source.Id;
        this.SourceName = source.Name;
        // Without saved health the object starts at full HP from the balance table; with it, the
        // saved bar is used as it stands.
        if (LoadedHealth == null)
            Health.SetValues(0, source.HP, source.HP);
        else
            Health = LoadedHealth;
        this.DropPeriod = source.DropPeriod;
        this.DropsPerObj = source.DropsPerObj;
        this.objectType = source.Type.StringToEnum<DamageType>();
        this.DamageReduce.CurrentValue = source.DamageReduce;


        if(!IsHitable  && !CheckInDeactivated())
        core.Init(true);
    }

    private void SetValues(EnvironmentItemSource source)
    {
        if (source == null)
        return;
        
        this.SourceId = source.SourceId;
        this.SourceName = source.SourceName;
        // Health is reset to the source's maximum, not copied from its current value.
        this.Health.SetValues(0, source.Health.MaxValue, source.Health.MaxValue);
        this.DropPeriod = source.DropPeriod;
        this.DropsPerObj = source.DropsPerObj;
        this.objectType = source.objectType;
        this.DamageReduce = source.DamageReduce;

        if (!IsHitable && !CheckInDeactivated())
        core.Init(true);
    }

    /// <summary>
    /// Lets a balance-table row be used where an EnvironmentItemSource is expected; the Type string
    /// is parsed into DamageType.
    /// </summary>
    public static implicit operator EnvironmentItemSource(BalanceManager.Resource res)
    {
        return new EnvironmentItemSource(res.Id, res.Name, res.HP, res.DropPeriod, res.DropsPerObj, res.Type.StringToEnum<DamageType>(), res.DamageReduce);
    }

    /// <summary>
    /// Full damage when the attack type matches the object type; otherwise it is halved with
    /// integer division, so 15 gives 7 and 1 gives 0.
    /// </summary>
    public int ReduceDamage(int damage, DamageType damageType)
    {
        if (this.objectType == damageType)
            return damage;
        return damage / 2;
    }

    public void ApplyEffector()
    {
        // The MaxValue check skips objects that have no health set, such as those built by the
        // parameterless constructor.
        if (this.AddEfector() && Health.MaxValue != 0 && Health.CurrentValue <= 0)
            Destroy();
    }

    /// <summary> get damage and change ItemSource health </summary>
    public override void GetDamage(float damage, DamageType damageType = DamageType.Null, Transform sender = null, Vector3 hitPoint = new Vector3(), Collider hitCollider = null)
    {
        if (!IsHitable)
            return; // проверка на поломанный объект (еcли поломан, не получает дамаг)
        
        // Уменьшаем получаемый урон на число ApplyDamageReduce
        damage = ReduceDamage((int)damage, damageType);

        this.SummaryDMG += damage; // сумируем нанесенные игроком очки поражения

        // Снимаем са счет дебаффов урон
        damage = GetReducedDamage(damage);
        Health.CurrentValue -= damage; // уменьшаем хп в объекте при повреждении

        // The location manager is told of the new health only for types outside its exception
        // list, and only while the object is below full health.
        if (!LocationManager_v2.instance.ExceptionTypes.Contains(objectType)
            && Health.CurrentValue < Health.MaxValue)
            LocationManager_v2.instance.UpdateItem(UniqueId, Health);

        // With DropPeriod 20, SummaryDMG 15 and a 12-point hit, the total is 27, so one drop is
        // paid and 7 carries over; a 45-point hit still pays only one drop this call.
        if (SummaryDMG >= this.DropPeriod) // когда кол-во поражающих очков больше периода дропа
        {

            if (sender)
            {
                SmartAI enemyObj = sender.GetComponent<SmartAI>(); // провряем атакующий скрипт

                // Drops are paid only when the attacker is tagged Player or is a SmartAI whose
                // leader is; other hits still use up the period below.
                if (sender.gameObject.CompareTag("Player") || (enemyObj && enemyObj.leader.gameObject.CompareTag("Player"))) // если атакующий игрок, то выполняем действия
                {
                    // Checking the backing field keeps Init to the first time core is created
                    // along this path.
                    if (_core == null)
                    core.Init(Health.MaxValue == 0);

                    core.GetDrop(hitPoint, ItemSource.Null); // получаем за урон дроп материалов
                }
            }

            SummaryDMG -= this.DropPeriod; // вычисляем кол-во очков нужное для след дропа
        }

        // AddEfector runs on every hit so rocks sink gradually; it returns false for a felled
        // tree, which then skips this Destroy.
        if (AddEfector() && Health.MaxValue != 0 && Health.CurrentValue <= 0)
            Destroy();

        // MeshChange is looked up on each hit and receives the new health percentage.
        meshChangeScript = gameObject.GetComponent<MeshChange>();
        if (meshChangeScript)
            meshChangeScript.UpdateMesh(Health.Percents);
    }

    /// <summary>
    /// Acts only on a hittable object with no health left; an animal calls the destroy delegate
    /// five times in total, and any other type calls it once.
    /// </summary>
    public void GetExp(bool ishitable)
    {
        if (!ishitable)
            return;
        
        if (Health.CurrentValue > 0)
            return;

        Debug.Log((Health.CurrentValue > 0) + " GetEXP " + ishitable);

        if (objectType == DamageType.Animal)
        {
            for (int i = 0; i < 4; i++)
            {
                if (destroy != null)
                destroy();
            }
        }

        if (destroy != null)
            destroy();
    }

    private Rigidbody _rb;
    /// <summary>
    /// Gets the Rigidbody on first use and adds one if the object has none.
    /// </summary>
    private Rigidbody rb => _rb ?? (_rb = gameObject.GetComponent<Rigidbody>() ? gameObject.GetComponent<Rigidbody>() : gameObject.AddComponent<Rigidbody>());

    private CapsuleCollider _capsuleCollider;

    /// <summary>
    /// Searches this object and its children first; only when none is found does it add a new
    /// CapsuleCollider to this object.
    /// </summary>
    private CapsuleCollider capsuleCollider
    {
        get
        {
            if (_capsuleCollider != null)
                return _capsuleCollider;
            _capsuleCollider = GetComponentInChildren<CapsuleCollider>();
            if (_capsuleCollider != null)
                return _capsuleCollider;
            _capsuleCollider = gameObject.AddComponent<CapsuleCollider>();
            return _capsuleCollider;
        }
        set { _capsuleCollider = value; }
    }

    /// <summary>
    /// Turns the object into a falling physics body, then checks each frame for a tagged Terrain
    /// collider within radius 3 of a point one capsule height along its up axis, and returns it to
    /// SmartPool on the first contact.
    /// </summary>
    private IEnumerator CheckCollision()
    {
        rb.useGravity = true;
        rb.isKinematic = false;
        rb.angularDrag = 8;
        rb.mass = 20;
        
        while (true)
        {
            if (Physics.OverlapSphere(transform.position + transform.up * capsuleCollider.height, 3).Any(c => c.CompareTag("Terrain")))
            {
                SmartPool.Instance.Despawn(gameObject);
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Draws a sphere near the probe point, only after the capsule collider has been cached.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (_capsuleCollider)
        {
            Gizmos.DrawWireSphere(transform.position + transform.up * capsuleCollider.height, capsuleCollider.height/3);
        }
    }
    
    private float highDelta;
    /// <summary>
    /// Applies per-type visuals and returns whether the caller may go on to Destroy.
    /// </summary>
    private bool AddEfector()
    {
        switch (objectType)
        {
            case DamageType.Rock:
                if (startPosition == Vector3.zero)
                    startPosition = transform.position;
                
                // The sink depth is maxHigh minus maxHigh times Health.Percents: with Percents at
                // 0.4 the rock sits 0.5 - 0.2 = 0.3 below its start.
                highDelta = maxHigh * Health.Percents;
                transform.position = startPosition - transform.up * (maxHigh - highDelta);
                return true;

            case DamageType.Tree:
            {
                // A tree acts only once its health is gone; before that it returns true with no
                // change.
                if (Health.Percents <= 0)
                {
                    var reCombine = gameObject.GetComponent<ReCombine>();
                    if (reCombine != null)
                    {
                        // A ReCombine tree drops a physics copy of its top and hides the original
                        // top, while the trunk stays in place.
                        StartCoroutine(CheckCollisionForTreeTop(reCombine));
                    }
                    else
                    {
                        // Otherwise a prefab whose name equals SourceName is spawned tilted 5
                        // degrees about X, set to zero health and left to fall, and this tree is
                        // destroyed.
                        var obj = SmartPool.Instance.Spawn(
                            TreeManager.Instance.trees.FirstOrDefault(tree => tree.name == SourceName), 
                                transform.position,  transform.rotation  * Quaternion.Euler(5,0,0));
                        
                        if (obj != null)
                        {
                            var comp = obj.GetComponent<EnvironmentItemSource>();
                            comp.Health.CurrentValue = 0;
                            comp.StartCoroutine(comp.CheckCollision());
                        }
                        Destroy();
                    }
                    // False stops GetDamage and ApplyEffector from calling Destroy a second time.
                    return false;
                }
                
                return true;
            }
        }

        return true;
    }

    /// <summary>
    /// Builds a falling copy of the tree top and hides the original until its respawn time.
    /// </summary>
    private IEnumerator CheckCollisionForTreeTop(ReCombine reCombine)
    {
        reCombine.ReCombineTops();
        var treeTopGO = reCombine.treeTopGO;
        var topCopy = Instantiate(treeTopGO, treeTopGO.transform.position,
            treeTopGO.transform.rotation);
        var topCopyMeshes = topCopy.GetComponentsInChildren<MeshRenderer>();
        var topOriginalMeshes = treeTopGO.GetComponentsInChildren<MeshRenderer>();
        // Lightmap data is copied so the copy is lit like the original; renderers are paired by
        // index, so both hierarchies must list them in the same order.
        for (var i = 0; i < topCopyMeshes.Length; i++)
        {
            topCopyMeshes[i].lightmapIndex = topOriginalMeshes[i].lightmapIndex;
            topCopyMeshes[i].lightmapScaleOffset = topOriginalMeshes[i].lightmapScaleOffset;
        }

        var treeTopCapColl = topCopy.GetComponentInChildren<CapsuleCollider>();

        DeactivateItem(treeTopGO, RESPAWN_TIME);

        topCopy.GetComponent<Rigidbody>().isKinematic = false;

        while (true)
        {
            // The capsule runs along the top's up axis, scaled by this tree's Y scale; the cast
            // uses zero distance, so it is an overlap test with a radius widened by
            // TREE_TOP_RADIUS_CORRECTOR.
            var treeTopHeight = treeTopCapColl.transform.up.normalized * treeTopCapColl.height * this.gameObject.transform.localScale.y;

            var hits = Physics.CapsuleCastAll(topCopy.transform.position + treeTopHeight * TREE_TOP_HEIGHT_CORRECTOR,
                topCopy.transform.position + treeTopHeight, treeTopCapColl.radius * TREE_TOP_RADIUS_CORRECTOR, Vector3.down, 0);
            // чтоб сработало если terrain
            if (hits.Any(hit => hit.collider.CompareTag("Terrain")))
            {
                Destroy(topCopy);
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// For types the location manager deactivates, the object is hidden with its respawn time and
    /// the result is DeactivateItem's return value; otherwise it unregisters any workbench, records
    /// the destruction and removes the GameObject.
    /// </summary>
    public override bool Destroy()
    {
        //Если тип предмета в списке отключаемых, то не уничтожать (отключать)
        if (LocationManager_v2.instance.DeactTypes.Contains(objectType))
        {
            return DeactivateItem(transform.gameObject, GetRespawnTime());
        }

        var workBench = transform.GetComponent<GameWorkbench>();
        if (workBench != null)
            CraftManager.instance.RemoveWorkBench(workBench.WbStates);

        base.Destroy();
        DestroyedToLocationManager();
        Destroy(gameObject);
        return true;
    }

    public void DestroyedToLocationManager()
    {
        LocationManager_v2.instance.AddDestroyed(UniqueId, name.RemoveBracketsInText(), transform, GetRespawnTime(), objectType);
    }

    /// <summary>
    /// Rock 7200, bush 1800, any other type 3600.
    /// </summary>
    private float GetRespawnTime()
    {
        switch (objectType)
        {
            case DamageType.Rock:
                return RESPAWN_ROCK_TIME;
            case DamageType.Bush:
                return RESPAWN_BUSH_TIME;
        }

        return RESPAWN_TIME;
    }

    private bool CheckInDeactivated()
    {
        // False when no location manager exists.
        return LocationManager_v2.instance != null && LocationManager_v2.instance.CheckDeactivated(UniqueId);
    }

    public bool DeactivateItem(GameObject element, float respTime = RESPAWN_TIME)
    {
        // With no element given, the part to hide is chosen by type: the tree top for trees (the
        // whole tree without a ReCombine, as felling hid it), the object itself for nests and
        // rocks, otherwise nothing and false.
        element = element ?? FindDeactivateItem();
        if (element == null)
            return false;
        // The element is registered with the location manager before it is hidden;
        // UpdateNest(false) also turns off a nest's group.
        LocationManager_v2.instance.AddDeactivated(UniqueId, element.transform, respTime);
        UpdateNest(false);
        element.SetActive(false);
        return true;
    }

    public GameObject FindDeactivateItem()
    {
        switch (objectType)
        {
            case DamageType.Tree:
                return FindTreeTop();

            case DamageType.Nest:
                return transform.gameObject;

            case DamageType.Rock:
                return transform.gameObject;
        }

        return null;
    }

    public GameObject FindTreeTop()
    {
        var reCombine = gameObject.GetComponent<ReCombine>();
        // Without a ReCombine component the whole tree counts as the top.
        return reCombine == null ? gameObject : reCombine.treeTopGO;
    }

    [SerializeField] private DB_Core _core;
    /// <summary>
    /// Creates or fetches DB_Core on first access and fills its items from the balance drops for
    /// SourceName, so SourceName must be set before the first read.
    /// </summary>
    public DB_Core core
    {
        get
        {
            if (_core != null)
                return this._core;
            
            _core = GetComponent<DB_Core>() ? GetComponent<DB_Core>() : gameObject.AddComponent<DB_Core>();
            
            if (BalanceManager.GetItemRes(SourceName) != null)
            {
                _core.items = BalanceManager.Drops.getItems(BalanceManager.GetItemRes(SourceName).files.ToArray());
            }
            
            return _core;
        }
    }

    /// <summary>
    /// Animals skip loading; any other type loads its values and removes the CapsuleCollider on
    /// this object.
    /// </summary>
    public virtual void Start()
    {
        if (objectType != DamageType.Animal)
        {
            UpdateValues();

            var capsule = GetComponent<CapsuleCollider>();
            if (capsule)
                DestroyImmediate(capsule);
        }
    }

    [UnityEngine.ContextMenu("Init")]
    public void UpdateValues()
    {
        // Keeps the name before the first space and bracket, so "Pine (3)" and "Pine(Clone)" both
        // become "Pine".
        var name = gameObject.name.Split(' ')[0];
        name = name.Split('(')[0];
        
        SourceName = name;
        
        SetValues(BalanceManager.GetItemRes(SourceName));

        // An object the location manager lists as deactivated starts at zero health.
        if (CheckInDeactivated())
            Health.CurrentValue = 0;
        if (!IsHitable && !CheckInDeactivated())
            core.Init(true);

        // A nest loaded without saved health resets its parent SmartAIGroup, which must exist.
        if (objectType == DamageType.Nest && LoadedHealth == null)
        {
            var nest = transform.parent.GetComponent<SmartAIGroup>();
            nest.ResetNest();
        }

        // Cleared so that a later UpdateValues loads full HP.
        LoadedHealth = null;   
        
        meshChangeScript = gameObject.GetComponent<MeshChange>();
        if (meshChangeScript)
            meshChangeScript.UpdateMesh(Health.Percents);
        
    }

    [UnityEngine.ContextMenu("UpdateID")]
    public void UpdateID()
    {
        // Concatenates the type number with the instance ID: type 2 and ID 15342 give 215342, and
        // ID -15342 gives -215342; a number past int's range wraps around.
        var key = "" + (int) objectType;

        var idString = key + Mathf.Abs(transform.GetInstanceID());

        UniqueId = unchecked((int) long.Parse(idString)) * (transform.GetInstanceID() < 0 ? -1 : 1);
    }

    /// <summary>
    /// Only nests act, and only when the parent has a SmartAIGroup.
    /// </summary>
    public void UpdateNest(bool state)
    {
        if (objectType == DamageType.Nest)
        {
            var nest = transform.parent.GetComponent<SmartAIGroup>();
            if (nest)
            {
                nest.SetActiveNest(state);
            }    
        }
    }
}
