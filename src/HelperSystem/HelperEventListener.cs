/*
 * Records which helper events have happened, as a set keyed by event id. The constructor
 * subscribes handlers to input, map, placement, crafting, inventory, equip, taming, fishing and
 * level-up signals, turning them into recorded events, while UpdateLoop polls player stats, pet
 * state and thirst on every call. Tutorials report events through ReportEvent, query them with
 * IsRecieved and drop them with RemoveEvent, so an event can be recorded again only after removal
 * or Clean.
 */
using System;
using System.Collections.Generic;
using AI;
using HelperSystem.Data;

namespace HelperSystem
{
	public class HelperEventListener
	{
		/// <summary>
		/// Used as a set: the key is the enum cast to int and the value is the same event; AddEvent
		/// keeps each key at most once.
		/// </summary>
		Dictionary<int, HelperEventType> _recievedEvents;

		/// <summary>
		/// Item ids are looked up from item names through BalanceManager once per instance, when
		/// the listener is constructed.
		/// </summary>
		private readonly int ID_BED = BalanceManager.NameToId(GameItems.AllItems.Bed.ToString()); 
		private readonly int ID_WORK_TABLE = BalanceManager.NameToId(GameItems.AllItems.WorkTable.ToString());
		private readonly int ID_COOKING_FIRE = BalanceManager.NameToId(GameItems.AllItems.CookingFire.ToString());
		private readonly int ID_STONE_CUTTER = BalanceManager.NameToId(GameItems.AllItems.StoneCutter.ToString());
		private readonly int ID_SMITHY = BalanceManager.NameToId(GameItems.AllItems.Smithy.ToString());
		private readonly int ID_BOW0 = BalanceManager.NameToId(GameItems.AllItems.MakeshiftWoodenBow.ToString());
		private readonly int ID_BOW1 = BalanceManager.NameToId(GameItems.AllItems.MakeshiftBoneBow.ToString());
		private readonly int ID_FISHING_ROD = BalanceManager.NameToId(GameItems.AllItems.CaneFishingRod.ToString());
		private readonly int ID_BUCKET = BalanceManager.NameToId(GameItems.AllItems.Bucket.ToString());
		private readonly int ID_FRESH_WATER = BalanceManager.NameToId(GameItems.AllItems.FreshWater.ToString());
		private readonly int ID_BAD_WATER = BalanceManager.NameToId(GameItems.AllItems.BadWater.ToString());

		/// <summary>
		/// Wall and roof ids are literal numbers rather than name lookups; only list membership is
		/// checked.
		/// </summary>
		private readonly List<int> ID_WALLS = new List<int>
		{
			40, 85, 94
		};

		private readonly List<int> ID_ROOFS = new List<int>
		{
			42, 75 , 81, 122, 123
		};

		private readonly List<int> ID_MELEE_WEAPONS = new List<int>
		{
			BalanceManager.NameToId(GameItems.AllItems.MakeshiftBoneAxe.ToString()),
			BalanceManager.NameToId(GameItems.AllItems.MakeshiftBoneKnife.ToString()),
			BalanceManager.NameToId(GameItems.AllItems.MakeshiftBoneMace.ToString()),
			BalanceManager.NameToId(GameItems.AllItems.MakeshiftBoneMachete.ToString()),
			BalanceManager.NameToId(GameItems.AllItems.MakeshiftBonePickaxe.ToString()),
			BalanceManager.NameToId(GameItems.AllItems.MakeshiftBoneSpear.ToString()),
			BalanceManager.NameToId(GameItems.AllItems.MakeshiftWoodenMace.ToString()),
			BalanceManager.NameToId(GameItems.AllItems.MakeshiftStoneSpear.ToString()),
			BalanceManager.NameToId(GameItems.AllItems.MakeshiftStoneAxe.ToString()),
			BalanceManager.NameToId(GameItems.AllItems.MakeshiftStoneKnife.ToString()),
			BalanceManager.NameToId(GameItems.AllItems.MakeshiftStoneMachete.ToString()),
			BalanceManager.NameToId(GameItems.AllItems.MakeshiftStonePickaxe.ToString())
		};

		/// <summary>
		/// Codes compared in OnCraftCategoryCreated; 0 has no case there, so it records nothing.
		/// </summary>
		private const int CATEGORY_ALL = 0;
		private const int CATEGORY_ARMOR = 2;
		private const int CATEGORY_WEAPONS = 3;
		private const int CATEGORY_CONSUMABLES = 4;
		private const int CATEGORY_CONSTRUCTIONS = 5;

