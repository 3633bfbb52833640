/*
 * Drives a scripted first-play tutorial as a chain of coroutines. Each step shows a tip,
 * highlights a control, then polls a flag every frame until the player does what was asked.
 * OnEnable wires static and EventManager events to small handlers that mostly just set boolean
 * flags, and the coroutines read those flags, so a step can only finish after its event has fired.
 * PlayerStats.playerStart starts Scripting, which runs the boat ride, movement, camera, lion, cave
 * and boating steps in order. TutorialTrigger.tutorialEnd stores completion in PlayerPrefs and
 * loads the game scene. HighlightObject and Unhightlight move two shared overlays, back and
 * gestureRoot, between controls, so only one of each is shown at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using CnControls;

using Control;

using GameItems;

public class TutorialCore : MonoBehaviour
{
    /// <summary>
    /// World position where the pointer marker toward the cooking pot is spawned in
    /// TeachMeGetBucket and TeachMeCook.
    /// </summary>
    [SerializeField]private Transform holdest;
    /// <summary>
    /// Gesture overlay that HighlightObject places just above a control (priority 1) to show where
    /// to tap or slide; Unhightlight does not hide it, so it stays until the next HighlightObject
    /// call moves it.
    /// </summary>
    [SerializeField]private Transform gestureRoot;
    /// <summary>
    /// Overlay that HighlightObject places just below a control (priority -1) and Unhightlight
    /// hides again; END also reparents it under GameCanvas and fades its Image before the scene
    /// load.
    /// </summary>
    [SerializeField]private Transform back;
    [SerializeField]private GameObject craftButton;
    [SerializeField]private GameObject craftMenuButton;
    [SerializeField]private GameObject CookingCanvasOpenButton;
    [SerializeField]private GameObject targetInfo;
    [SerializeField]private GameObject statsPanel;
    [SerializeField]private GameObject pauseButton;
    [SerializeField]private GameObject fastButtons;
    [SerializeField]private GameObject fasetUsage;
    /// <summary>
    /// Prefab spawned through SmartPool as a marker over pickups and the pot; instances over
    /// DB_Core objects are released with DespawnPointer, the pot marker with SmartPool.Despawn.
    /// </summary>
    [SerializeField]private GameObject pointer;
    [SerializeField]private GameObject InventoryCanvas;
    [SerializeField]private GameObject GameCanvas;
    [SerializeField]private GameObject CookingCanvas;
    [SerializeField]private GameObject CraftTab;
    [SerializeField]private GameObject InventoryTab;
    [SerializeField]private GameObject ClosePlayerTabButton;
    [SerializeField]private GameObject InventoryTabButton;
    [SerializeField]private GameObject CrouchButton;
    [SerializeField]private GameObject AgrButton;
    [SerializeField] private GameObject pathtoBananas;
    [SerializeField] private GameObject pathToCave;
    [SerializeField] private GameObject pathToPot;
    [SerializeField] private GameObject leaveTheCavePath;
    

    /// <summary>
    /// Camera waypoint sets for CameraMover_Scr.CameraMoveEnum; targetsForCam_0,
    /// islandOverviewPoints and targetsForCam_2 are length-checked, so leaving one empty skips that
    /// camera move.
    /// </summary>
    public Transform[] targetsForCam_0;
    public Transform[] islandOverviewPoints;
    public Transform[] targetsForCam_2;
    public Transform[] targetsForCam_3;

    /// <summary>
    /// Lion whose IEUpdate coroutine TeachMeAttackLion starts.
    /// </summary>
    public TutorialCreep_Scr lionScr;

    /// <summary>
    /// Point the player is teleported to once they are no longer a child of the boat.
    /// </summary>
    public Transform DropDot;

    private bool lionAgression;
    private bool descriprionClosed;
    private bool cubeEntered;

    /// <summary>
    /// RockFall snaps rock to targetPosition and plays rockAs the first time only.
    /// </summary>
    [SerializeField] private Transform rock;
    [SerializeField] private Transform targetPosition;
    [SerializeField] private AudioSource rockAs;

    /// <summary>
    /// Mirrors the aggressive mode reported by UserControl.OnSetAgresive; it is serialized, so its
    /// starting value comes from the inspector, and several steps wait for it to turn on or off.
    /// </summary>
    [SerializeField]private bool isAgressive;
    private bool bucketFound;
    private bool crouched;
    private bool crouch;
    private bool attacked;
    private bool sharpStoneChoosedInventory;
    private bool sharpStoneChoosed;
    private bool sharpStoneCrafted;
    private bool SharpStoneHasBeenEquiped;
    private bool isOnBort;

    /// <summary>
    /// Progress flags set by OnItemAdded when the matching item id is added; none of them is
    /// cleared here, so a step waiting on one passes at once if that item was already gained.
    /// </summary>
    private bool pickupStone;
    private bool pickupStick;
    private bool bucketPickuped;
    private bool meatPickuped;
    private bool waterGathered;
    private bool freshWaterGained;
    private bool roastedMeatGained;
    private bool bananaWasTouched;
    private bool bananaChoosedInventory;
    private bool bananaHasBeenEated;
    private bool bucketEquiped;
    private bool freshWaterHasBeenDrinked;
    
    private bool axeChoosed;
    private bool axeCrafted;
    private bool axeChoosedInventory;
    private bool axeHasBeenEquiped;
    
    private bool prStickChoosed;
    private bool prStickCrafted;
    private bool prStickChoosedInventory;
    private bool prStickHasBeenEquiped;
    
    private bool pickupTree;
    private bool tentPlaced;
    private bool nextDay;

    /// <summary>
    /// Handle of the running TimeTick coroutine, or null when none runs; ChangeTime stops it before
    /// starting a new one, so two ticks never advance the clock at the same time.
    /// </summary>
    private IEnumerator timeTick;

    /// <summary>
    /// Every subscription here has a matching removal in OnDisable; keep both lists in step, since
    /// static events keep a reference to this object until removed. EventManager.Instance must
    /// already exist when this component is enabled.
    /// </summary>
    private void OnEnable()
    {
        PlayerStats.playerStart += PlayerStart;
        GameEvents.EventManager.Instance.onItemAdded += OnItemAdded;
        CraftManager.setInfo += CheckCraftItemChoose;
        GameItems.ContextMenu.onChooseItem += OnInvetoryItemChoose;
        GameEvents.EventManager.Instance.onEquip += LisenItemOnEqiup;
        GameEvents.EventManager.Instance.onEat += LisenItemOnEat;
        GameBoat.OnBoatSeat += IsOnBort;
        TutorialTrigger.tutorialEnd += EndTutorial;

        PlayerAttack.meleeAttack += Attacked;
        GameEvents.EventManager.Instance.nextDay += IsNextDay;
        TriggerScript.crouch += EnableCrouch;
        UserControl.onSetCrouch += SetChouched;
        TriggerScript.bucket += BucketFound;
        UserControl.OnSetAgresive += SetAgresive;
        TriggerScript.rockFall += RockFall;
        TriggerScript.cubeEnter += CubeEnter;
        ItemDescription.onDesctiprionClose += DescriprionClosed;
        TriggerScript.lionAgression += LionAgression;
    }

    private void OnDisable()
    {
        TriggerScript.lionAgression -= LionAgression;
        TutorialTrigger.tutorialEnd -= EndTutorial;
        GameBoat.OnBoatSeat -= IsOnBort;
        PlayerStats.playerStart -= PlayerStart;
        TriggerScript.crouch -= EnableCrouch;

        GameEvents.EventManager.Instance.onItemAdded -= OnItemAdded;
        CraftManager.setInfo -= CheckCraftItemChoose;
        GameItems.ContextMenu.onChooseItem -= OnInvetoryItemChoose;
        GameEvents.EventManager.Instance.onEquip -= LisenItemOnEqiup;
        GameEvents.EventManager.Instance.onEat -= LisenItemOnEat;
        PlayerAttack.meleeAttack -= Attacked;
        GameEvents.EventManager.Instance.nextDay -= IsNextDay;
        
        UserControl.onSetCrouch -= SetChouched;
        TriggerScript.bucket -= BucketFound;
        UserControl.OnSetAgresive -= SetAgresive;
        TriggerScript.rockFall -= RockFall;
        TriggerScript.cubeEnter -= CubeEnter;
        ItemDescription.onDesctiprionClose -= DescriprionClosed;
    }

    private void LionAgression()
    {
        lionAgression = true;
    }
    private void DescriprionClosed()
    {
        Debug.Log("DescriprionClosed");
        descriprionClosed = true;
    }

    private void CubeEnter()
    {
        cubeEntered = true;
    }

    /// <summary>
    /// The audio source is set to null after its first Play, so a later rockFall still moves the
    /// rock but plays no sound.
    /// </summary>
    private void RockFall()
    {
        rock.position = targetPosition.position;
        if(rockAs != null)
        {
            rockAs.Play();
            rockAs = null;
        }
    }

    private void SetAgresive(bool isAgressive)
    {
        this.isAgressive = isAgressive;
    }

    private void BucketFound()
    {
        bucketFound = true;
    }

    /// <summary>
    /// Any crouch change, on or off, counts as done; state is not read.
    /// </summary>
    private void SetChouched(bool state)
    {
        crouched = true;
    }

    private void EndTutorial()
    {
        StartCoroutine(END());
    }

    /// <summary>
    /// Writes 1 under the Tutorial PlayerPrefs key first, waits one frame, then moves back under
    /// GameCanvas, shows it with a fully transparent Image and yields to
    /// ExclusiveAddingItems.AlphaFade on that Image; only after the fade coroutine ends is
    /// LevelLoader asked for a new GameScene game.
    /// </summary>
    IEnumerator END()
    {
        PlayerPrefs.SetFloat("Tutorial", 1);

        yield return 0;

        back.SetParent(GameCanvas.transform);
        back.gameObject.SetActive(true);
        var img = back.GetComponent<UnityEngine.UI.Image>();
        img.color = Color.clear;
        yield return ExclusiveAddingItems.AlphaFade(img, true, 1f);
        LevelLoader.Instance.NewGame("GameScene");
    }

    /// <summary>
    /// Shows the crouch button and sets crouch, which lets the Crouch step continue; Invoke finds
    /// Sit by its string name after 3 seconds, so Sit must keep that exact name.
    /// </summary>
    private void EnableCrouch()
    {
        CrouchButton.SetActive(true);
        crouch = true;
        Invoke("Sit", 3f);
    }

    /// <summary>
    /// Setting isOn through the property raises the Toggle's onValueChanged just as a tap would.
    /// </summary>
    private void Sit()
    {
        CrouchButton.GetComponent<UnityEngine.UI.Toggle>().isOn = true;
    }

    private void Attacked()
    {
        attacked = true;
    }

    void IsNextDay()
    {
        nextDay = true;
    }

    /// <summary>
    /// Follows the seat state both ways; TeachMeBoating ends on the first frame it reads true.
    /// </summary>
    private void IsOnBort(bool states)
    {
        isOnBort = states;
    }

    /// <summary>
    /// Equip, eat, inventory-choose and craft-choose events all pass an item id that is compared
    /// with AllItems values; any other id is ignored.
    /// </summary>
    private void LisenItemOnEqiup(int id)
    {
        if (id == (int)AllItems.Axe1)
        {
            axeHasBeenEquiped = true;
        }
        if (id == (int)AllItems.Bucket)
        {
            bucketEquiped = true;
        }
    }

    private void LisenItemOnEat(int id)
    {
        if(id == (int)AllItems.Banana)
        {
            bananaHasBeenEated = true;
        }
        if(id == (int)AllItems.FreshWater)
        {
            freshWaterHasBeenDrinked = true;
        }
    }
    private void OnInvetoryItemChoose(int id)
    {
        if (id == (int)AllItems.Axe1)
        {
            axeChoosedInventory = true;
        }
        if (id == (int)AllItems.Banana)
        {
            bananaChoosedInventory = true;
        }
    }

    private void CheckCraftItemChoose(int itemId)
    {
        if (itemId == (int)AllItems.Axe1)
        {
            axeChoosed = true;
        }
    }

    /// <summary>
    /// The id is cast to AllItems for the switch; count is not read, so any addition of a listed id
    /// sets its flag and repeated additions change nothing.
    /// </summary>
    void OnItemAdded(int id, int count)
    {
        switch((AllItems)id)
        {
            case AllItems.SharpStone:
                pickupStone = true;
                break;
            case AllItems.Stick:
                pickupStick = true;
                break;
            case AllItems.Bucket:
                bucketPickuped = true;
                break;
            case AllItems.Meat:
                meatPickuped = true;
                break;
            case AllItems.Water:
                waterGathered = true;
                break;
            case AllItems.FreshWater:
                freshWaterGained = true;
                break;
            case AllItems.RoastedMeat:
                roastedMeatGained = true;
                break;
            case AllItems.Banana:
                bananaWasTouched = true;
                break;
            case AllItems.Tent:
                tentPlaced = true;
                break;
            case AllItems.Axe1:
                axeCrafted = true;
                break;
            case AllItems.Tree:
                pickupTree = true;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Empty handler the pickup steps subscribe to PickupTrigger.pickupTriggerEnter while their
    /// pointers are shown and remove afterwards; the collider is not used.
    /// </summary>
    private void SetPickupTip(Collider col)
    {
        
    }

    /// <summary>
    /// Starts the whole scripted sequence when PlayerStats raises playerStart.
    /// </summary>
    void PlayerStart()
    {
        StartCoroutine(Scripting());
    }

    /// <summary>
    /// Toggles the HUD pieces together; the pause button gets the opposite state, so it shows while
    /// the rest of the HUD is hidden.
    /// </summary>
    void SetActiveAll(bool state)
    {
        InterfaceController.Instance._playerControls.SetAcive(state);
        targetInfo.SetActive(state);
        statsPanel.SetActive(state);
        pauseButton.SetActive(!state);
        fastButtons.SetActive(state);
        fasetUsage.SetActive(state);
    }

    /// <summary>
    /// Advances the sky clock by Time.deltaTime * timeSpeed hours each frame until Hour reaches
    /// time. With timeSpeed 0.1, going from 12 to 16 takes 4 / 0.1 = 40 real seconds. If Hour is
    /// already at or past time, the loop never runs and the clock is unchanged.
    /// </summary>
    IEnumerator TimeTick(int time, float timeSpeed)
    {
        while(TOD_Sky.Instance.Cycle.Hour < time )
        {
            yield return null;
            TOD_Sky.Instance.Cycle.Hour += Time.deltaTime * timeSpeed;
        }
        // Clears the shared handle so ChangeTime sees that no tick is running.
        StopCoroutine(timeTick);
        timeTick = null;
    }

    /// <summary>
    /// Replaces any running tick with one toward newTime at 0.1 in-game hours per real second; the
    /// clock is only ever moved forward.
    /// </summary>
    private void ChangeTime(int newTime)
    {
        if(timeTick != null)
        {
            StopCoroutine(timeTick);
            timeTick = null;
        }
        timeTick = TimeTick(newTime, 0.1f);
        StartCoroutine(timeTick);
    }

    /// <summary>
    /// Drives the boat through GameBoat.RigidbodyMove each frame for about 5 seconds of summed
    /// deltaTime: straight along z for the first 3 seconds, then with an extra 0.5 on x.
    /// </summary>
    IEnumerator StartMove()
    {
        var gb = FindObjectOfType<GameBoat>();

        float i = 0f;
        while(i < 5f)
        {
            gb.RigidbodyMove(new Vector3(i > 3f ? 0.5f : 0, 0, 1f));
            i += Time.deltaTime;
            
            yield return null;
        }
    }

    /// <summary>
    /// Lion cut: hides the touch pad and game canvas, equips Axe1, turns the camera rig toward the
    /// lion, starts the optional camera path without waiting for it and starts the lion's own
    /// coroutine. The method itself never lowers Time.timeScale; it only waits until timeScale is
    /// 0.05 or below before showing the attack tip and controls.
    /// </summary>
    IEnumerator TeachMeAttackLion()
    {
        InterfaceController.Instance._playerControls.touchPad.SetActive(false);
        EquipSystem.Instance.EquipItemFromSave((int)AllItems.Axe1);
        Camera.main.transform.parent.LookAt(lionScr.transform);
        GameCanvas.SetActive(false);
        if (targetsForCam_0.Length > 0)
        {
            StartCoroutine(CameraMover_Scr.CameraMoveEnum(targetsForCam_0, 5f));
        }
        StartCoroutine(lionScr.IEUpdate());
        while (Time.timeScale > 0.05f)
        {
            yield return null;
        }
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane(massage_TapToAttack));
        GameCanvas.SetActive(true);
        InterfaceController.Instance._playerControls.controls.SetActive(true);
        InterfaceController.Instance._playerControls.touchPad.SetActive(true);
        // Waits for aggressive mode, then puts the gesture on the touch pad and waits until
        // timeScale is exactly 1 again before sending the KillLion analytics event.
        while (!isAgressive)
        {
            yield return null;
        }
        
        HighlightObject(InterfaceController.Instance._playerControls.touchPad.transform, gestureRoot, 1);
        GameCanvas.SetActive(true);
        while (Time.timeScale != 1)
        {
            yield return null;
        }
        InterfaceController.Instance._playerControls.touchPad.SetActive(true);
        MySingleton.Instance.Analytics.SendEvent("Tutorial", "KillLion", string.Empty);
    }
    const string massage_TapToAttack = "Tap the enemy to attack.";
    bool useButtonClicked;
    const string messageUse = "Tap the action button to interact with environment.";
    /// <summary>
    /// The delegate is kept in a local so the same instance can be removed from UserControl.onUse
    /// after the tap. back goes behind the use button, and gestureRoot is parented to it with
    /// setParent so it moves with the button; back is hidden once the button is used.
    /// </summary>
    IEnumerator TeachMeUse()
    {
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane(messageUse));
        System.Action action = delegate { useButtonClicked = true; };
        UserControl.onUse += action;
        InterfaceController.Instance._playerControls.use.SetActive(true);
        HighlightObject(InterfaceController.Instance._playerControls.use.transform, back, -1);
        RootMotion.Singleton<EffectController>.instance.CreateMove(InterfaceController.Instance._playerControls.use, new Vector2(-.5f, .5f), InterfaceController.Instance._playerControls.use.transform as RectTransform);
        HighlightObject(InterfaceController.Instance._playerControls.use.transform, gestureRoot, 1, true);
        while (!useButtonClicked)
        {
            yield return null;
        }
        UserControl.onUse -= action;
        back.gameObject.SetActive(false);
    }
    const string Message_thereIsTheCave = "It seems there is a cave forward!";

    IEnumerator Scripting()
    {
        // Waits for the game canvas to be shown before touching HUD and player state.
        while (GameCanvas.activeSelf == false)
        {
            yield return 0;
        }
        ContentManager.backGroundMode = true;
        UserControl.Instance.SetAgresive(true);
        CrouchButton.SetActive(false);
        yield return 0;
        // Stats stop ticking and are set to max; they stay that way until a later step calls
        // StartStatsTick or SetDefaultStats.
        PlayerStats.instance.StopStatsTick();
        PlayerStats.instance.SetMaxStats();
        SetActiveAll(false);
        // Calls GameBoat.Use; StartMove then drives the boat while the canvas is hidden.
        ImidiateToBoat();
        MySingleton.Instance.Analytics.SendEvent("Tutorial", "Start", string.Empty);
        GameCanvas.SetActive(false);
        yield return StartMove();
        GameCanvas.SetActive(true);
        yield return TeachMeUse();
        // Polls every frame until the player's parent is no longer the boat's transform; the boat
        // is looked up again with FindObjectOfType on each check.
        while (PlayerStats.instance.transform.parent == FindObjectOfType<GameBoat>().transform)
        {
            yield return 0;
        }
        MySingleton.Instance.Analytics.SendEvent("Tutorial", "TeachMeUse", string.Empty);
        PlayerStats.instance.transform.position = DropDot.position;

        yield return 0;

        GameCanvas.SetActive(false);
        // The island overview runs only if waypoints were assigned, and the canvas stays hidden
        // while it plays.
        if (islandOverviewPoints.Length > 0)
        {
            yield return CameraMover_Scr.CameraMoveEnum(islandOverviewPoints, 7f);
        }
        GameCanvas.SetActive(true);

        yield return TeachMeMove();
        MySingleton.Instance.Analytics.SendEvent("Tutorial", "TeachMeMove", string.Empty);
        yield return TeachMeRotate();
        MySingleton.Instance.Analytics.SendEvent("Tutorial", "TeachMeRotate", string.Empty);
        // The lion step starts only after TriggerScript raises lionAgression.
        while (!lionAgression)
        {
            yield return 0;
        }
        yield return TeachMeAttackLion();

        yield return new WaitForSeconds(3f);
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane(Message_thereIsTheCave));
        GameCanvas.SetActive(false);
        if (targetsForCam_2.Length > 0)
        {
            yield return CameraMover_Scr.CameraMoveEnum(targetsForCam_2, 3f);
        }
        GameCanvas.SetActive(true);

        // Crouch activates pathToCave, so that step is skipped when the object is unassigned; the
        // Crouch analytics event is sent either way.
        if (pathToCave != null)
        {
            yield return Crouch();
        }
        MySingleton.Instance.Analytics.SendEvent("Tutorial", "Crouch", string.Empty);
        
        
        // The clock starts moving toward 16:00 while TeachMePiclup waits for DescriprionClosed to
        // set its flag.
        ChangeTime(16);
        yield return TeachMePiclup();
        yield return new WaitForSeconds(1f);
        // Started without yield, so this camera path runs alongside TeachMeBoating and not before
        // it.
        StartCoroutine(CameraMover_Scr.CameraMoveEnum(targetsForCam_3, 3f));
        yield return TeachMeBoating();
        MySingleton.Instance.Analytics.SendEvent("Tutorial", "TeachMeBoating", string.Empty);

        // Replaces the running tick; because TimeTick only moves Hour upward, this changes the
        // clock only while Hour is below 14.
        ChangeTime(14);
    }

    IEnumerator TeachMePiclup()
    {
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Take the cube."));
        while (!descriprionClosed)
        {
            yield return 0;
        }
    }

    /// <summary>
    /// Calls Use on the first GameBoat found in the scene; Scripting later waits for the player to
    /// stop being that boat's child.
    /// </summary>
    static void ImidiateToBoat()
    {
        FindObjectOfType<GameBoat>().Use();
    }

    /// <summary>
    /// Shows the joystick with back behind it and the gesture on top, then waits in MoveCheck for
    /// real stick input.
    /// </summary>
    IEnumerator TeachMeMove()
    {
        InterfaceController.Instance._playerControls.joystick.SetActive(true);
        HighlightObject(InterfaceController.Instance._playerControls.joystick.transform, back, -1);
        HighlightObject(InterfaceController.Instance._playerControls.joystick.transform, gestureRoot, 1);
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Slide to move."));
        yield return MoveCheck();
    }

    /// <summary>
    /// Same pattern for the camera touch pad, waiting in RotateCheck.
    /// </summary>
    IEnumerator TeachMeRotate()
    {
        InterfaceController.Instance._playerControls.touchPad.SetActive(true);
        HighlightObject(InterfaceController.Instance._playerControls.touchPad.transform, gestureRoot, 1);
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Slide to Rotate."));
        yield return RotateCheck();
    }

    /// <summary>
    /// Each DB_Core whose first item is Banana gets a pooled pointer parented to it. Because
    /// items[0] is read, every DB_Core in the scene needs a non-empty items list. ToList fixes the
    /// set, so the cleanup loop reaches the same objects that got pointers.
    /// </summary>
    IEnumerator TeachMeTouchingAnyBananas()
    {
        pathtoBananas.SetActive(true);
        PickupTrigger.pickupTriggerEnter += SetPickupTip;
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Take a banana"));
        var allBananas = FindObjectsOfType<DB_Core>().Where(item => item.items[0].id == (int)AllItems.Banana).ToList();
        foreach (var b in allBananas)
        {
            var o = SmartPool.Instance.Spawn(pointer, b.transform.position, Quaternion.identity);
            o.transform.parent = b.transform;
            b.SetPointer(o);
        }
        while (!bananaWasTouched)
        {
            yield return 0;
        }
        foreach (var b in allBananas)
        {
            b.DespawnPointer();
        }
        PickupTrigger.pickupTriggerEnter -= SetPickupTip;
        pathtoBananas.SetActive(false);

        yield return TeachMeOpenPlayerMenu();
        yield return TeachMeOpenInventory();

        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Tap on banana to eating it"));
        while (!bananaChoosedInventory)
        {
            yield return 0;
        }

        // This tip is passed as a raw string, not through Localization.GetTutorialLane.
        GameEvents.EventManager.Instance.SetStaticTip("Eat it");
        while (!bananaHasBeenEated)
        {
            yield return 0;
        }
        // Once the banana is eaten, the stats panel comes back and stats are reset before the
        // player is sent to the game screen.
        statsPanel.SetActive(true);
        PlayerStats.instance.SetDefaultStats();
        yield return OpenGameScreen();
    }

    /// <summary>
    /// Waits for TriggerScript.crouch, whose handler also shows the button and schedules Sit. It
    /// then adds the move effect and gesture to the button. crouched is set by any crouch toggle,
    /// including the automatic Sit 3 seconds later.
    /// </summary>
    IEnumerator Crouch()
    {
        pathToCave.SetActive(true);
        while (!crouch)
        {
            yield return 0;
        }
        RootMotion.Singleton<EffectController>.instance.CreateMove(CrouchButton, new Vector2(-.5f, .5f), CrouchButton.transform as RectTransform);
        HighlightObject(CrouchButton.transform, gestureRoot, 1, true);
        while (!crouched)
        {
            yield return 0;
        }
        pathToCave.SetActive(false);
    }

    /// <summary>
    /// Linear chain: bucket trigger, pickup, inventory, equip, water, then fresh water cooked at
    /// the pot and drunk. Each wait reads a flag set by a handler above, so a flag raised earlier
    /// than its step lets that step pass at once.
    /// </summary>
    IEnumerator TeachMeGetBucket()
    {
        while (!bucketFound)
        {
            yield return 0;
        }
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("WOW! Its a bucket!"));
        while (!bucketPickuped)
        {
            yield return 0;
        }

        yield return TeachMeOpenPlayerMenu();

        yield return TeachMeOpenInventory();

        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Equip bucket"));
        while (!bucketEquiped)
        {
            yield return 0;
        }
        InterfaceController.Instance._playerControls.controls.SetActive(true);

        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Tap on any water."));
        while (!waterGathered)
        {
            yield return 0;
        }
        
        PlayerStats.instance.StartStatsTick();
        PlayerStats.instance.SetDefaultStats();
        pathToPot.SetActive(true);
        // The pointer is spawned at holdest without a parent and despawned through SmartPool once
        // the cooking canvas opens.
        var point = SmartPool.Instance.Spawn(pointer, holdest.transform.position, Quaternion.identity);
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Come to") + " " + Localization.GetItemName("CookingPot"));
        while (CraftManager.nearestPot == null)
        {
            yield return 0;
        }
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Open cooking menu"));
        pathToPot.SetActive(false);
        HighlightObject(CookingCanvasOpenButton.transform, gestureRoot, 1);
        while(!CookingCanvas.activeSelf)
        {
            yield return 0;
        }
        SmartPool.Instance.Despawn(point);

        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Choose") + " " + Localization.GetItemName(AllItems.FreshWater.ToString()));
        // The null wait comes first, so the loop below never reads items from a missing slot; it
        // then waits until the active slot's first item is FreshWater.
        while (GameCook.CookingSystem.instance.activeCookingSlot == null)
        {
            yield return 0;
        }
        while (GameCook.CookingSystem.instance.activeCookingSlot.items[0].id != (int)AllItems.FreshWater)
        {
            yield return 0;
        }
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Press cook button"));
        while (!freshWaterGained)
        {
            yield return 0;
        }

        yield return TeachMeOpenPlayerMenu();

        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Drink pure water"));
        while (!freshWaterHasBeenDrinked)
        {
            yield return 0;
        }
        yield return OpenGameScreen();
    }

    IEnumerator TeachMeCraftAxe()
    {
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("You need axe"));
        yield return new WaitForSeconds(3f);

        yield return TeachMeOpenPlayerMenu();

        yield return TeachMeOpenCraft();
        // Called right after the craft tab is opened in this step.
        CraftManager.instance.CreatSlots(3);

        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Find axe and tap on it."));
        while (!axeChoosed)
        {
            yield return 0;
        }

        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Axe need a sharp stown, find it"));
        while (!sharpStoneChoosed)
        {
            yield return 0;
        }
        yield return OpenGameScreen();

        PickupTrigger.pickupTriggerEnter += SetPickupTip;
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("You need a stown for assembly"));
        // allStones is a deferred LINQ query, so the later cleanup loop runs FindObjectsOfType
        // again and visits the stones present at that moment.
        var allStones = FindObjectsOfType<DB_Core>().Where(item => item.items[0].id == (int)AllItems.SharpStone);
        foreach(var s in allStones)
        {
            var o = SmartPool.Instance.Spawn(pointer, s.transform.position, Quaternion.identity);
            o.transform.parent = s.transform;
            s.SetPointer(o);
        }
        while (!pickupStone)
        {
            yield return 0;
        }
        foreach (var s in allStones)
        {
            s.DespawnPointer();
        }
        PickupTrigger.pickupTriggerEnter -= SetPickupTip;

        yield return TeachMeOpenPlayerMenu();

        yield return TeachMeOpenCraft();

        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Press craft button."));
        HighlightObject(craftButton.transform, gestureRoot, 1);
        while (!sharpStoneCrafted)
        {
            yield return 0;
        }

        PickupTrigger.pickupTriggerEnter += SetPickupTip;
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Find 2 sticks"));
        var allSticks = FindObjectsOfType<DB_Core>().Where(item => item.items[0].id == (int)AllItems.Stick).ToList();
        foreach (var s in allSticks)
        {
            var o = SmartPool.Instance.Spawn(pointer, s.transform.position, Quaternion.identity);
            o.transform.parent = s.transform;
            s.SetPointer(o);
        }
        while (!pickupStick)
        {
            yield return 0;
        }
        foreach (var s in allSticks)
        {
            s.DespawnPointer();
        }
        PickupTrigger.pickupTriggerEnter -= SetPickupTip;

        yield return TeachMeOpenPlayerMenu();

        yield return TeachMeOpenCraft();
        // Reset so the earlier choice of the axe recipe cannot end this second wait; only a new
        // CraftManager.setInfo with Axe1 does.
        axeChoosed = false;
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Find axe and tap on it."));
        while (!axeChoosed)
        {
            yield return 0;
        }

        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Press craft button."));
        HighlightObject(craftButton.transform, gestureRoot, 1);
        while (!axeCrafted)
        {
            yield return 0;
        }

        yield return TeachMeOpenInventory();
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Tap on axe to equip it."));
        while (!axeChoosedInventory)
        {
            yield return 0;
        }
        // Raw string, not passed through Localization.
        GameEvents.EventManager.Instance.SetStaticTip(" equip  ");
        while (!axeHasBeenEquiped)
        {
            yield return 0;
        }
    }

    /// <summary>
    /// Shows the cave exit path, asks for battle mode, then waits for an item with id Tree to be
    /// added. It then asks for aggressive mode to be turned off again and ends only when
    /// isAgressive is false.
    /// </summary>
    IEnumerator TeachMeChoping()
    {
        leaveTheCavePath.SetActive(true);
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Leave tha cave!"));
        yield return new WaitForSeconds(3f);

        fasetUsage.SetActive(true);
        HighlightObject(AgrButton.transform, gestureRoot, 1);
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Turn on battle mode"));
        while (!isAgressive)
        {
            yield return 0;
        }

        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Tap on tree for chope"));

        while (!pickupTree)
        {
            yield return 0;
        }
        leaveTheCavePath.SetActive(false);
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Turn off agressive mode."));
        HighlightObject(AgrButton.transform, gestureRoot, 1);
        while (isAgressive)
        {
            yield return 0;
        }
    }

    /// <summary>
    /// Forces the sky to day 1 and waits until Day reaches 2, so the step ends after one in-game
    /// day boundary is crossed, however that happens.
    /// </summary>
    IEnumerator TeachMePlacing()
    {
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Find more stick and craft a tent"));
        while (!tentPlaced)
        {
            yield return 0;
        }
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Build it and sleep"));
        TOD_Sky.Instance.Cycle.Day = 1;
        while(TOD_Sky.Instance.Cycle.Day < 2)
        {
            yield return 0;
        }
    }

    /// <summary>
    /// Asks for battle mode first; attacked is cleared afterwards so that earlier melee attacks,
    /// such as during the lion fight, do not end the step.
    /// </summary>
    IEnumerator TeachMeAttack()
    {
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Hunting..."));
        yield return new WaitForSeconds(3f);
        HighlightObject(AgrButton.transform, gestureRoot, 1);
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Turn on battle mode"));
        while (!isAgressive)
        {
            yield return 0;
        }

        attacked = false;
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Tap on any object to attack."));
        while (!attacked)
        {
            yield return 0;
        }
    }

    /// <summary>
    /// Ends only when Meat has been added and aggressive mode is off again.
    /// </summary>
    IEnumerator TeachMeHunt()
    {
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Try to find some") + " " + Localization.GetItemName("Meat"));
        while (!meatPickuped)
        {
            yield return 0;
        }


        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Turn off agressive mode."));
        while (isAgressive)
        {
            yield return 0;
        }
    }

    IEnumerator TeachMeBoating()
    {
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Leave the cave and come to boat."));
        while (!isOnBort)
        {
            yield return 0;
        }
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Leave this island."));
    }

    /// <summary>
    /// TipsController is hidden once the stone is chosen, so no tip shows while waiting for the
    /// equip.
    /// </summary>
    IEnumerator TeachMeEquipSharpStone()
    {
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Tap on sharp stone to equip it."));
        while (!sharpStoneChoosedInventory)
        {
            yield return 0;
        }
        TipsController.instance.SetActive(false);
        while (!SharpStoneHasBeenEquiped)
        {
            yield return 0;
        }
    }

    /// <summary>
    /// Same pot flow as the end of TeachMeGetBucket but for RoastedMeat; this step shows statsPanel
    /// and starts the stats tick itself.
    /// </summary>
    IEnumerator TeachMeCook()
    {
        statsPanel.SetActive(true);
        PlayerStats.instance.StartStatsTick();
        PlayerStats.instance.SetDefaultStats();
        var point = SmartPool.Instance.Spawn(pointer, holdest.transform.position, Quaternion.identity);
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Come to") + " " + Localization.GetItemName("CookingPot"));
        while (CraftManager.nearestPot == null)
        {
            yield return 0;
        }
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Open cooking menu"));
        HighlightObject(CookingCanvasOpenButton.transform, gestureRoot, 1);
        while (!CookingCanvas.activeSelf)
        {
            yield return 0;
        }
        SmartPool.Instance.Despawn(point);
        
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Choose") + " " + Localization.GetItemName(AllItems.RoastedMeat.ToString()));
        while (GameCook.CookingSystem.instance.activeCookingSlot == null)
        {
            yield return 0;
        }
        Debug.Log("!!!!!!!!!!");
        while (GameCook.CookingSystem.instance.activeCookingSlot.items[0].id != (int)AllItems.RoastedMeat)
        {
            yield return 0;
        }
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Press cook button"));
        while (!roastedMeatGained)
        {
            yield return 0;
        }
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Выпей воду"));
        while (!roastedMeatGained)
        {
            yield return 0;
        }
    }

    IEnumerator TeachMeCraftSHarpStone()
    {
        // Slots are created before the tip asks the player to find the sharp stone.
        CraftManager.instance.CreatSlots(3);
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Find") + " " +
            Localization.GetItemName(AllItems.SharpStone.ToString())
            + " " + Localization.GetTutorialLane("and tap on it."));
        while (!sharpStoneChoosed)
        {
            yield return 0;
        }
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Press craft button."));
        HighlightObject(craftButton.transform, gestureRoot, 1);
        while (!sharpStoneCrafted)
        {
            yield return 0;
        }

    }

    /// <summary>
    /// Same pointer pattern as the banana step; ToList fixes which stones get pointers and are
    /// cleaned up.
    /// </summary>
    IEnumerator TeachMePickup()
    {
        PickupTrigger.pickupTriggerEnter += SetPickupTip;
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Come to stone."));

        var allStones = FindObjectsOfType<DB_Core>().Where((DB_Core item) => item.items[0].id == (int)AllItems.SharpStone).ToList();
        foreach(var s in allStones)
        {
            var o = SmartPool.Instance.Spawn(pointer, s.transform.position, Quaternion.identity);
            o.transform.parent = s.transform;
            s.SetPointer(o);
        }
        while (!pickupStone)
        {
            yield return 0;
        }
        foreach (var s in allStones)
        {
            s.DespawnPointer();
        }
        PickupTrigger.pickupTriggerEnter -= SetPickupTip;
    }

    /// <summary>
    /// back goes behind fastButtons and the gesture on top. The step ends when InventoryCanvas
    /// becomes active, after which only back is hidden.
    /// </summary>
    IEnumerator TeachMeOpenPlayerMenu()
    {
        HighlightObject(fastButtons.transform, back, -1);
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Open game menu."));
        fastButtons.SetActive(true);
        HighlightObject(fastButtons.transform, gestureRoot, 1);
        while (!InventoryCanvas.activeSelf)
        {
            yield return 0;
        }
        Unhightlight();
    }

    /// <summary>
    /// InventoryTab is hidden first so an already open tab cannot end the wait at once; the player
    /// has to open it again.
    /// </summary>
    IEnumerator TeachMeOpenInventory()
    {
        InventoryTab.SetActive(false);
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Open Inventory panel."));
        HighlightObject(InventoryTabButton.transform, gestureRoot, 1);
        while (!InventoryTab.activeSelf)
        {
            yield return 0;
        }
    }

    /// <summary>
    /// CraftTab is hidden first for the same reason, so only opening it again ends the wait.
    /// </summary>
    IEnumerator TeachMeOpenCraft()
    {
        CraftTab.SetActive(false);
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Open craft menu."));
        HighlightObject(craftMenuButton.transform, gestureRoot, 1);
        while (!CraftTab.activeSelf)
        {
            yield return 0;
        }
    }

    /// <summary>
    /// The check runs before the first yield, so if GameCanvas is already active the step ends in
    /// the same frame.
    /// </summary>
    IEnumerator OpenGameScreen()
    {
        HighlightObject(ClosePlayerTabButton.transform, gestureRoot, 1);
        GameEvents.EventManager.Instance.SetStaticTip(Localization.GetTutorialLane("Go back to Game Screen."));
        
        while (!GameCanvas.activeSelf)
        {
            yield return 0;
        }
    }

    /// <summary>
    /// moveTime sums every frame with a nonzero move axis, not one continuous run: for example, 0.6
    /// s of input, a pause, then 0.5 s more gives 1.1 and ends the step. The test is strict, so
    /// exactly 1 s is not enough. Unhightlight runs on each input frame, so back disappears as soon
    /// as the player moves.
    /// </summary>
    IEnumerator MoveCheck()
    {
        float moveTime = 0f;
        while (true)
        {
            if (CnInputManager.GetAxis(ThirdPersonUserControl.instance.horizontalAxisMove) != 0 || CnInputManager.GetAxis(ThirdPersonUserControl.instance.verticalAxisMove) != 0)
            {
                moveTime += Time.deltaTime;
                Unhightlight();
            }
            if(moveTime > 1f)
            {
                break;
            }
            yield return 0;
        }
    }

    /// <summary>
    /// Same as MoveCheck but on the camera axes, with a 0.5 second threshold.
    /// </summary>
    IEnumerator RotateCheck()
    {
        float moveTime = 0f;
        while (true)
        {
            if (CnInputManager.GetAxis(ThirdPersonUserControl.instance.horizontalAxisCamera) != 0 || CnInputManager.GetAxis(ThirdPersonUserControl.instance.verticalAxisCamera) != 0)
            {
                moveTime += Time.deltaTime;
                Unhightlight();
            }
            if (moveTime > .5f)
            {
                break;
            }
            yield return 0;
        }
    }
    
    /// <summary>
    /// Moves an overlay under the target's parent with sibling index equal to the target's index
    /// plus priority. Unity UI draws later siblings on top, so 1 places it over the target and -1
    /// behind it. For example, a button at index 4 gives the gesture index 5 and back index 3.
    /// </summary>
    void HighlightObject(Transform targetTranform, Transform objTransform, int priority, bool setParent = false)
    {
        objTransform.gameObject.SetActive(true);
        objTransform.SetParent(targetTranform.parent);
        objTransform.SetSiblingIndex(targetTranform.GetSiblingIndex() + priority);
        // Only the overlay placed on top is moved to the target's position; with -1 the overlay
        // keeps its own position.
        if(priority == 1)
        {
            objTransform.position = targetTranform.position;
        }
        // With setParent the overlay then becomes a child of the target and moves with it;
        // SetParent keeps the world position by default.
        if(setParent)
        {
            objTransform.SetParent(targetTranform);
        }
        // Reparenting keeps world scale by changing localScale, so it is reset to one after the
        // moves.
        objTransform.localScale = Vector3.one;
    }
    
    /// <summary>
    /// Hides only back; gestureRoot stays visible where HighlightObject last put it.
    /// </summary>
    void Unhightlight()
    {
        back.gameObject.SetActive(false);
    }
}
