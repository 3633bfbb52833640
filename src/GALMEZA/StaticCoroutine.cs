using System.Collections;
using UnityEngine;

namespace GALMEZA
{
    /// <summary>
    /// Runs coroutines for classes that are no MonoBehaviour, on a hidden object that lives as long
    /// as the game (made again if it was destroyed).
    /// </summary>
    public static class StaticCoroutine
    {
        private class Runner : MonoBehaviour
        {
        }

        private static Runner _runner;

        public static void DoCoroutine(IEnumerator routine)
        {
            if (_runner == null)
            {
                var go = new GameObject("StaticCoroutine");
                Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<Runner>();
            }

            _runner.StartCoroutine(routine);
        }
    }
}
