/*
 * Turns a press and drag of the primary mouse button into at most one swipe per press. The press
 * point and the current point are both in screen pixels. Once they are more than _swipeDelta
 * apart, the longer axis decides: a mostly horizontal drag raises SwipeLeft or SwipeRight through
 * OnActionUsed, and a mostly vertical one raises nothing. Releasing the button rearms detection.
 */
using UnityEngine;
using System;

namespace GameUI.Comics
{
    public class ComicsControlsListener : MonoBehaviour
    {
        public enum ControlActionType
        {
            SwipeLeft,
            SwipeRight
        }

        public event Action<ControlActionType> OnActionUsed;

        private float _axisVal = new float();

        private Vector3 _initialPoint;
        private Vector3 _currentPoint;

        private bool _actionComplete = new bool();

        [SerializeField]
        private Camera _castCamera;

        [SerializeField]
        private float _swipeDelta;

        void Update()
        {
            MouseSwipe();
        }

        private void MouseSwipe()
        {
            if (Input.GetMouseButtonDown(0))
                _initialPoint = GetPosition(Input.mousePosition);

            if (Input.GetMouseButton(0))
            {
                _currentPoint = GetPosition(Input.mousePosition);
                if (GetDistance() > _swipeDelta && _actionComplete == false)
                {
                    Vector3 dirVect = _initialPoint - _currentPoint;
                    // Comparing squared components finds the longer axis without taking absolute
                    // values. Example: a press at (100,200) and a current point of (180,210) give
                    // dirVect (-80,-10). Since 6400 > 100 the drag is horizontal, and the negative
                    // x of a rightward drag raises SwipeRight.
                    if (dirVect.x * dirVect.x > dirVect.y * dirVect.y)
                    {
                        if (dirVect.x < 0)
                        {
                            RaiseOnActionUsed(ControlActionType.SwipeRight);
                        }
                        if (dirVect.x > 0)
                        {
                            RaiseOnActionUsed(ControlActionType.SwipeLeft);
                        }
                    }
                    // This is set even when no event fired, so the rest of the press is ignored.
                    _actionComplete = true;
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                _actionComplete = false;
            }
        }

        private Vector3 GetPosition(Vector3 input)
        {
            return input;
        }

        private float GetDistance()
        {
            return (_initialPoint - _currentPoint).magnitude;
        }

        private void RaiseOnActionUsed(ControlActionType actionType)
        {
            if(OnActionUsed != null)
            {
                OnActionUsed(actionType);
            }
        }
    }
}
