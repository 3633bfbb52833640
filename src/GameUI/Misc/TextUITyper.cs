using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameUI.Misc
{
    /// <summary>
    /// Types a text into the Text on this object, a few characters per second, and tells when the whole text stands.
    /// </summary>
    public class TextUITyper : MonoBehaviour
    {
        public event Action OnCompleteTyping;

        private Text _label;
        private string _text;
        private IEnumerator _typing;

        private void Awake()
        {
            _label = GetComponentInChildren<Text>(true);
        }

        /// <summary>Starts typing text at speed characters per second.</summary>
        public void TypeText(string text, float speed)
        {
            if (_typing != null)
                StopCoroutine(_typing);
            _text = text;
            _typing = Typing(speed);
            StartCoroutine(_typing);
        }

        /// <summary>Shows the whole text at once when it is still being typed.</summary>
        public void CompleteImmediate()
        {
            if (_typing == null) return;
            StopCoroutine(_typing);
            Complete();
        }

        private IEnumerator Typing(float speed)
        {
            float typed = 0f;
            _label.text = string.Empty;
            while (typed < _text.Length)
            {
                yield return null;
                typed += speed * Time.deltaTime;
                _label.text = _text.Substring(0, Math.Min(_text.Length, (int)typed));
            }
            Complete();
        }

        private void Complete()
        {
            _typing = null;
            _label.text = _text;
            if (OnCompleteTyping != null)
            {
                OnCompleteTyping();
            }
        }
    }
}
