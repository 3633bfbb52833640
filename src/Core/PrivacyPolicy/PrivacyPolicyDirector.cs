using System;
using Core.TextLoad;
using UnityEngine;

namespace Core.PrivacyPolicy
{
	/// <summary>
	/// Asks the player to agree to the privacy policy. The policy config (its version and link) comes
	/// from its URL, or from Resources when no URL is given; the agreement text, per language, from
	/// Resources. The version agreed to is kept in PlayerPrefs: a newer version asks again.
	/// Subscribers hear true once the player has agreed (now or on an earlier launch), false when the
	/// config could not be loaded.
	/// </summary>
	public class PrivacyPolicyDirector
	{
		private const string AGREED_VERSION_KEY = "PrivacyPolicyAgreedVersion";
		private const string AGREEMENT_CONFIG = "Configs/PrivacyPolicy/AgreementConfig";

		private ITextLoader<PrivacyPolicyConfig> _configLoader;
		private ITextLoader<AgreementConfig> _agreementLoader;
		private PrivacyPolicyConfig _config;
		private Action<bool> _agreementCallback;

		public bool IsAgreementConfirmed
		{
			get
			{
				return PlayerPrefs.HasKey(AGREED_VERSION_KEY)
					&& (_config == null || PlayerPrefs.GetInt(AGREED_VERSION_KEY) >= _config.Version);
			}
		}

		public void Initialize(string configUrl, string configResources, string agreementResources = AGREEMENT_CONFIG)
		{
			if (string.IsNullOrEmpty(configUrl))
				_configLoader = new ResourcesTextLoader<PrivacyPolicyConfig>(configResources);
			else
				_configLoader = new WebTextLoader<PrivacyPolicyConfig>(configUrl);
			_agreementLoader = new ResourcesTextLoader<AgreementConfig>(agreementResources);
		}

		/// <summary>
		/// A callback subscribed again is still called once.
		/// </summary>
		public void Subscribe(Action<bool> agreementCallback)
		{
			_agreementCallback -= agreementCallback;
			_agreementCallback += agreementCallback;
		}

		public void LoadAndShow()
		{
			_configLoader.Load(isLoaded =>
			{
				if (!isLoaded || _configLoader.Value == null)
				{
					RaiseAgreement(false);
					return;
				}

				_config = _configLoader.Value;
				if (IsAgreementConfirmed)
					RaiseAgreement(true);
				else
					_agreementLoader.Load(Show);
			});
		}

		private void Show(bool isAgreementLoaded)
		{
			string text = null;
			if (isAgreementLoaded && _agreementLoader.Value != null)
				_agreementLoader.Value.AgreementLocalizations.TryGetValue(Localization.GetCultureCode(), out text);

			UnityEngine.Object.FindObjectOfType<PrivacyPolicyView>().Show(text, OpenPolicy, Agree);
		}

		private void OpenPolicy()
		{
			Application.OpenURL(_config.AgreementLink);
		}

		private void Agree()
		{
			PlayerPrefs.SetInt(AGREED_VERSION_KEY, _config.Version);
			PlayerPrefs.Save();
			RaiseAgreement(true);
		}

		private void RaiseAgreement(bool isSuccess)
		{
			if (_agreementCallback != null)
				_agreementCallback(isSuccess);
		}
	}
}
