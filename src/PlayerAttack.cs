/*
 * Drives the player's attacks. A press of the attack button, or a call to OnClick, starts
 * SetAction. SetAction picks a coroutine by WeaponType: bow, torch, fishing rod, bucket, taming
 * rod, or melee for any other type. It runs that coroutine to its end and holds it in attack, so
 * presses made meanwhile are ignored. Most coroutines set the Animator's "Attack" bool and wait
 * for the "AttackMarker" curve to reach 0.5. They then find a target with GetHitted, apply damage
 * or taming, and wear the equipped item through EquipSystem. PlayerUpdate, raised by
 * PlayerStats.playerUpdate, blocks attacks during swipes and keeps the crosshair's target and
 * CanAttack state current.
 */
using System;
using System.Collections;
using System.Linq;
using AI;
using CnControls;
using GameEvents;
using GameItems;
using GALMEZA.Patterns;
using Rating;
using UnityEngine;
using Zenject;

[RequireComponent(typeof(AudioSource))]
public class PlayerAttack : MonoBehaviour
{
    #region vars

    /// <summary>
    /// Fixed wear applied by each taming blow in TameAttack, whatever disDurability holds.
    /// </summary>
    private const int TAMEROD_DISDURABILITY = 1; 
    /// <summary>
    /// Backing field for instance; Start assigns it, and the instance getter looks it up in the
    /// scene if it is still null.
    /// </summary>
    private static PlayerAttack _instance = null;

    [Header("Attack  Values")] public DamageType damageType;
    private WeaponType _weaponType;
    /// <summary>
    /// Added to baseDamage on every blow. In MeleeAttack and Torch it also gates particles, sounds,
    /// rating and the attack signal, which happen only when it is above zero.
    /// </summary>
    public int addDamage = 0;
    private Animator _anim;
    /// <summary>
    /// Static, so every PlayerAttack shares one base value; damage is baseDamage + addDamage, e.g.
    /// 1 + 4 = 5.
    /// </summary>
    public static int baseDamage = 1;
    public float attackRate = 0.5f;
    /// <summary>
    /// Reach of the hit sphere-cast in GetHitted, the bucket and fishing raycasts, and the
    /// crosshair cast in PlayerUpdate.
    /// </summary>
    public float attackRange = 3;
    /// <summary>
    /// Wear per use. MeleeAttack and Torch double it when the target's objectType differs from
    /// damageType, e.g. 2 becomes 4.
    /// </summary>
    public int disDurability = 2;
    /// <summary>
    /// Radius of the crosshair sphere-cast in PlayerUpdate. The cast length is attackRange minus
    /// this radius, so the sphere's far edge stays within attackRange.
    /// </summary>
    public float aimRaduis = 0.75f;
    /// <summary>
    /// Divisor in DisdurabilityFishingRod that turns the equipped item's durability into the attack
    /// button's durability value.
    /// </summary>
    public int durability = 300; // на сколько еще можно атаков    

    public Transform cameraTransform;
    [SerializeField] private Transform arrowBox;
    [Header("Attack Audio Controller")] public AudioClip[] HitTree;
    public AudioClip[] HitRock;
    public AudioClip[] BowShoot;
    public AudioSource _audioSource;
    private CharacterController _collider;
    /// <summary>
    /// Blocks a new Fishing run while a cast is out. FinishFishing clears it, and so does
    /// FishingDelay after five seconds on some failure paths.
    /// </summary>
    private bool isFishing;

    /// <summary>
    /// Injected by Zenject; fired after hits on EnvironmentItemSource targets.
    /// </summary>
    [Inject] AttackSignal _attackSignal;
    #endregion

    #region ArrowVars

    /// <summary>
    /// Parent that carries a nocked arrow until BowAttack releases it.
    /// </summary>
    public Transform arrowDot;
    public Vector3 arrowOffSetPos;
    public Vector3 arrowOffSetRot;
    private GameObject newArrow;
    /// <summary>
    /// While true, another BowAttack waits before nocking, so only one arrow sits on arrowDot at a
    /// time.
    /// </summary>
    private bool isArrow;
    /// <summary>
    /// Set at release; a BowAttack waiting for the release point holds while it is true.
    /// </summary>
    private bool isAttack;

    #endregion

    #region AttackVars

