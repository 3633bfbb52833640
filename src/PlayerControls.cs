/*
 * Inspector-set control objects toggled together; SetAcive switches touch pad, joystick, use and
 * controls, leaving crouch and hit as they are.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerControls
{
    public GameObject touchPad;
    public GameObject   joystick;
    public GameObject   use;
    public GameObject   crouch;
    public GameObject controls;
    public GameObject hit;
    
    public void SetAcive(bool state) {
        touchPad.SetActive(state);
        joystick.SetActive(state);
        use.SetActive(state);
        controls.SetActive(state);
    }
}
