using UnityEngine;
using UnityEngine.UI;

namespace PG.CharacterDoll
{
    /// <summary>
    /// The figure on the equipment screen: one image per equipment slot and per decoration, which
    /// Interface_Equip fills with the worn item's picture or tints.
    /// </summary>
    public class CharacterDoll : MonoBehaviour
    {
        /// <summary>Indexed by EquipReference value.</summary>
        [SerializeField] private Image[] _wearImages;

        /// <summary>Indexed by DollDecorations value.</summary>
        [SerializeField] private Image[] _decorationImages;

        public Image GetWearImage(EquipReference equip)
        {
            return _wearImages[(int)equip];
        }

        public Image GetDecorationImage(DollDecorations decoration)
        {
            return _decorationImages[(int)decoration];
        }
    }
}
