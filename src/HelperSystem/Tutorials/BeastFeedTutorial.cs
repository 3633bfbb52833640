/*
 * Feeding tutorial for a tamed beast: Update reports PetHungerLess70part0 once hunger falls to 70%
 * or the beast has no health. Each completed message advances progress, clicking the inventory
 * button and reporting the next event for all but the last two steps. The final event is reported
 * once the first event is recorded and the player views the description of a consumable from the
 * allowed list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace HelperSystem.Tutorials
{
	public class BeastFeedTutorial : BaseTutorial
	{
		[SerializeField]
		private Button _inventoryButton;

		private List<int> _validItems = new List<int>
		{
			(int)GameItems.AllItems.BandageBeast,
			(int)GameItems.AllItems.Antibiotic,
			(int)GameItems.AllItems.MedKit,
			(int)GameItems.AllItems.HealBeast,
			(int)GameItems.AllItems.StopWatch,
			(int)GameItems.AllItems.RawBeef,
			(int)GameItems.AllItems.RawMeet,
			(int)GameItems.AllItems.Mushroom,
			(int)GameItems.AllItems.FoodHerbalistic,
			(int)GameItems.AllItems.FoodCon,
			(int)GameItems.AllItems.Chips,
			(int)GameItems.AllItems.OldCookedBeef
		};

		private const float HUNGER_PERCENT = 0.7f;

		protected override void OnEnable()
		{
			base.OnEnable();

			GameEvents.EventManager.Instance.OnSetupItemDescription += OnSetupItemDescriptionHandler;
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			GameEvents.EventManager.Instance.OnSetupItemDescription -= OnSetupItemDescriptionHandler;

		}

		protected override void OnCompleteConditionHandler(HelperMessageType msg)
		{
			if(_messageTypes.Contains(msg))
			{
				_progress ++;

				// Progress rises before the check; with four events, completions 1 and 2 click the
				// button and report events 1 and 2, completion 3 reports nothing and completion 4
				// disables.
				if(_progress < _eventTypes.Count - 1)
				{
				   _inventoryButton.onClick.Invoke();
					HelperController.Instance.EventListener.ReportEvent(_eventTypes[_progress]);
				}

				if(_progress >= _eventTypes.Count)
				{
					enabled = false;
					return;
				}
			}
		}

		void Update()
		{
			if(PlayerStats.instance == null) return;

			if(PlayerStats.instance.TamedBeast == null) return;

			// Stays silent while hunger is above 0.7 and the beast lives; otherwise reports every
			// frame, which the listener deduplicates.
			if(PlayerStats.instance.BeastHunger.Percents > HUNGER_PERCENT && PlayerStats.instance.TamedBeast.Health.CurrentValue > 0) return;

			HelperController.Instance.EventListener.ReportEvent(HelperEventType.PetHungerLess70part0);
		}

		private void OnSetupItemDescriptionHandler(int itemID)
		{
			if(!HelperController.Instance.EventListener.IsRecieved(_eventTypes[0])) return;

			var itemData = BalanceManager.GetItemData(itemID);

			foreach(GameItems.ItemTypes item in itemData.itemType)
			{
				if(item == GameItems.ItemTypes.Consumable &&  _validItems.Contains(itemID)) HelperController.Instance.EventListener.ReportEvent(_eventTypes[_eventTypes.Count - 1]);
			}
		}
	}
}
