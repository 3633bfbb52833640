/*
 * Builds one toggle dot per comic slide under this object and keeps the dot for the current slide
 * switched on. Start finds the ComicsUIView and sizes the dots from its slide count. It then
 * subscribes to OnSlideChanged and selects the dot for CurrentSlideID. Later enable and disable
 * cycles subscribe and unsubscribe again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameUI.Comics
{
    public class ComicsPageUIController : MonoBehaviour
    {
        [SerializeField]
        private Toggle _dotPrefab;

        private Toggle[] _createdToggles;

        private ComicsUIView _view;

        private void Start()
        {
            _view = FindObjectOfType<ComicsUIView>();
            GenerateDots();
            // The view is found only now, after the first OnEnable, so the dots start following it here.
            OnEnable();
        }

        private void OnEnable()
        {
            if (_view != null)
            {
                _view.OnSlideChanged += OnSlideChanged;
                OnSlideChanged(_view.CurrentSlideID);
            }
        }

        private void OnDisable()
        {
            if (_view != null)
            {
                _view.OnSlideChanged -= OnSlideChanged;
            }
        }

        private void OnSlideChanged(int slideID)
        {
            // The slide index is used directly as the array index, so dot i stands for slide i.
            _createdToggles[slideID].isOn = true;
        }

        private void GenerateDots()
        {
            // This returns 0 when the view has no data yet, which leaves the array empty and
            // creates no dots.
            int slidesCount = _view.GetSlidesCount();
            _createdToggles = new Toggle[slidesCount];
            for (int i = 0; i < slidesCount; i++)
            {
                _createdToggles[i] = Instantiate(_dotPrefab);
                _createdToggles[i].transform.SetParent(transform);
                // Each clone is activated explicitly, so the prefab itself may stay inactive.
                _createdToggles[i].gameObject.SetActive(true);
            }
        }
    }
}
