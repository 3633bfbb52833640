// Stand-in for CnControls' CnInputManager: its virtual joystick axes and buttons read UnityEngine.Input's axes and named buttons.
using UnityEngine;

namespace CnControls
{
    public static class CnInputManager
    {
        public static float GetAxis(string axisName) { return Input.GetAxis(axisName); }
        public static bool GetButton(string buttonName) { return Input.GetButton(buttonName); }
        public static bool GetButtonUp(string buttonName) { return Input.GetButtonUp(buttonName); }
    }
}