		private const string TAG_WATER = "Water";

		/// <summary>
		/// Last beast reported by OnTameBeast; CheckPet reads its health and OnTameBeastHandler
		/// compares the new beast with it.
		/// </summary>
		private SmartAI _cachedTamedBeast;
		/// <summary>
		/// One-way latches set by crafting a bucket or receiving water; once set, CheckThirst stops
		/// raising the matching hint, and nothing here resets them.
		/// </summary>
		private bool _isBucketCrafted;
		private bool _isWaterRecieved;

		private HelperDetectionData<EnvironmentObject> _resourceCache = new HelperDetectionData<EnvironmentObject>();

		public HelperEventListener ()
		{
			_recievedEvents = new Dictionary<int, HelperEventType> ();

			UserControl.onSetCrouch += OnCrouchRecieved;
			UserControl.onSetRun += OnRunRecieved;

			GameEvents.EventManager.Instance.onMapOpened += OnMapOpened;

			GameEvents.EventManager.Instance.onItemPlaced += OnItemPlacedHandler;
			GameEvents.EventManager.Instance.onFastUsageOpened += OnFastUsageOpened;
			GameEvents.EventManager.Instance.onCraftSlotCreated += OnCraftCategoryCreated;

			GameEvents.EventManager.Instance.onItemSelectedToPlace += OnItemSelectedToPlaceHandler;
			GameEvents.EventManager.Instance.onCraftItemInfoSet += OnCraftItemInfoSetHandler;
			GameEvents.EventManager.Instance.onItemAdded += OnItemAddedHandler;
			PickupTrigger.OnIconAdded += PickupTrigger_OnIconAdded;
			GameEvents.EventManager.Instance.onEquip += OnEquipHandler;
			GameEvents.EventManager.Instance.OnTameBeast += OnTameBeastHandler;
			GameEvents.EventManager.Instance.OnSelectBrokenTameRod += OnSelectBrokenTameRodHandler;

			Fishing.FishingSystem.OnTutorialWaitTap += FishingWaitForTapHandler;
			Fishing.FishingSystem.OnTutorialCompleteTap += FishingSystem_OnTutorialCompleteTap;

			PlayerStats.onPlayerLevelUp += OnPlayerLevelUpHandler;

			GameItems.CraftManager.itemCrafted += OnItemCrafted;
		}

		public void ReportEvent(HelperEventType eventType)
		{
			AddEvent(eventType);
		}

		private void AddEvent(HelperEventType recievedEvent)
		{
			// Dictionary.Add throws on an existing key, so this check makes repeated reports
			// harmless.
			if(!IsRecieved(recievedEvent))
			{
				_recievedEvents.Add((int)recievedEvent, recievedEvent);
			}
		}

		public bool IsRecieved(HelperEventType eventType)
		{
			return _recievedEvents.ContainsKey((int)eventType);
		}

		public void RemoveEvent(HelperEventType eventType)
		{
			// Removing an event that isn't recorded does nothing; removal lets it be recorded
			// again later.
			_recievedEvents.Remove((int)eventType);
		}

		public void Clean()
		{
			_recievedEvents.Clear();
		}

		private bool PlayerHasItem(int id)
		{
			// An item counts as held only when its record exists with a positive count, so a
			// zero-count record is treated as none.
			bool hasItem = false;
			var record =  InventoryDB.inventoryDB.GetRecord(id);
			hasItem = record != null && record.count > 0;

			return hasItem;
		}

		/// <summary>
		/// Each call re-evaluates stats, pet and thirst in that order; each check returns early
		/// when PlayerStats.instance is null.
		/// </summary>
		public void UpdateLoop()
		{
			CheckStats();
			CheckPet();
			CheckThirst();
		}

		private void CheckStats()
		{
			if(PlayerStats.instance == null) return;

			CheckStat(PlayerStats.instance.IsCriticalFood(), HelperEventType.StatsCriticalFood, HelperEventType.StatsLowFood);
			CheckStat(PlayerStats.instance.IsCriticalHealth(), HelperEventType.StatsCriticalHealth, HelperEventType.StatsLowHealth);
			CheckStat(PlayerStats.instance.IsCriticalMadness(), HelperEventType.StatsCriticalMadness, HelperEventType.StatsLowMadness);
			CheckStat(PlayerStats.instance.IsCriticalWater(), HelperEventType.StatsCriticalWater, HelperEventType.StatsLowWater);
		}

