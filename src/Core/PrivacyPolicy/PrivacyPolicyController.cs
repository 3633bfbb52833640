/*
 * Shows the privacy-policy prompt through a PrivacyPolicyDirector and passes the result on through
 * OnAgreement. The director is set up from Verify's privacy-policy text when Verify's JSON has
 * loaded, and from two config paths otherwise. LoadAndShow runs in Start, and again each time
 * Verify raises OnJsonLoaded while this component is enabled.
 */
using System;
using UnityEngine;

namespace Core.PrivacyPolicy
{
	public class PrivacyPolicyController : MonoBehaviour
	{
		public event Action<bool> OnAgreement;

		public bool IsAgreementConfirmed
		{
			get { return _director.IsAgreementConfirmed; }
		}

		private PrivacyPolicyDirector _director;


		private void Awake()
		{
			_director = new PrivacyPolicyDirector();
		}

		private void OnEnable()
		{
			Verify.OnJsonLoaded += LoadAndShow;
		}

		private void Start()
		{
			LoadAndShow(Verify.Instance.JsonLoaded);
		}

		private void OnDisable()
		{
			Verify.OnJsonLoaded -= LoadAndShow;
		}

		private void LoadAndShow(bool isJsonLoaded)
		{
			if (isJsonLoaded)
			{
				_director.Initialize(Verify.Instance.PrivacyPolicy, null);
			}
			else
			{
				_director.Initialize(string.Empty, "Configs/PrivacyPolicy/PrivacyPolicyConfig",
					"Configs/PrivacyPolicy/AgreementConfig");
			}

			_director.Subscribe(AgreementHandler);
			_director.LoadAndShow();
		}

		private void AgreementHandler(bool isSuccess)
		{
			Debug.Log(isSuccess ? "Privacy policy OK" : "Privacy policy FAILED");

			if (OnAgreement != null)
			{
				OnAgreement.Invoke(isSuccess);
			}
		}
	}
}
