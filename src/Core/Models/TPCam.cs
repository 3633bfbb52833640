using System;
using CnControls;
using UnityEngine;

namespace Core.Models
{
    /// <summary>
    /// The look pivot turned by the touch pad: newRot.x is the pitch (kept here, clamped), the yaw
    /// is taken from camTrans each frame so others may turn it directly.
    /// </summary>
    [Serializable]
    public class TPCam
    {
        public Transform camTrans;
        public string horizontalAxis = "Mouse X";
        public string verticalAxis = "Mouse Y";
        /// Degrees per second at full axis and sensitivity 1.
        public float rotSpeed = 120f;
        public float minPitch = -70f;
        public float maxPitch = 70f;
        /// How fast the pitch levels out while the head camera touches a wall.
        public float unbendSpeed = 5f;

        public Vector2 newRot;

        private float _sensetivity = 1f;

        public float deltaTime { get; set; }
        /// Madness can swap the look directions.
        public bool InvertControlls { get; set; }

        public void SetSensetivity(float sensetivity)
        {
            _sensetivity = sensetivity;
        }

        public void rotCam(bool unbend)
        {
            float step = rotSpeed * _sensetivity * deltaTime * (InvertControlls ? -1f : 1f);
            float yaw = CnInputManager.GetAxis(horizontalAxis) * step;
            float pitch = CnInputManager.GetAxis(verticalAxis) * step;

            newRot.x = Mathf.Clamp(newRot.x - pitch, minPitch, maxPitch);
            if (unbend)
            {
                newRot.x = Mathf.Lerp(newRot.x, 0f, unbendSpeed * deltaTime);
            }
            newRot.y = camTrans.eulerAngles.y + yaw;
            camTrans.rotation = Quaternion.Euler(newRot.x, newRot.y, 0f);
        }
    }
}