		private void CheckStat(PlayerStats.StatsState currentState, HelperEventType criticalStateEvent, HelperEventType lowStateEvent)
		{
			// Low records the low event and Critical the critical one; Allright removes both so
			// they can fire again on the next drop. Low and Critical don't remove each other, so a
			// stat going low then critical leaves both recorded; other states change nothing.
			switch(currentState)
			{
				case PlayerStats.StatsState.Low:
				AddEvent(lowStateEvent);
				break;

				case PlayerStats.StatsState.Critical:
				AddEvent(criticalStateEvent);
				break;

				case PlayerStats.StatsState.Allright:
				RemoveEvent(criticalStateEvent);
				RemoveEvent(lowStateEvent);
				
				break;
			}
		}

		private void CheckPet()
		{
			if(PlayerStats.instance == null) return;

			// Does nothing until OnTameBeast has supplied a beast.
			if(_cachedTamedBeast == null) return;

			var petHealth = _cachedTamedBeast.Health.Percents;
			// Example: pet health 0.4 and beast hunger 0.3 record PetHealthLess50 and
			// PetHungerLess50; at health 0 both health events are recorded but no hunger event,
			// since those need a living pet.
			if(petHealth < 0.5f)
			{
				AddEvent(HelperEventType.PetHealthLess50);
			}

			if(petHealth <= 0)
			{
				AddEvent(HelperEventType.PetHealthLess0);
			}

			if(PlayerStats.instance.BeastHunger.Percents <= 0.5f && petHealth > 0)
			{
				AddEvent(HelperEventType.PetHungerLess50);
			}

			if(PlayerStats.instance.BeastHunger.Percents <= 0f && petHealth > 0)
			{
				AddEvent(HelperEventType.PetHungerLess100);
			}
		}

		private void CheckThirst()
		{
			if(PlayerStats.instance == null) return;

			// Example: water at 0.45 with no bucket crafted or held records ThirstCreateBucket; at
			// 0.3 or lower with neither water item held, ThirstPickWater is recorded too unless
			// water was received before.
			if(!_isBucketCrafted && PlayerStats.instance.Water.Percents <= 0.5f && !PlayerHasItem(ID_BUCKET))
			{
				AddEvent(HelperEventType.ThirstCreateBucket);
			}

			if(!_isWaterRecieved && PlayerStats.instance.Water.Percents <= 0.3f && !PlayerHasItem(ID_BAD_WATER) && !PlayerHasItem(ID_FRESH_WATER))
			{
				AddEvent(HelperEventType.ThirstPickWater);
			}
		}

		/// <summary>
		/// The toggle state is ignored: any crouch change counts, as does any run change below.
		/// </summary>
		private void OnCrouchRecieved(bool obj)
		{
			AddEvent(HelperEventType.Crouch);
		}

		private void OnRunRecieved(bool obj)
		{
			AddEvent(HelperEventType.Run);
		}

		/// <summary>
		/// isOpened is not checked, so closing the map also records the event.
		/// </summary>
		private void OnMapOpened(bool isOpened)
		{
			AddEvent(HelperEventType.MapOpened);
		}

		/// <summary>
		/// Only these five ids record an event; any other placed item is ignored.
		/// </summary>
		private void OnItemPlacedHandler(int id)
		{
			if(id == ID_BED)
			{
				AddEvent(HelperEventType.BedPlaced);
			}
			else if (id == ID_COOKING_FIRE)
			{
				AddEvent(HelperEventType.WorkbenchEatPlaced);
			}
			else if (id == ID_SMITHY)
			{
				AddEvent(HelperEventType.WorkbenchSmithyPlaced);
			}
			else if (id == ID_STONE_CUTTER)
			{
				AddEvent(HelperEventType.WorkbenchStonePlaced);
			}
			else if (id == ID_WORK_TABLE)
			{
				AddEvent(HelperEventType.WorkbenchWoodPlaced);
			}
		}

		private void OnFastUsageOpened(bool isOpened)
		{
			if(isOpened)
			{
				AddEvent(HelperEventType.FastUsageOpened);
			}
		}

