using System;
using System.Collections;
using GameEvents;
using GALMEZA.Patterns;
using UnityEngine;

namespace Fishing
{
    /// <summary>
    /// The catch after a cast (EventManager.onStartFishing): a fish bites after a while, and a tap on
    /// the attack button while it bites lands it; a bite left too long gets away. Either way the
    /// fishing ends with EventManager.OnFinishFishing(landed).
    /// </summary>
    public class FishingSystem : Singleton<FishingSystem>
    {
        /// <summary>A fish bites: the player should tap now.</summary>
        public static event Action OnTutorialWaitTap;
        /// <summary>The player tapped in time.</summary>
        public static event Action OnTutorialCompleteTap;

        [SerializeField] private float _minBiteDelay = 2f;
        [SerializeField] private float _maxBiteDelay = 6f;
        [SerializeField] private float _biteTime = 2f;

        private IEnumerator _fishing;
        private bool _biting;

        /// <summary>
        /// The helper's fishing hints are shown until the first fish is landed.
        /// </summary>
        public bool IsFishTutorualActive { get; private set; } = true;

        void OnEnable()
        {
            EventManager.Instance.onStartFishing += StartFishing;
            EventManager.Instance.onAttackStart += Tap;
        }

        void OnDisable()
        {
            EventManager.Instance.onStartFishing -= StartFishing;
            EventManager.Instance.onAttackStart -= Tap;
        }

        private void StartFishing()
        {
            if (_fishing != null) StopCoroutine(_fishing);
            _fishing = Fishing();
            StartCoroutine(_fishing);
        }

        private IEnumerator Fishing()
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(_minBiteDelay, _maxBiteDelay));
            _biting = true;
            if (OnTutorialWaitTap != null) OnTutorialWaitTap();
            yield return new WaitForSeconds(_biteTime);
            _fishing = null;
            Finish(false);
        }

        private void Tap()
        {
            if (!_biting) return;
            if (OnTutorialCompleteTap != null) OnTutorialCompleteTap();
            IsFishTutorualActive = false;
            Finish(true);
        }

        private void Finish(bool landed)
        {
            if (_fishing != null) StopCoroutine(_fishing);
            _fishing = null;
            _biting = false;
            EventManager.Instance.OnFinishFishing(landed);
        }
    }
}
