/*
 * Object pooling: SmartPool owns one Pool per prefab name and reuses deactivated instances instead
 * of instantiating new ones. Spawn finds or creates the pool for the prefab's name. The pool then
 * reactivates a despawned object with that name or instantiates a copy renamed to the pool name,
 * which is what lets despawned clones match their pool later. Despawn moves an object back under
 * its pool's root and deactivates it, and the Spawn overloads add placement, parenting and scale
 * on top of the basic call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SmartPool : MonoBehaviour 
{
	private static SmartPool m_instance;
	List<Pool> pools = new List<Pool>();

	public static SmartPool Instance
	{
		get 
		{ 
			// When no instance exists yet, one is created on a new GameObject named SmartPool; an
			// instance placed in the scene claims the slot in its Awake.
			return m_instance ? m_instance : (m_instance = new GameObject("SmartPool").AddComponent<SmartPool>());
		}
	}

	void Awake() {
        m_instance = this;
    }


	/// <summary>
	/// Matches by name only, so different prefabs that share a name share one pool.
	/// </summary>
	Pool FindTargetPool(GameObject prefab)
	{
		foreach(Pool pool in pools)
			if(pool.poolName == prefab.name)
			{
				return pool;
			}

		return null;
	}

    public GameObject Spawn(GameObject prefab)
    {
        Pool targetPool = null;

        if (prefab == null)
        {
            Debug.LogError("Trying spawn NULL");
            return null;
        }

        targetPool = FindTargetPool(prefab);
        if (targetPool == null)
        {
            targetPool = AddPool(prefab);
            if (targetPool == null)
                return null;
        }
        return targetPool.Spawn(prefab);
    }

	public bool IsSpawned(GameObject go)
	{
		return pools.Any(pool => pool.spawned.Contains(go));
	}

    public GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        if (prefab == null)
        {
            Debug.LogError("Trying spawn NULL");
            return null;
        }

        // A reused object stays parented under its pool root unless the caller moves it.
        Transform go = Spawn(prefab).transform;
        go.position = position;
        go.rotation = rotation;

        return go.gameObject;
    }

    public GameObject Spawn(int ID, Vector3 position, Quaternion rotation)
    {
       // Resolves the item ID to a prefab name through GameItems.DB_Core.IdToName and loads it
       // from the Items folder in Resources.
       Transform go =  Spawn((GameObject)Resources.Load("Items/" + GameItems.DB_Core.IdToName(ID))).transform;
        go.position = position;
        go.rotation = rotation;

        return go.gameObject;
    }

    public GameObject Spawn(GameObject prefab, Transform parent, Vector3 localScale)
    {
        if (prefab == null)
        {
            Debug.LogError("Trying spawn NULL");
            return null;
        }

        Transform go = Spawn(prefab).transform;
        go.SetParent(parent);
        go.localScale = localScale;

        return go.gameObject;
    }

    public GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent, Vector3 localScale)
    {
        if (prefab == null)
        {
            Debug.LogError("Trying spawn NULL");
            return null;
        }

        Transform go = Spawn(prefab, position, rotation).transform;
        go.SetParent(parent);
        go.localScale = localScale;

        return go.gameObject;
    }

    private IEnumerator DespCor(GameObject prefab,float time)
    {
        yield return new WaitForSeconds(time);
        Despawn(prefab);
    }

    public void Despawn(GameObject prefab)
    {
        if (prefab == null)
        {
            Debug.LogError("TRY TO DESPAWN NULL");
            return;
        }
        // An object whose name matches no pool gets a new pool named after it, so it still has a
        // root to be stored under.
        Pool targetPool = FindTargetPool(prefab);
        if (targetPool == null)
        {
            targetPool = AddPool(prefab);
        }
        targetPool.Despawn(prefab);
    }
	
    public void Despawn(GameObject prefab,float time)
    {
        StartCoroutine(DespCor(prefab, time));
    }

    public void DespawnAll()
    {
        foreach(var i in pools)
        {
            i.DespawnAll();
        }
    }

    Pool AddPool(GameObject  prefab)
	{
        if (prefab == null)
            return null;
		Transform rootTemp = new GameObject(prefab.name).transform;
		rootTemp.SetParent(transform);

		Pool poolTemp = new Pool(prefab, rootTemp);
		pools.Add(poolTemp);

		return poolTemp;
	}
}

public class Pool
{
    string _poolName = string.Empty;
    public GameObject prefab;
    public Transform root;
    public List<GameObject> spawned = new List<GameObject>();
    public List<GameObject> despawned = new List<GameObject>();

    public Pool(GameObject prefab, Transform root)
    {
        this.root = root;
        this.prefab = prefab;
        _poolName = prefab.name;
    }

    public string poolName
    {
        get
        {
            if (_poolName == string.Empty)
            {
                _poolName = prefab == null ? "None" : prefab.name;
            }
            return _poolName;
        }
    }

    public GameObject Spawn(GameObject prefab)
    {
        // Reuses the first inactive object whose name equals the prefab's, otherwise instantiates
        // a new one.
        GameObject go = Find(prefab, despawned) ?? AddewObject(prefab);
        despawned.Remove(go);
        spawned.Add(go);
        go.SetActive(true);

        return go;
    }

    static T Find<T>(T prefab, List<T> source) where T : UnityEngine.Object
    {
        // Drops destroyed entries first, since Unity objects compare equal to null after Destroy;
        // the filtered copy leaves the pool's own list unchanged.
        source = source.Where(x => x != null).ToList();
        return source.FirstOrDefault(obj => obj.name == prefab.name);
    }

    public void Despawn(GameObject prefab)
    {
        prefab.transform.SetParent(root);

        if (spawned.Contains(prefab))
            spawned.Remove(prefab);

        if (!despawned.Contains(prefab))
            despawned.Add(prefab);

        prefab.SetActive(false);
    }

    public void DespawnAll()
    {
        // Walks backward because Despawn removes each entry from spawned.
        for(int i = spawned.Count - 1; i >= 0; i--)
            Despawn(spawned[i]);
    }

    GameObject AddewObject(GameObject go)
    {
        GameObject _go = Object.Instantiate(go);
        // Replaces Unity's default Clone-suffixed name with the pool name, so Find and
        // FindTargetPool match this object later.
        _go.name = poolName;

        return _go;
    }
}
