/*
 * Lets the player preview an inventory item in the world and then place it. Place or TurnOn takes
 * a pooled instance and caches its PlaceItem data, its collider size and centre offset, and
 * optionally its bottom corners, then starts the Placing coroutine. Each frame that coroutine
 * either snaps the preview to a combine point found by CheckCombines or sets it on the highest
 * surface under the camera ray, then recolours it through IsHightDifference. AcceptPlaceItem runs
 * the enabled checks in order and commits the item, reusing the matrix fields last written by
 * CheckCombines. TurnOff stops the coroutine and despawns the preview.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevToDev;
using GameEvents;
using Save;
using UnityEngine;
using Zenject;

public class PlacingItemSystem : MonoBehaviour
{
    /// <summary>
    /// Scales the collider size for the collision box, e.g. a 2×1×2 collider gives half-extents of
    /// 0.8×0.4×0.8.
    /// </summary>
    private const float ITEM_SIZE_CORRECTOR = 0.8f;
    private const int BOUND_BOX_CORNER_AMOUNT = 4;
    /// <summary>
    /// Reusable buffer for BoxCastNonAlloc; at most 20 hits are stored and any further hits are
    /// dropped.
    /// </summary>
    private RaycastHit[] _hits = new RaycastHit[20];

    [Inject] private PlayerSignal _constructionSignal;

    public static PlacingItemSystem Instance;
    public bool isDebug;
    public UnityEngine.UI.Image itemIcon;
    public UnityEngine.UI.Text itemText;
    public bool isCombinable;
    public bool combined;
    private GameObject _placingItem;

    /// <summary>
    /// Range of every camera ray cast in this class.
    /// </summary>
    private readonly float MaxLegth = 15f;
    private GameItems.PlaceItem _placeData;
    /// <summary>
    /// Both _itemSize and _itemPos are measured in TurnOn with the item's rotation set to zero.
    /// _itemPos is the offset of the collider centre from the pivot, and the checks rotate it by
    /// the current rotation.
    /// </summary>
    private Vector3 _itemSize;
    private Vector3 _itemPos;
    /// <summary>
    /// A non-null value marks an active placing session; TurnOff does nothing while it is null.
    /// </summary>
    private IEnumerator _placing;
    /// <summary>
    /// Built only when CheckHeightByCorners is set; CheckHeightDifferenceByCorners reads it.
    /// </summary>
    private Vector3[] _boundBoxCorners = null;
    private MeshRenderer _meshRend;
    /// <summary>
    /// _goodColor is the renderer's own material and _badColor is a copy of it that uses badShader.
    /// </summary>
    private Material _goodColor;
    private Material _badColor;
    public Shader badShader;

    /// <summary>
    /// Inventory ID that AcceptPlaceItem removes from the inventory.
    /// </summary>
    private int _placingItemID;
    /// <summary>
    /// hitedMatrixId, rootPlaceItem and deltaMatrix are written by CheckCombines and read by
    /// AcceptPlaceItem for matrix parts.
    /// </summary>
    private int hitedMatrixId;
    private GameItems.PlaceItem rootPlaceItem;
    private Vector2 deltaMatrix;


    public GameObject PlacingItem
    {
        get { return _placingItem; }
        set { _placingItem = value; }
    }

    void Awake()
    {
        Instance = this;
    }

    public void Place(int ID)
    {
        // Despawns any earlier preview before a new one is spawned.
        TurnOff(true);
        _placingItemID = ID;
        TurnOn(SmartPool.Instance.Spawn(ID, Vector3.zero, Quaternion.identity));
    }

    /// <summary>
    /// Может ли объект объединиться с другими объектами
    /// </summary>
    bool CheckCombines()
    {
        // Reset first, so a search that finds nothing leaves zero and null values behind.
        hitedMatrixId = 0;
        rootPlaceItem = null;
        deltaMatrix = Vector2.zero;
        // RaycastAll returns hits in no set order, so they are sorted and the nearest valid
        // combine point wins. Trigger colliders are included here.
        RaycastHit[] hits = Physics.RaycastAll(Camera.main.transform.position, Camera.main.transform.forward,
            MaxLegth).OrderBy(h => h.distance).ToArray();
        foreach (RaycastHit hit in hits)
        {
            GameItems.PlaceItem pi = hit.collider.GetComponent<GameItems.PlaceItem>();
            if (pi == null)
            {
                //try find pi in parent
                pi = hit.collider.GetComponentInParent<GameItems.PlaceItem>();
                if (pi == null)
                    continue;
            }
            //тут обязательно после проверки на null (потому что pi может быть null, что вызовит эксепшен)
            if (!_placeData.combineBuildName.Exists(x => x.ToString() == System.Enum.GetName(typeof(GameItems.CombinedPoints), pi.placingID)))
                continue;

            PlacingItem.transform.position = pi.transform.position;
            PlacingItem.transform.rotation = pi.transform.rotation * Quaternion.Euler(pi.deltaRotation);

            if (_placeData.RotateByNormal && pi.buildingType != GameItems.BuildingTypes.Trigger)
            {
                // If the item's forward is within 90° of the hit normal, it is turned 180° about
                // Y. At 30° it flips; at 120° it stays.
                float angle = Vector3.Angle(PlacingItem.transform.forward, hit.normal);
                
                if (angle < 90f)
                {
                    PlacingItem.transform.rotation *= Quaternion.Euler(Vector3.down * 180f);
                }
            }
            deltaMatrix = pi.pointDelta; //MATRIX
            // Matrix data comes from the first PlaceItem under the hit's root, which may not be
            // the point pi that was snapped to.
            rootPlaceItem = hit.transform.root.GetComponentInChildren<GameItems.PlaceItem>(); //MATRIX
            hitedMatrixId = rootPlaceItem.matrixId; //MATRIX
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Можно ли строить на этой поверхности
    /// </summary>
    private bool CheckPlacingSurface()
    {
        // The ray starts at the collider centre in world space and runs maxHeightDif down,
        // ignoring triggers and the preview. It returns false on the first hit whose building type
        // is in AcceptBuildingSurfaces, and AcceptPlaceItem rejects placement when it returns
        // true.
        var pos = PlacingItem.transform.position + PlacingItem.transform.rotation * _itemPos;
        RaycastHit[] hits = Physics.RaycastAll(pos, Vector3.down, _placeData.maxHeightDif, ~0, QueryTriggerInteraction.Ignore);
        foreach (var hit in hits)
        {
            if (hit.transform == PlacingItem.transform)
                continue;

            var pl = hit.transform.GetComponent<GameItems.PlaceItem>();
            if (pl != null && _placeData.AcceptBuildingSurfaces.Contains(pl.buildingType))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Может ли строим объект быть в этом месте
    /// </summary>
    private bool FindHit(int hitsAmount)
    {
        for (int i = 0; i < hitsAmount; ++i)
        {
            // Only the first hitsAmount entries are fresh; the rest of the buffer holds older
            // hits. Returns true, meaning blocked, when a hit PlaceItem has the same building type
            // or one of the exception types.
            if (_hits[i].collider == null || _hits[i].collider.transform == PlacingItem.transform)
                continue;

            var pl = _hits[i].collider.transform.GetComponent<GameItems.PlaceItem>();
            if (pl == null)
                continue;

            var type = pl.buildingType;
            if (type == _placeData.buildingType || _placeData.ExceptionBuildingTypes.Contains(type))
                return true;
        }

        return false;
    }
    
    /// <summary>
    /// Шкала можно ли строить
    /// </summary>
    bool CheckCollisions(Vector3 objectSize)
    {
        Vector3 pos = PlacingItem.transform.position + PlacingItem.transform.rotation * _itemPos;
        // With a distance of zero, only colliders that overlap the box at the item's current pose
        // are reported, triggers included.
        var hitAmount = Physics.BoxCastNonAlloc(pos, _itemSize * ITEM_SIZE_CORRECTOR / 2, Vector3.down, _hits, PlacingItem.transform.rotation, 0, ~0, QueryTriggerInteraction.Collide);
        return FindHit(hitAmount);
    }

    /// <summary>
    /// размещение объекта на слое ландшафта который опрелеляется через RayCast
    /// </summary>
    IEnumerator Placing(Vector3 objectSize)
    {
        Transform player = PlayerStats.instance.transform;
        // Waits one frame before the first update.
        yield return null;
        while (PlacingItem != null)
        {
            RaycastHit[] rayHits = Physics.RaycastAll(Camera.main.transform.position, Camera.main.transform.forward,
                MaxLegth, ~0, QueryTriggerInteraction.Ignore).OrderBy(h => h.distance).ToArray();

            // A combine snap takes priority; the surface-following branch runs only when no
            // combine point is hit.
            if (CheckCombines())
            {
            }
            else
            {
                // Only the nearest hit is used, because the loop always breaks after its first
                // pass.
                foreach (RaycastHit hit in rayHits)
                {
                    float maxHeigh = float.NegativeInfinity;
                    RaycastHit normalHit = new RaycastHit();
                    if (!_placeData.normalize)
                    {
                        // Casts the item's box down from 3 units above the hit, ignoring triggers
                        // and the player, and keeps the highest point. Hits at y 1.2 and 0.9 give
                        // an item height of 1.2. The normalize branch below uses a thin ray
                        // instead.
                        RaycastHit[] hits = Physics.BoxCastAll(hit.point + 3 * Vector3.up, objectSize / 2, Vector3.down);
                        foreach (RaycastHit boxHit in hits)
                        {
                            if (boxHit.collider.isTrigger)
                                continue;
                            if (boxHit.collider == PlayerStats.instance.GetComponent<Collider>())
                                continue;
                            if (boxHit.point.y > maxHeigh)
                                normalHit = boxHit;
                            maxHeigh = boxHit.point.y > maxHeigh ? boxHit.point.y : maxHeigh;
                        }
                    }
                    else
                    {
                        RaycastHit[] hits = Physics.RaycastAll(hit.point + 3 * Vector3.up, Vector3.down);
                        foreach (RaycastHit boxHit in hits)
                        {
                            if (boxHit.collider.isTrigger)
                                continue;
                            if (boxHit.collider == PlayerStats.instance.GetComponent<Collider>())
                                continue;
                            if (boxHit.point.y > maxHeigh)
                                normalHit = boxHit;
                            maxHeigh = boxHit.point.y > maxHeigh ? boxHit.point.y : maxHeigh;
                        }
                    }

                    PlacingItem.transform.position = new Vector3(hit.point.x, maxHeigh, hit.point.z);
                    // A normalized item first aligns its up axis with the surface normal and then
                    // applies the player's rotation. Other items simply copy the player's
                    // rotation.
                    if (_placeData.normalize)
                    {
                        PlacingItem.transform.up = normalHit.normal;
                        PlacingItem.transform.rotation *= player.rotation;
                    }
                    else
                    {
                        PlacingItem.transform.rotation = player.rotation;
                    }

                    break;
                }

                // May move the preview onto a cross-tag or layer-10 hit; the result is ignored
                // here.
                CheckWrongTag();

                // With no hit within range, the item is dropped from 100 units above a point 10
                // units ahead of the player. If that ray also misses, hit stays default and the
                // item goes to the world origin.
                if (rayHits.Length == 0)
                {
                    RaycastHit hit;
                    Physics.Raycast(
                        player.position + player.forward * 10 + Vector3.up * 100,
                        -Vector3.up,
                        out hit, 1000, ~0, QueryTriggerInteraction.Ignore);
                    PlacingItem.transform.position = hit.point;
                }
            }

            // Runs only to recolour the preview; its result is discarded here.
            IsHightDifference();

            yield return null;
        }

        Debug.Log("placingItem == null");
    }

    private bool CheckRayHits()
    {
        RaycastHit[] rayHits = Physics.RaycastAll(Camera.main.transform.position, Camera.main.transform.forward,
            MaxLegth, ~0, QueryTriggerInteraction.Ignore);

        return rayHits.Length > 0;
    }

    private bool CheckWrongTag()
    {
        // Without crossTags the check passes (false).
        if (_placeData.crossTags.Length == 0)
            return false;
        Vector3 terrPos = Vector3.one;
        bool isSkiped = false;
        // Triggers are included and the order is not sorted, so the last matching hit in the array
        // sets the position.
        RaycastHit[] rayHit = Physics.RaycastAll(Camera.main.transform.position, Camera.main.transform.forward, MaxLegth);
        foreach (var hit in rayHit)
        {
            if (hit.transform.tag == "Terrain")
            {
                terrPos = hit.point;
            }
            //проверка слоя и тэга. если не подходит - idem dalshe.
            if (hit.transform.gameObject.layer == 10 || _placeData.crossTags.Contains(hit.transform.tag))
            {
                isSkiped = true;
                PlacingItem.transform.position = hit.point;
                PlacingItem.transform.rotation = PlayerStats.instance.transform.rotation;
            }
        }

        // Returns true, meaning reject, when no tag or layer matched. Otherwise it rejects only if
        // the terrain hit lies above the item. With no Terrain hit, terrPos stays at (1,1,1), so
        // the item is compared with y = 1.
        if (!isSkiped)
        {
            return true;
        }
        else
        {
            return terrPos.y > PlacingItem.transform.position.y;
        }
    }

    private bool IsHightDifference()
    {
        // Returns true when the ground is too far below; it also sets the good or bad material as
        // a side effect.
        if (!_placeData.isCheckDif)
            return false;

        if (_placeData.CheckHeightByCorners)
            return CheckHeightDifferenceByCorners();

        Vector3 rayPosition = PlacingItem.transform.position + _placeData.rayOffSet;
        if (_meshRend)
            _meshRend.material = _goodColor;
        // Fails when a ray of length maxHeightDif along the item's down axis, from position plus
        // rayOffSet, hits nothing but the preview itself.
        if (!Physics.RaycastAll(rayPosition, -PlacingItem.transform.up, _placeData.maxHeightDif)
            .Any(minHit => minHit.transform != PlacingItem.transform))
        {
            if (_meshRend)
                _meshRend.material = _badColor;
            return true;
        }

        return false;
    }


    private bool CheckHeightDifferenceByCorners()
    {
        Vector3 rayPosition = PlacingItem.transform.position + PlacingItem.transform.rotation * _itemPos + _placeData.rayOffSet;
        if (_meshRend)
            _meshRend.material = _goodColor;
        for (int i = 0; i < _boundBoxCorners.Length; i++)
        {
            // Any corner with no ground within maxHeightDif makes the check fail. With
            // maxHeightDif 0.5, a corner 0.7 units above the ground fails. Unlike the single-ray
            // check, triggers are ignored here.
            if (!Physics.RaycastAll(rayPosition + PlacingItem.transform.rotation * _boundBoxCorners[i], Vector3.down, _placeData.maxHeightDif, -1, QueryTriggerInteraction.Ignore)
            .Any(minHit => minHit.transform != PlacingItem.transform))
            {
                {
                    if (_meshRend)
                        _meshRend.material = _badColor;
                    return true;
                }
            }
        }

        return false;
    }
   
    public void TurnOn(GameObject item)
    {
        PlacingItem = item;
        _placeData = item.GetComponent<GameItems.PlaceItem>();
        _placeData.Unplace();  //отключает коллижен
        combined = false;
        Collider placeItemCollider = item.GetComponent<Collider>() ??
                                     item.GetComponentInChildren<Collider>();
        if (placeItemCollider == null)
        {
            Debug.Log("Box collider not found");
        }

        // The rotation is zeroed for a moment so that bounds, which are world-axis aligned,
        // measure the item in its own frame; it is restored afterwards.
        var itemRotation = item.transform.rotation;
        item.transform.eulerAngles = Vector3.zero;

        _itemSize = placeItemCollider.bounds.size;
        _itemPos = placeItemCollider.bounds.center - item.transform.position;
        
        CreateBoundBoxCorners(placeItemCollider.bounds.min, placeItemCollider.bounds.max, placeItemCollider.bounds.center);

        item.transform.rotation = itemRotation;

        InterfaceController.Instance.LockAttack(true);
        InterfaceController.Instance.SetActivePanel(InterfaceController.GAME_CANVAS);
        if(_placeData.isCheckDif)
        {
            // Only a MeshRenderer on the root object is recoloured.
            _meshRend = PlacingItem.GetComponent<MeshRenderer>();

            if (_meshRend != null)
            {
                _goodColor = _meshRend.material;
                _badColor = new Material(_goodColor);
                _badColor.shader = badShader;
            }
        }

        // Stops any running coroutine so that only one placing loop moves the preview.
        if (_placing != null)
            StopCoroutine(_placing);
        _placing = Placing(_itemSize);
        StartCoroutine(_placing);
    }

    public void TurnOff(bool add = true)
    {
        if (_placing == null)
            return;

        InterfaceController.Instance.LockAttack(false);
        StopCoroutine(_placing);
        _placing = null;
        if (PlacingItem != null)
            SmartPool.Instance.Despawn(PlacingItem.gameObject);
        PlacingItem = null;

        // Puts back the original material on the renderer that was just returned to the pool.
        if (_placeData.isCheckDif)
        {
            if (_meshRend != null)
                _meshRend.material = _goodColor;
        }
    }

    public void AcceptPlaceItem()
    {
        // The checks run in order, and the first failure returns while the preview stays active.
        if(_placeData.isCheckDif)
        {
            if(IsHightDifference())
            {
                TipsController.instance.SetTip("Cant Place Here");
                return;
            }
        }
        if (_placeData.isCheckCollisions)
        {
            if (CheckCollisions(_itemSize))
            {
                TipsController.instance.SetTip("Cant Place Here");
                return;
            }
        }

        if(_placeData.requierCombine)
        {
            // Re-running CheckCombines here also refreshes the matrix fields used further down.
            if(!CheckCombines())
            {
                ErrorDialog.Instance.SetError(ErrorDialog.ErrorType.CantPlace);
                return;
            }
        }

        if (_placeData.crossTags.Length > 0)
        {
            if(CheckWrongTag())
            {
                TipsController.instance.SetTip("Cant Place Here");
                return;
            }
        }

        if (_placeData.CheckBuildingSurface)
        {
            if (CheckPlacingSurface())
            {
                TipsController.instance.SetTip("Cant Place Here");
                return;
            }
        }

        _placeData.Place(false);

        // Exactly one unit of the item chosen in Place is removed.
        InventoryDB.inventoryDB.RemoveItem(_placingItemID, 1);
        EventManager.Instance.RaiseOnItemPlaced(_placeData.items[0].id);
        _constructionSignal.Fire("PlaceItem", _placeData.items[0].id.ToString());
        var paramsContainer = new CustomEventParams();
        paramsContainer.AddParam("element", _placeData.items[0].id);
        paramsContainer.AddParam("level", PlayerStats.GetCurrentLevel());
        DevToDev.Analytics.CustomEvent("Start of house building", paramsContainer);
        // Matrix parts pass the data from the last CheckCombines to MatrixManager; other items are
        // added to the save list.
        if (_placeData.isMatrixPart)        //MATRIX
        {
            Debug.LogWarning("DELTA_" + deltaMatrix);
            MatrixManager.instance.NewElement(rootPlaceItem, _placeData, hitedMatrixId, deltaMatrix);
        }
        else
        {
            SaveController.instance.objects.Add(PlacingItem);
        }
        SoundSystem.instance.PlayOneshot(SoundSystem.instance.placeSound, MySingleton.Instance.masterVolume);

        // The count is read after the removal. While stock remains, a fresh instance is loaded
        // from Resources by name. TurnOn is called directly, without TurnOff, so the placed object
        // is not despawned; TurnOn restarts the coroutine.
        int count = InventoryDB.inventoryDB.GetRecord(_placeData.items[0].id).count;
        if (count >= 1)
        {
            PlacingItem = SmartPool.Instance.Spawn(Resources.Load("Items/" + GameItems.DB_Core.IdToName(_placeData.items[0].id)) as GameObject);
            TurnOn(PlacingItem);
            _placeData = PlacingItem.GetComponent<GameItems.PlaceItem>();            
        }
        else
        {
            // Cleared first, so TurnOff does not despawn the object that was just placed.
            PlacingItem = null;
            TurnOff(false);
        }
    }

    public void CancelPlaceItem()
    {
        TurnOff();
    }

    /// <summary>
    /// Rotates about X by the quaternion's euler X angle, converted from degrees to radians. At
    /// 90°, (0,1,0) becomes (0,0,-1).
    /// </summary>
    private static Vector3 RotateVector3_X(Vector3 vector, Quaternion rotation)
    {
        Vector3 result = Vector3.one;
        result.x = vector.x;
        result.y = vector.y * Mathf.Cos(rotation.eulerAngles.x / 180 * Mathf.PI) +
                   vector.z * Mathf.Sin(rotation.eulerAngles.x / 180 * Mathf.PI);
        result.z = -vector.y * Mathf.Sin(rotation.eulerAngles.x / 180 * Mathf.PI) +
                   vector.z * Mathf.Cos(rotation.eulerAngles.x / 180 * Mathf.PI);
        return result;
    }

    private void CreateBoundBoxCorners(Vector3 min, Vector3 max, Vector3 center)
    {
        if (!_placeData.CheckHeightByCorners)
            return;

        _boundBoxCorners = new Vector3[BOUND_BOX_CORNER_AMOUNT];
        // Four bottom-face corners relative to the centre. With min (-1,0,-1), max (1,2,1) and
        // centre (0,1,0), they are (-1,-1,-1), (1,-1,1), (1,-1,-1) and (-1,-1,1).
        _boundBoxCorners[0] = min - center;
        _boundBoxCorners[1] = new Vector3(max.x, min.y, max.z) - center;
        _boundBoxCorners[2] = new Vector3(max.x, min.y, min.z) - center;
        _boundBoxCorners[3] = new Vector3(min.x, min.y, max.z) - center;
    }
}