    public GameObject animalParticle;
    public GameObject treeParticle;
    public GameObject stoneParticle;

    #endregion

    #region burnVars

    /// <summary>
    /// Fire component of the equipped torch; Torch sets IsFire true and Burning turns it off.
    /// </summary>
    private SimpleGameFire _fire;
    /// <summary>
    /// Running Burning loop, or null; Torch starts a new loop only when this is null.
    /// </summary>
    private IEnumerator _burn;

    #endregion

    #region Attack Actions

    /// <summary>
    /// Raised at the start of every MeleeAttack, before the animation check, so it fires even for
    /// presses that are then dropped.
    /// </summary>
    public static event Action meleeAttack;
    /// <summary>
    /// Coroutine SetAction is running, or null; Attack starts nothing while it is set.
    /// </summary>
    private IEnumerator attack;

    #endregion

    #region Propeties

    public static PlayerAttack instance
    {
        get
        {
            // Falls back to a scene search when called before Start or before any OnClick has set
            // _instance, and caches the result.
            return _instance ?? (_instance = FindObjectOfType<PlayerAttack>());
        }
    }

    public WeaponType WeaponType {
        get
        {
            return _weaponType;
        }
        set
        {
            _weaponType = value;
        }
    }

    public Animator anim
    {
        get
        {
            // Looks on this object first, then on its children, and caches whichever it finds.
            if (_anim == null) _anim = GetComponent<Animator>();
            if (_anim == null) _anim = GetComponentInChildren<Animator>();
            return _anim;
        }
    }


    private CharacterController _Collider
    {
        // Cached CharacterController from the parents; PlayerUpdate skips it so the player never
        // targets itself.
        get { return _collider ?? (_collider = GetComponentInParent<CharacterController>()); }
        set { _collider = value; }
    }


    /// <summary>
    /// Refreshed from the Supply equip slot at each bow or fishing use; BowAttack also uses it to
    /// choose the arrow prefab.
    /// </summary>
    public int CurrentSupplyID { get; set; }

    #endregion

    #region service

    private void Start()
    {
        // Assigns the singleton used by OnClick, which checks _instance directly and does nothing
        // until this has run.
        _instance = this;
    }

    void OnEnable()
    {
        // Each subscription made here is removed in OnDisable, so a disabled player neither
        // attacks nor updates the crosshair.
        EventManager.Instance.onFinishFishing += FinishFishing;
        EventManager.Instance.onAttackStart += OnAttackStart;
        PlayerStats.playerUpdate += PlayerUpdate;
    }

    void OnDisable()
    {
        EventManager.Instance.onFinishFishing -= FinishFishing;
        EventManager.Instance.onAttackStart -= OnAttackStart;
        PlayerStats.playerUpdate -= PlayerUpdate;
    }

    // The attack button (Interface_AttackButton) raises OnAttackStart.
    private void OnAttackStart()
    {
        // The position is unused; OnClick builds its ray from the settings camera.
        OnClick(Vector3.zero);
    }

    private void FinishFishing(bool success)
    {
        // Clearing attack and isFishing lets the next press start a new cast.
        attack = null;
        isFishing = false;
        anim.SetBool("Attack", false);
        // Wear comes one second later through Invoke by name, so the string must match the method
        // name.
        Invoke("DisdurabilityFishingRod", 1f);
    }

    private void DisdurabilityFishingRod()
    {
        EquipSystem.Instance.DisDurability(disDurability, WeaponType);
        Interface_AttackButton.instance.SetDurability(EquipSystem.Instance.equipedItemDurability / durability);
    }

    #endregion

    #region attack

    /// <summary>
    /// True only if the item data exists, its SupplyType matches, and unlocked stock remains; e.g.
    /// count 5 with LockCount 5 gives 0 and returns false.
    /// </summary>
    private bool CheckSupply(SupplyType desiredType, int supplyID)
    {
        ItemData itemData = BalanceManager.GetItemData(supplyID);
        if (itemData == null || itemData.SupplyType != (int)desiredType) return false;
        InventoryDB_Record record = InventoryDB.inventoryDB.GetRecord(supplyID);
        return (record.count - record.LockCount > 0);
    }

