// Stand-in for Final IK's RootMotion.Singleton<T>, RootMotion.LayerMaskExtensions, RootMotion.FinalIK.FullBodyBipedIK and IKSolverFullBodyBiped: the singleton and the layer mask are real; the IK solver only keeps its weight (no posing).
using System;
using UnityEngine;

namespace RootMotion
{
    public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T instance { get; private set; }

        protected virtual void Awake() { instance = (T)this; }
    }

    public static class LayerMaskExtensions
    {
        public static LayerMask NamesToMask(params string[] layerNames)
        {
            return LayerMask.GetMask(layerNames);
        }
    }
}

namespace RootMotion.FinalIK
{
    [Serializable]
    public class IKSolverFullBodyBiped
    {
        public float IKPositionWeight = 1f;
    }

    public class FullBodyBipedIK : MonoBehaviour
    {
        public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();
    }
}
