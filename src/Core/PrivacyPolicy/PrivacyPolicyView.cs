using System;
using UnityEngine;
using UnityEngine.UI;

namespace Core.PrivacyPolicy
{
	/// <summary>
	/// The privacy-policy dialog: the agreement text, a button that opens the policy and one that
	/// agrees to it (and closes the dialog).
	/// </summary>
	public class PrivacyPolicyView : MonoBehaviour
	{
		[SerializeField] private GameObject _panel;
		[SerializeField] private Text _text;
		[SerializeField] private Button _policyButton;
		[SerializeField] private Button _agreeButton;

		private Action _policyCallback;
		private Action _agreeCallback;

		private void Awake()
		{
			_policyButton.onClick.AddListener(() => _policyCallback());
			_agreeButton.onClick.AddListener(Agree);
		}

		/// <summary>
		/// Without a text the dialog keeps the one it has.
		/// </summary>
		public void Show(string text, Action policyCallback, Action agreeCallback)
		{
			if (text != null)
				_text.text = text;
			_policyCallback = policyCallback;
			_agreeCallback = agreeCallback;
			_panel.SetActive(true);
		}

		private void Agree()
		{
			_panel.SetActive(false);
			_agreeCallback();
		}
	}
}