    /// <summary>
    /// Checks arrow stock, waits for the draw point, nocks an arrow on arrowDot, and waits for the
    /// release point. It then unparents the arrow, picks the target at that moment, wears the bow,
    /// and launches the arrow.
    /// </summary>
    private IEnumerator BowAttack()
    {
        CurrentSupplyID = Interface_Equip.Instance.GetEquipedItemID(EquipReference.Supply);
        if (!CheckSupply(SupplyType.Arrow, CurrentSupplyID))
        {
            string localizedText = Localization.GetTip("Not enough arrows.");
            EventManager.Instance.SetTip(localizedText);
            Debug.Log("Недостаточно стрел");
            yield break;
        }

        RaycastHit hit;
        var eo = GetHitted(out hit, 1f);
        
        // A positive AttackMarker means an attack animation is still playing, so this shot is
        // dropped rather than queued.
        if (anim.GetFloat("AttackMarker") > 0) yield break;
        anim.SetBool("Attack", true);
        // Holds until the animation reaches the nock point and no other arrow is nocked.
        while (anim.GetFloat("ArrowMarker") <= 0.5f || isArrow) { yield return null; }
        isArrow = true;
        isAttack = false;
        // The prefab path is "Items/" plus the supply item's _typeItem, and it spawns as a child
        // of arrowDot.
        newArrow = Instantiate(Resources.Load("Items/" + BalanceManager.GetItemData(CurrentSupplyID)._typeItem), arrowDot) as GameObject;
        newArrow.transform.localPosition = arrowOffSetPos;
        newArrow.transform.localEulerAngles = arrowOffSetRot;
        // The arrow and its children stay on layer 12 while held, then return to layer 0 after
        // launch.
        newArrow.layer = 12;
        for (int i = 0; i < newArrow.transform.childCount; i++)
        {
            newArrow.transform.GetChild(i).gameObject.layer = 12;
        }
        while (anim.GetFloat("AttackMarker") < 0.5f || isAttack)
        {
            yield return null;
        }
        isAttack = true;
        isArrow = false;
        // Unparenting frees the arrow from the hand before ArrowScript takes over its flight.
        newArrow.transform.SetParent(null);
        newArrow.GetComponent<ArrowScript>().enabled = true;

        // The target is picked at release, so aiming at release time is what counts; a null target
        // is passed to LaunchTo as is.
        eo = GetHitted(out hit, 1f);
        EquipSystem.Instance.DisDurability(disDurability, WeaponType);
        newArrow.GetComponent<ArrowScript>().LaunchTo(eo, addDamage);
        newArrow.layer = 0;

        for (int i = 0; i < newArrow.transform.childCount; i++)
        {
            newArrow.transform.GetChild(i).gameObject.layer = 0;
        }

        anim.SetBool("Attack", false);
        yield break;
    }

    /// <summary>
    /// Sphere-casts CrossHairIndicator's attack ray over attackRange, ignoring triggers, and walks
    /// hits in the order SphereCastAll returns them, which is not sorted by distance. The first
    /// Animal stops the search; otherwise the first EnvironmentObject found is kept. hit is
    /// overwritten by each matching hit examined, up to the break.
    /// </summary>
    public EnvironmentObject GetHitted(out RaycastHit hit, float raduis = 0.2f)
    {
        EnvironmentObject output = null;
        EnvironmentObject eo = null;
        hit = new RaycastHit();
        foreach (var rch in Physics.SphereCastAll(CrossHairIndicator.Instance.attackRay, raduis, attackRange, ~0,
            QueryTriggerInteraction.Ignore))
        {
            // Skips any collider under the player's own root, such as the player's body or the
            // held weapon.
            if (rch.transform.root == transform.root) continue;

            // Looks up the parent chain first, so a child collider of a tree or animal resolves to
            // its EnvironmentObject.
            eo = rch.collider.GetComponentInParent<EnvironmentObject>() ??
                 rch.collider.GetComponent<EnvironmentObject>();
            if (eo == null) continue;
            hit = rch;
            if (eo.objectType == DamageType.Animal)
            {
                output = eo;
                break;
            }
            else if (output == null)
            {
                output = eo;
            }
        }

        return output;
    }

