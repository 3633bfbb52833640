/*
 * Base for tutorial components that step through helper messages: each completed message found in
 * _messageTypes reports the next event from _eventTypes to the listener and advances _progress. On
 * setup it disables itself if any related message or its own last message is already complete;
 * otherwise it resets progress, recorded events and shown messages to restart. Its
 * HelperController subscriptions exist only while the component is enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HelperSystem.Tutorials
{
	public abstract class BaseTutorial : MonoBehaviour
	{
		[SerializeField, Tooltip("Must be in track order")]
		protected List<HelperMessageType> _messageTypes;
		[SerializeField, Tooltip("Must be in track order")]
		protected List<HelperEventType> _eventTypes;

		[SerializeField, Tooltip("events that disable this tutorial(coupled)")]
		protected List<HelperMessageType> _relatedEvents;
		
		protected int _progress;

		protected virtual void Awake()
		{
		}

		protected bool IsRelatedEventsComplete()
		{
			for (int i = 0; i < _relatedEvents.Count; i++) {
				if(HelperController.Instance.IsComplete(_relatedEvents[i])) return true;
			}

			return false;
		}

		protected void ClearProgress()
		{
			_progress = 0;

			for (int i = 0; i < _eventTypes.Count; i++) {
				HelperController.Instance.EventListener.RemoveEvent(_eventTypes[i]);	
			}

			for (int i = 0; i < _messageTypes.Count; i++) {
				HelperController.Instance.RemoveFromShown(_messageTypes[i]);
			}
		}

		protected virtual void OnEnable()
		{
			HelperController.Instance.OnCompleteCondition += OnCompleteConditionHandler;
			HelperController.Instance.OnSetupConfig += OnSetupConfigHandler;
		}

		protected virtual void OnDisable()
		{
			HelperController.Instance.OnCompleteCondition -= OnCompleteConditionHandler;
			HelperController.Instance.OnSetupConfig -= OnSetupConfigHandler;
		}

		protected virtual void OnCompleteConditionHandler(HelperMessageType msg)
		{
			// Example with two events: the first matching completion reports event 0, the second
			// reports event 1, the third disables the tutorial.
			if(_messageTypes.Contains(msg))
			{
				if(_progress < _eventTypes.Count)
				{
					HelperController.Instance.EventListener.ReportEvent(_eventTypes[_progress]);
				}
				else
				{
					enabled = false;
					return;
				}

				_progress ++;
			}
		}

		protected virtual void OnSetupConfigHandler()
		{
			if(IsRelatedEventsComplete())
			{
				enabled = false;
				return;
			}

			// Reads the last element, so _messageTypes must not be empty here.
			if(HelperController.Instance.IsComplete(_messageTypes[_messageTypes.Count - 1]))
			{
				enabled = false;
				return;
			}

			ClearProgress();
		}
	}
}
