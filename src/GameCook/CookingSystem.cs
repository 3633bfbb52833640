using GameEvents;
using GameItems;
using UnityEngine;
using UnityEngine.UI;

namespace GameCook
{
    /// <summary>
    /// The cooking menu: one slot per dish, the chosen dish, the warmth of the pot nearby and the
    /// cook button.
    /// </summary>
    public class CookingSystem : MonoBehaviour
    {
        public static CookingSystem instance;

        [SerializeField] private int[] _dishes = new int[0];
        [SerializeField] private CookingSlot _slotPrefab;
        [SerializeField] private Transform _slotsRoot;
        [SerializeField] private Image _dishIcon;
        [SerializeField] private Text _dishName;
        [SerializeField] private Image _warmBar;

        public CookingSlot activeCookingSlot { get; private set; }

        private void Awake()
        {
            instance = this;
            foreach (int id in _dishes)
                Instantiate(_slotPrefab, _slotsRoot).InitializeSlot(id, 1);
        }

        private void OnEnable()
        {
            CookingPot.onCookingTriggerEnter += UpdateWarm;
            if (CraftManager.nearestPot)
                UpdateWarm(CraftManager.nearestPot);
        }

        private void OnDisable()
        {
            CookingPot.onCookingTriggerEnter -= UpdateWarm;
        }

        /// <summary>
        /// Chooses the dish of the slot.
        /// </summary>
        public void SetInfo(CookingSlot slot)
        {
            activeCookingSlot = slot;
            int id = slot.items[0].id;
            _dishIcon.sprite = DB_Core.GetItemSprite(id);
            _dishName.text = Localization.GetItemName(DB_Core.IdToName(id));
        }

        /// <summary>
        /// Cook button: cooks the chosen dish at the pot nearby (CraftManager.CookButton).
        /// </summary>
        public void Cook()
        {
            if (activeCookingSlot != null && CraftManager.nearestPot)
                EventManager.Instance.RaiseOnCookButton(activeCookingSlot.items[0].id);
        }

        private void UpdateWarm(CookingPot pot)
        {
            _warmBar.fillAmount = pot.Warm.Percents;
        }
    }
}