    /// <summary>
    /// Waits for the strike point, then damages the target from GetHitted. With addDamage above
    /// zero it also shows effects and fires the attack signal. Wear follows any hit on a hitable
    /// target.
    /// </summary>
    private IEnumerator MeleeAttack()
    {
        Debug.Log(" Here in MeleeAttack Player Attack");
        if (meleeAttack != null) meleeAttack();
        // Drops the press while an earlier attack animation is still running.
        if (anim.GetFloat("AttackMarker") > 0) yield break;
        Debug.Log(" Setting anim true in MeleeAttack Player Attack");
        anim.SetBool("Attack", true);
        while (anim.GetFloat("AttackMarker") < 0.5f)
        {
            yield return null;
        }
        // The Attack bool is cleared at the strike point, before the hit test, so the animation
        // ends even if nothing is hit.
        anim.SetBool("Attack", false);

        RaycastHit hit;
        var eo = GetHitted(out hit, 0.3f);

        if (eo && eo.IsHitable)
        {
            var ao = eo as SmartAI;
            // An AI with InLove set takes no damage and the weapon takes no wear.
            if (ao && ao.InLove) yield break;
            eo.GetDamage(baseDamage + addDamage, damageType, transform, hit.point);
            if (Interface_TargetInfo.instance != null)
            {
                Interface_TargetInfo.instance.BarChanges(eo.GetTamePersents(), eo.Health.Percents, eo.objectType.ToString());
            }
            Debug.Log("damage = " + (baseDamage + addDamage));

            if (addDamage > 0)
            {
                switch (eo.objectType)
                {
                    case DamageType.Tree:
                        if (treeParticle != null)
                        {
                            // The particle is aligned by the hit normal and destroyed after five
                            // seconds.
                            Destroy(Instantiate(treeParticle, hit.point, Quaternion.LookRotation(Vector3.up, hit.normal)), 5);
                        }
                        // Picks a random clip, so HitTree must be non-empty or the indexing
                        // throws.
                        _audioSource.PlayOneShot(HitTree[UnityEngine.Random.Range(0, HitTree.Length)], MySingleton.Instance.masterVolume);
                        break;

                    case DamageType.Rock:
                        if (stoneParticle != null)
                        {
                            Destroy(Instantiate(stoneParticle, hit.point, Quaternion.LookRotation(Vector3.up, hit.normal)), 5);
                        }
                        _audioSource.PlayOneShot(HitRock[UnityEngine.Random.Range(0, HitRock.Length)], MySingleton.Instance.masterVolume);
                        break;

                    case DamageType.Animal:
                        if (animalParticle != null)
                        {
                            Destroy(Instantiate(animalParticle, hit.point, Quaternion.LookRotation(Vector3.up, hit.normal)), 5);
                        }
                        // A blow that leaves health at zero or below counts toward the hunters
                        // rating.
                        if (eo.Health.CurrentValue <= 0)
                        {
                            RatingController.Instance.ApplyValue(RatingType.HUNTERS);
                        }
                        break;
                }
                EnvironmentItemSource sourceStats = eo as EnvironmentItemSource;
                if (sourceStats != null)
                {
                    // Sends the source's ID and the ID of the first item in the equipped item's
                    // item list.
                    _attackSignal.Fire("Attack", sourceStats.SourceId.ToString(), EquipSystem.Instance.db_item.items[0].id.ToString());
                }
            }
            // e.g. disDurability 2 and a Rock target hit by a Tree damageType gives 4 wear.
            EquipSystem.Instance.DisDurability(
                disDurability * (eo.objectType != damageType ? 2 : 1),
                WeaponType);
        }
    }

    /// <summary>
    /// Like MeleeAttack, but only SmartAI targets count: they gain baseDamage + addDamage of
    /// taming, and the rod loses TAMEROD_DISDURABILITY.
    /// </summary>
    private IEnumerator TameAttack()
    {
        if (anim.GetFloat("AttackMarker") > 0) yield break;
        anim.SetBool("Attack", true);
        while (anim.GetFloat("AttackMarker") < 0.5f)
        {
            yield return null;
        }
        anim.SetBool("Attack", false);

        RaycastHit hit;
        // A non-AI target becomes null here, so the blow does nothing and costs no wear.
        var eo = GetHitted(out hit, 0.3f) as SmartAI;
        if (eo)
        {
            eo.GetTame(baseDamage + addDamage);
            if (Interface_TargetInfo.instance != null)
            {
                Interface_TargetInfo.instance.BarChanges(eo.GetTamePersents(), eo.Health.Percents, eo.objectType.ToString());
            }

            EquipSystem.Instance.DisDurability(
                TAMEROD_DISDURABILITY,
                WeaponType);

            var sourceStats = eo as  EnvironmentItemSource;
            if (sourceStats != null)
            {
                // The rod has left the hands if this blow tamed the beast (TamingRod.RemoveTameRod).
                _attackSignal.Fire("Attack", sourceStats.SourceId.ToString(), TamingRod.TAMING_ROD_ID.ToString());
            }
        }
    }

