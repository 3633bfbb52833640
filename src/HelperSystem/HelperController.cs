using System;
using System.Collections.Generic;
using GameUI.Misc;
using HelperSystem.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace HelperSystem
{
	/// <summary>
	/// The helper: its listener collects what happens in the game into events (ticked each frame), and for each event
	/// received the message of the same value is shown, once, in the order of the config (Resources/Helper/HelperMessages).
	/// The player's tap on the message completes it. The completed messages are kept in PlayerPrefs.
	/// </summary>
	public class HelperController : SingletonMonoBehaviour<HelperController>
	{
		private const string CONFIG_PATH = "Helper/HelperMessages";
		private const string SHOWN_KEY = "HelperShown";

		[SerializeField]
		private GameObject _panel;
		[SerializeField, Tooltip("One per HelperUIPositionType")]
		private TextUITyper[] _typers;
		[SerializeField]
		private GameObject _highlight;
		[SerializeField]
		private Animator _gesture;

		private List<HelperMessageData> _messages = new List<HelperMessageData>();
		private List<int> _shown = new List<int>();
		private HelperMessageData _current;

		public HelperEventListener EventListener { get; private set; }

		public event Action<HelperMessageType> OnCompleteCondition;
		public event Action<HelperMessageType> OnCompleteAction;
		public event Action OnSetupConfig;

		protected override void OnAwake()
		{
			EventListener = new HelperEventListener();

			string shown = PlayerPrefs.GetString(SHOWN_KEY, string.Empty);
			foreach (string id in shown.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				_shown.Add(int.Parse(id));
			}
			_panel.SetActive(false);
		}

		void Start()
		{
			var config = Resources.Load<TextAsset>(CONFIG_PATH);
			_messages = JsonConvert.DeserializeObject<List<HelperMessageData>>(config.text, new StringEnumConverter());

			if (OnSetupConfig != null)
			{
				OnSetupConfig();
			}
		}

		void Update()
		{
			EventListener.UpdateLoop();

			if (_current != null) return;

			foreach (var message in _messages)
			{
				if (!IsComplete(message.MessageID) && EventListener.IsRecieved((HelperEventType)message.MessageID))
				{
					Show(message);
					break;
				}
			}
		}

		public bool IsComplete(HelperMessageType messageType)
		{
			return _shown.Contains((int)messageType);
		}

		public void RemoveFromShown(HelperMessageType messageType)
		{
			_shown.Remove((int)messageType);
			SaveShown();
		}

		/// <summary>
		/// Starts the helper again: no message complete, no event received, nothing shown.
		/// </summary>
		public void CleanTutorial()
		{
			_shown.Clear();
			SaveShown();
			EventListener.Clean();
			Hide();
		}

		/// <summary>
		/// The message's button: the shown message is complete.
		/// </summary>
		public void Btn_complete()
		{
			if (_current == null) return;

			var messageType = _current.GetHelperMessageID();
			_shown.Add((int)messageType);
			SaveShown();
			Hide();

			if (OnCompleteCondition != null)
			{
				OnCompleteCondition(messageType);
			}

			if (OnCompleteAction != null)
			{
				OnCompleteAction(messageType);
			}
		}

		private void Show(HelperMessageData message)
		{
			_current = message;
			_panel.SetActive(true);

			for (int i = 0; i < _typers.Length; i++)
			{
				_typers[i].gameObject.SetActive(i == (int)message.PositionID);
			}
			_typers[(int)message.PositionID].TypeText(Localization.GetValueWithinCategory(message.LocalizationKey), message.TypingSpeed);

			_highlight.SetActive(message.IsHighlightActive);
			_highlight.transform.localPosition = message.HighlightOffset;
			_highlight.transform.localScale = new Vector3(message.HighlightScale.x, message.HighlightScale.y, 1f);

			_gesture.gameObject.SetActive(message.IsGestureActive);
			_gesture.transform.localPosition = message.GestureOffset;
			if (message.IsGestureActive)
			{
				_gesture.Play(message.Gesture.ToString());
			}
		}

		private void Hide()
		{
			_current = null;
			_panel.SetActive(false);
		}

		private void SaveShown()
		{
			PlayerPrefs.SetString(SHOWN_KEY, string.Join(",", _shown));
		}
	}
}