		private void OnCraftCategoryCreated(int categoryType)
		{
			switch(categoryType)
			{
				case CATEGORY_CONSTRUCTIONS:
					AddEvent(HelperEventType.InventoryOpenConstructions);
					break;
				case CATEGORY_ARMOR:
					AddEvent(HelperEventType.InventoryOpenArmor);
					break;
				case CATEGORY_CONSUMABLES:
					AddEvent(HelperEventType.InventoryOpenEat);
					break;
				case CATEGORY_WEAPONS:
					AddEvent(HelperEventType.InventoryOpenWeapons);
					break;
			}
		}

		private void OnItemSelectedToPlaceHandler(int itemID)
		{
			if(ID_WALLS.Contains(itemID))
			{
				AddEvent(HelperEventType.WallPicked);
			}

			if(ID_ROOFS.Contains(itemID))
			{
				AddEvent(HelperEventType.RoofPicked);
			}
		}

		/// <summary>
		/// Checks are independent rather than else-if, so one id may record several events.
		/// </summary>
		private void OnEquipHandler(int id)
		{
			if(id == ID_BOW0 || id == ID_BOW1)
			{
				AddEvent(HelperEventType.EqupBow);
			}

			if(id == ID_FISHING_ROD)
			{
				AddEvent(HelperEventType.EquipFishingRod);
			}

			if(id == ID_BUCKET)
			{
				AddEvent(HelperEventType.EquipBucket);
			}

			if(ID_MELEE_WEAPONS.Contains(id))
			{
				AddEvent(HelperEventType.EquipMeleeWeapon);
			}
		}

		/// <summary>
		/// Any icon added by the pickup trigger counts as resource detection.
		/// </summary>
		void PickupTrigger_OnIconAdded ()
		{
			AddEvent(HelperEventType.DetectResource);
		}

		/// <summary>
		/// Recorded only while the FishingSystem singleton reports its tutorial as active; the
		/// swipe handler below uses the same gate.
		/// </summary>
		private void FishingWaitForTapHandler()
		{
			if(GALMEZA.Patterns.Singleton<Fishing.FishingSystem>.Instance.IsFishTutorualActive)
				AddEvent(HelperEventType.FishingTap);
		}

		private void FishingSystem_OnTutorialCompleteTap()
		{
			if(GALMEZA.Patterns.Singleton<Fishing.FishingSystem>.Instance.IsFishTutorualActive)
				AddEvent(HelperEventType.FishingSwipe);
		}

		/// <summary>
		/// Every selection records CraftItemSelected; the bed additionally records BedPicked.
		/// </summary>
		private void OnCraftItemInfoSetHandler(int itemID)
		{
			if(itemID == ID_BED)
			{
				AddEvent(HelperEventType.BedPicked);
			}

			AddEvent(HelperEventType.CraftItemSelected);
		}

		private void OnPlayerLevelUpHandler()
		{
			AddEvent(HelperEventType.PlayerLevelUp);
		}

		void OnTameBeastHandler (AI.SmartAI beast)
		{
			// A null beast after a cached one records PetLost; any non-null beast, even a later
			// one, records PetFirstTame, which like every event is kept once. The cache is updated
			// last so this comparison sees the previous beast.
			if(beast == null && _cachedTamedBeast != null)
			{
				AddEvent(HelperEventType.PetLost);
			}
			else if(beast != null)
			{
				AddEvent(HelperEventType.PetFirstTame);
			}
			_cachedTamedBeast = beast;

		}

		private void OnSelectBrokenTameRodHandler(){
			AddEvent(HelperEventType.SelectBrokenTameRod);
		}

		private void OnItemCrafted(int id)
		{
			// Only the bucket id sets the latch; other crafted items are ignored.
			if(id == ID_BUCKET) _isBucketCrafted = true;
		}

		private void OnItemAddedHandler(int id, int count)
		{
			// Either water item, in any count, sets the latch; count is not used.
			if(id == ID_FRESH_WATER) _isWaterRecieved = true;
			if(id == ID_BAD_WATER) _isWaterRecieved = true;
		}

		private bool DetectResources(UnityEngine.Collider col)
		{
			// Returns true only when this call records DetectResource for a rock or tree; once
			// recorded, it returns false before the cache lookup.
			if(IsRecieved(HelperEventType.DetectResource)) return false;

   			var environmentObj = _resourceCache.GetResource(col);

   			if(environmentObj == null) return false;

            if(environmentObj.objectType == GameItems.DamageType.Rock || environmentObj.objectType == GameItems.DamageType.Tree)
			{
				AddEvent(HelperEventType.DetectResource);
				return true;
			}

			return false;
		}
	}
}