    /// <summary>
    /// Raycasts straight from the camera. Only a collider tagged "Water" yields a drop, at a cost
    /// of 20 wear; anything else shows a tip. Missing everything plays no animation.
    /// </summary>
    private IEnumerator takeWater()
    {
        RaycastHit hit;
        if (Physics.Raycast(cameraTransform.position, cameraTransform.forward, out hit, attackRange))
        {
            // The animation check runs only after something is in reach, so a press at empty air
            // is ignored.
            if (anim.GetFloat("AttackMarker") > 0) yield break;
            anim.SetBool("Attack", true);
            while (anim.GetFloat("AttackMarker") < 0.5f)
            {
                yield return null;
            }
            anim.SetBool("Attack", false);

            Debug.Log("hit obj = " + hit.collider.gameObject.name + "    " + hit.collider.GetComponent<GameWater>());
            if (hit.collider.CompareTag("Water"))
            {
                // The water collider must carry a DB_Core, which spawns the drop at the hit point.
                hit.collider.GetComponent<DB_Core>().GetDrop(hit.point, ItemSource.Null);
                EquipSystem.Instance.DisDurability(20, WeaponType);
            }
            else
            {
                string localizedText = Localization.GetTip("You cant`t get water here!");
                EventManager.Instance.SetTip(localizedText);
                yield return null;
            }
        }
    }

    /// <summary>
    /// Uses real time, so a paused timeScale doesn't hold isFishing.
    /// </summary>
    public IEnumerator FishingDelay()
    {
        yield return new WaitForSecondsRealtime(5);
        isFishing = false;
    }

    /// <summary>
    /// Checks the hook supply and that the camera ray reaches open water, then plays the cast and
    /// raises OnStartFishing. FinishFishing ends the cycle.
    /// </summary>
    private IEnumerator Fishing()
    {
        if (isFishing)
        {
            yield break;
        }

        CurrentSupplyID = Interface_Equip.Instance.GetEquipedItemID(EquipReference.Supply);
        
        if (!CheckSupply(SupplyType.Hook,CurrentSupplyID))
        {
            EventManager.Instance.SetTip(Localization.GetTip("Not enough hooks."));
            StartCoroutine(FishingDelay());
            yield break;
        }

        // RaycastAll returns every hit along the ray, so the next test can compare their heights.
        var hits = Physics.RaycastAll(cameraTransform.position, cameraTransform.forward, attackRange);
        Debug.DrawRay(cameraTransform.position, cameraTransform.forward * attackRange, Color.red, 1f);

        if (hits.Length > 0)
        {
            // Water counts only if no non-trigger hit lies above that water point; e.g. a plank
            // over the water blocks the cast.
            if (hits.Any(x => x.collider.CompareTag("Water") && !hits.Any(i => i.point.y > x.point.y && !i.collider.isTrigger)))
            {
                anim.SetBool("Attack", true);

                // Scaled wait before the cast sound and the fishing start event.
                yield return new WaitForSeconds(1.5f);

                _audioSource.PlayOneShot(BowShoot[UnityEngine.Random.Range(0, BowShoot.Length)], MySingleton.Instance.masterVolume);
                EventManager.Instance.OnStartFishing();
            }
            else
            {
                EventManager.Instance.SetTip(Localization.GetTip("You cant`t go fishing here"));
                anim.SetBool("Attack", false);
                StartCoroutine(FishingDelay());
            }
        }
        else
        {
            EventManager.Instance.SetTip(Localization.GetTip("You cant`t go fishing here"));
            yield break;
        }
        // Reached by both the cast path and the blocked-water path; only the no-hits path leaves
        // isFishing false.
        isFishing = true;
        
        yield return null;
    }

