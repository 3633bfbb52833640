using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The falling-tree prefabs, found by the name of the tree that is cut down.
/// </summary>
public class TreeManager : MonoBehaviour
{
    public static TreeManager Instance;

    [SerializeField] private GameObject[] _trees = new GameObject[0];

    public IEnumerable<GameObject> trees
    {
        get { return _trees; }
    }

    private void Awake()
    {
        Instance = this;
    }
}
