using System;
using UnityEngine;

namespace Comics.Data
{
    /// <summary>
    /// One picture of a comic with its bubble: the text's localization key, where the bubble stands,
    /// how fast it is typed (characters per second) and how long the slide stays once typed.
    /// </summary>
    [Serializable]
    public class ComicsSlideData
    {
        /// <summary>The picture's path under Resources.</summary>
        [SerializeField]
        private string _sprite;

        public string LocalizationKey;
        public ComicsElementPositionType PositionType;
        public bool ShowBubble;
        public float TypingSpeed;
        public float WaitTime;

        public Sprite GetSprite()
        {
            return Resources.Load<Sprite>(_sprite);
        }
    }
}