    /// <summary>
    /// Lights the equipped torch and keeps one Burning loop running. After one frame it strikes
    /// like MeleeAttack, with its own effects for each target type.
    /// </summary>
    private IEnumerator Torch()
    {
        _fire = EquipSystem.Instance.db_item.GetComponent<SimpleGameFire>();
        _fire.IsFire = true;
        // Only one Burning loop runs; repeated swings reuse it instead of stacking wear.
        if (_burn == null)
        {
            _burn = Burning();
            StartCoroutine(_burn);
        }
        // Waits one frame after lighting the torch before the animation check.
        yield return null;
        if (anim.GetFloat("AttackMarker") > 0) yield break;
        anim.SetBool("Attack", true);
        while (anim.GetFloat("AttackMarker") < 0.5f)
        {
            yield return null;
        }
        anim.SetBool("Attack", false);
        RaycastHit hit;
        var eo = GetHitted(out hit, 0.3f);

        if (eo && eo.IsHitable)
        {
            var ao = eo as SmartAI;
            if (ao && ao.InLove) yield break;
            eo.GetDamage(baseDamage + addDamage, damageType, transform, hit.point);
            if (Interface_TargetInfo.instance != null)
            {
                Interface_TargetInfo.instance.BarChanges(eo.GetTamePersents(), eo.Health.Percents, eo.objectType.ToString());
            }

            if (addDamage > 0)
            {
                switch (eo.objectType)
                {
                    case DamageType.Tree:
                        // Tree hits spawn a serif effect at the hit instead of a particle.
                        SerifController.CreateSerif(hit, eo.objectType);
                        _audioSource.PlayOneShot(HitTree[UnityEngine.Random.Range(0, HitTree.Length)], MySingleton.Instance.masterVolume);
                        break;
                    case DamageType.Rock:
                        _audioSource.PlayOneShot(HitRock[UnityEngine.Random.Range(0, HitRock.Length)], MySingleton.Instance.masterVolume);
                        break;
                    case DamageType.Animal:
                        {
                            if (eo.Health.Percents <= 0)
                            {
                                RatingController.Instance.ApplyValue(RatingType.HUNTERS);
                            }
                            break;
                        }
                }
            }
            EquipSystem.Instance.DisDurability(
                disDurability * (eo.objectType != damageType ? 2 : 1),
                WeaponType);
        }
    }

    #endregion

    #region burnEffect

