using System;
using UnityEngine;

namespace Core.Models
{
    /// <summary>
    /// The first-person camera: it rides on the head and turns with its target (the look pivot).
    /// </summary>
    [Serializable]
    public class FPCam
    {
        public Transform camTrans;
        public Transform targetTrans;

        public void rotCam()
        {
            camTrans.rotation = targetTrans.rotation;
        }
    }
}
