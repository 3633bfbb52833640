using GameItems;
using UnityEngine;
using UnityEngine.UI;

namespace VallaRo.Storage
{
    /// <summary>
    /// One line of the received-items log (ItemsLogManager): the item's icon and the count gained.
    /// It goes back to the pool after _showTime seconds.
    /// </summary>
    public class LoggingSlot : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Text _countText;
        [SerializeField] private float _showTime = 3f;

        public void InitializeSlot(int id, int count)
        {
            _icon.sprite = DB_Core.GetItemSprite(id);
            _countText.text = "+" + count;
            SmartPool.Instance.Despawn(gameObject, _showTime);
        }
    }
}