    /// <summary>
    /// Every second, takes 1 durability while the torch stays equipped. Once WeaponType changes, it
    /// puts the fire out and clears _burn so a later Torch call starts a fresh loop.
    /// </summary>
    private IEnumerator Burning()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);

            if (WeaponType == WeaponType.Torch)
            {
                EquipSystem.Instance.DisDurability(1, WeaponType);
                continue;
            }
            break;
        }

        if (_fire != null)
        {
            _fire.IsFire = false;
        }

        if (_burn != null)
        {
            StopCoroutine(_burn);
            _burn = null;
        }
        yield break;

    }

    #endregion

    #region swipe

    /// <summary>
    /// Summed absolute touch-axis movement above this blocks attacks as a swipe.
    /// </summary>
    public const float swipeEdge = 25;
    /// <summary>
    /// Releasing this button resets the swipe total to zero.
    /// </summary>
    public const string attackButtonName = "Pickup";
    public bool isSwipe;
    private float swipeValue;
    private bool blockedSwipe;

    #endregion

    private void PlayerUpdate()
    {
        #region SwipeTest

        // Movement adds up across frames until the button is released; e.g. 10 then 20 gives 30,
        // above 25, so attacks are blocked.
        swipeValue += Math.Abs(CnInputManager.GetAxis("MouseTouchX"));
        swipeValue += Math.Abs(CnInputManager.GetAxis("MouseTouchY"));
        blockedSwipe = swipeValue > swipeEdge;

        if (CnInputManager.GetButtonUp(attackButtonName))
        {
            swipeValue = 0;
        }
        #endregion

        // The crosshair uses its own camera cast, separate from the attack ray that GetHitted
        // casts.
        var hits = Physics.SphereCastAll(cameraTransform.position, aimRaduis, cameraTransform.forward,
            attackRange - aimRaduis, ~0,
            QueryTriggerInteraction.Ignore);
        var output = new System.Collections.Generic.List<EnvironmentObject>();
        // With DamageType.None, nothing is collected, so the crosshair is cleared and CanAttack
        // goes false.
        if (damageType != DamageType.None)
        {
            foreach (var rch in hits)
            {
                if (rch.collider == _Collider)
                {
                    continue;
                }
                var eo = rch.transform.GetComponent<EnvironmentObject>() ??
                         rch.transform.GetComponentInParent<EnvironmentObject>();
                if (eo == null)
                {
                    continue;
                }
                if (!eo.IsHitable)
                {
                    continue;
                }
                var ao = eo as SmartAI;
                if (ao && ao.InLove) continue;
                // With a bow, only AI targets light up the crosshair.
                if (WeaponType == WeaponType.Bow && !ao) continue;
                output.Add(eo);
            }
        }
        // This is overwritten just below by the value the target search gives.
        CrossHairIndicator.Instance.AddState(CrossHairIndicator.CrossHairStates.CanAttack, true);

        if (output.Count > 0)
        {
            // The first SmartAI in the list sets the marker; non-AI targets enable attacking but
            // clear the marker.
            var ai = output.FirstOrDefault(x => x as SmartAI) as SmartAI;
            if (ai)
            {
                var po = ai.transform.GetComponent<PositionCorrection>();
                // With PositionCorrection, the marker sits at the collider's bounds centre plus
                // the offset; otherwise it sits one unit along the AI's up axis.
                CrossHairIndicator.Instance.UpdateTarget(
                    po == null
                        ? ai.transform.position + ai.transform.up
                        : ai.rigidCollider.bounds.center + po.TransferredChildOffset);
            }
            else
            {
                CrossHairIndicator.Instance.Clear();
            }
            CrossHairIndicator.Instance.AddState(CrossHairIndicator.CrossHairStates.CanAttack, true);
        }
        else
        {
            CrossHairIndicator.Instance.Clear();
            CrossHairIndicator.Instance.AddState(CrossHairIndicator.CrossHairStates.CanAttack, false);
        }
    }

    /// <summary>
    /// Static entry point. It needs both Start to have run and a settings camera; the ray it builds
    /// is not read by Attack.
    /// </summary>
    public static void OnClick(Vector3 pos)
    {
        Transform NPCamera = null;
        if (SettingsController.Instance.GetNPCamera() != null)
        {
            NPCamera = SettingsController.Instance.GetNPCamera().transform;
        }
        if (_instance && NPCamera != null) instance.Attack(new Ray(NPCamera.position, NPCamera.forward));
    }

    public void Attack(Ray ray)
    {
        // Suppresses attacks that end a camera swipe.
        if (blockedSwipe) return;
        if (attack == null)
        {
            // StartCoroutine can't run on an inactive object, so the press is skipped.
            if (gameObject.activeInHierarchy)
                StartCoroutine(SetAction());
        }
    }

    /// <summary>
    /// Runs the chosen action inside this coroutine, then clears attack and, for any non-Null
    /// weapon, raises OnAttackComplete.
    /// </summary>
    private IEnumerator SetAction()
    {
        switch (WeaponType)
        {
            // With no weapon, yield return null below just waits a frame and no completion event
            // fires.
            case WeaponType.Null:
                attack = null;
                break;
            case WeaponType.Bow:
                attack = BowAttack();
                break;
            case WeaponType.Torch:
                attack = Torch();
                break;
            case WeaponType.Fishing:
                attack = Fishing();
                break;
            case WeaponType.Bucket:
                attack = takeWater();
                break;
            case WeaponType.tameRod:
                attack = TameAttack();
                break;
            default:
                attack = MeleeAttack();
                break;
        }

        // Yielding an IEnumerator runs the action as a nested coroutine until it finishes.
        yield return attack;

        attack = null;

        if (WeaponType != WeaponType.Null)
        {
            EventManager.Instance.OnAttackComplete();
        }
    }

    /// <summary>
    /// Opens the build menu and ends after one frame.
    /// </summary>
    private IEnumerator BuildMenuOpener()
    {
        Singleton<BuildMenu>.Instance.SetActiveMenu(true);
        yield return null;
    }
}
