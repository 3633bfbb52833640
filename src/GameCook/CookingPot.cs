using System;
using GALMEZA.Reusable;
using UnityEngine;

namespace GameCook
{
    /// <summary>
    /// A pot the player cooks at while standing near it. Cooking a dish takes its craft time from
    /// the pot's Warm (CraftManager.CookButton); the pot warms up again over time.
    /// </summary>
    public class CookingPot : MonoBehaviour
    {
        public static event Action<CookingPot> onCookingTriggerEnter;
        public static event Action<CookingPot> onCookingTriggerExit;

        [SerializeField] private float _maxWarm = 100f;
        [SerializeField] private float _warmPerSecond = 1f;

        public RangedFloatValue Warm { get; private set; }

        /// <summary>
        /// Tells the listeners that the player is at this pot (also used to refresh them).
        /// </summary>
        public static void OnCookingTriggerEnter(CookingPot pot)
        {
            if (onCookingTriggerEnter != null)
                onCookingTriggerEnter(pot);
        }

        private void Awake()
        {
            Warm = new RangedFloatValue(0, _maxWarm, _maxWarm);
        }

        private void Update()
        {
            // RangedFloatValue keeps it within [0, max].
            Warm.CurrentValue += _warmPerSecond * Time.deltaTime;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
                OnCookingTriggerEnter(this);
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("Player") && onCookingTriggerExit != null)
                onCookingTriggerExit(this);
        }
    }
}
