/*
 * Adds an inspector context-menu action that stacks copies of a prefab under a parent, each one
 * lower and larger than the one before, then deactivates the source prefab.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class NavMeshBakingHelper : MonoBehaviour
{
    [SerializeField]
    private MultObject _objectToGeneration;

    [ContextMenu("GenerateNavMeshTemplate")]
    public void GenerateNavMeshTemplate()
    {
        _objectToGeneration.GenerateTemplate();
    }

    [Serializable]
    public class MultObject
    {
        [SerializeField]
        private Transform _parent;
        [SerializeField]
        private GameObject _prefab;
        [SerializeField]
        private int _count;
        [SerializeField]
        private float _delta;
        [SerializeField]
        private float _scaleDelta;

        public void GenerateTemplate()
        {

            // Copy i sits i*_delta below the prefab at 1+i*_scaleDelta times its scale. Example:
            // with delta 0.5 and scaleDelta 0.1, copy 2 is one unit down at 1.2x scale.
            for (int i = 0; i != _count; i++)
            {
                GameObject go = GameObject.Instantiate(_prefab, _prefab.transform.position + Vector3.down * i * _delta, _prefab.transform.rotation, _parent);
                go.transform.localScale += i * _scaleDelta * go.transform.localScale;
            }

            _prefab.SetActive(false);
        }
    }
}
