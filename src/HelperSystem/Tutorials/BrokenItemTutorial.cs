/*
 * Tutorial that reacts when a tracked equipped item breaks: unless its first message is already
 * complete, it reports the first event, calls CraftManager.CreatSlots(0) and advances progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameItems;

namespace HelperSystem.Tutorials
{
	public class BrokenItemTutorial : BaseTutorial
	{
		[SerializeField]
		private List<AllItems> _trackedItems;

		private List<int> _fastTrackedItems;

		protected override void Awake()
		{
			base.Awake();

			// Enum values are converted to ints once so break events can be matched directly by
			// id.
			_fastTrackedItems = new List<int>(_trackedItems.Count);

			for (int i = 0; i < _trackedItems.Count; i++) {
				_fastTrackedItems.Add((int)_trackedItems[i]);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			GameEvents.EventManager.Instance.OnEquipedItemBreak += OnEquipedItemBreakHandler;
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			GameEvents.EventManager.Instance.OnEquipedItemBreak -= OnEquipedItemBreakHandler;
		}

		void OnEquipedItemBreakHandler(int itemID)
		{
			if(_fastTrackedItems.Contains(itemID) && !HelperController.Instance.IsComplete(_messageTypes[0]))
			{
				HelperController.Instance.EventListener.ReportEvent(_eventTypes[0]);
				GameItems.CraftManager.instance.CreatSlots(0);
				_progress ++;
			}
		}
	}
}
