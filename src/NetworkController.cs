using System.Collections.Generic;
using Networking;
using UnityEngine;

/// <summary>
/// The game's server connections. RatingSever is the rating server's TCP connection (plain JSON
/// text, no encryption key), connected as soon as Verify has read the server addresses. The craft
/// members hold the state of a craft run on the multiplayer server (MySingleton.isMultiplayer);
/// nothing in the game talks to that server yet, so they only keep what CraftManager stores.
/// </summary>
public class NetworkController : MonoBehaviour
{
    public class Account
    {
        public string accountUid = string.Empty;
        public string accountName = string.Empty;
    }

    private static NetworkController _instance;

    public static NetworkController Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<NetworkController>();
            if (_instance == null)
                _instance = new GameObject("NetworkController").AddComponent<NetworkController>();
            return _instance;
        }
    }

    public static string DeviceIdentifier
    {
        get { return SystemInfo.deviceUniqueIdentifier; }
    }

    public TcpConnect RatingSever { get; private set; }

    public Account AccountInfo { get; private set; }

    public int CraftItemId;
    public int CraftMultipier;
    public float CraftTime;
    public float CurrentCraftTime;
    public bool ReadyToContinueLastCraft { get; set; }

    private List<GameObject> _sceneObjects = new List<GameObject>();
    private GameObject _movingObjectPrefab;

    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
        RatingSever = new TcpConnect();
        AccountInfo = new Account();
    }

    // The addresses may have been read before this object was made; else wait for them.
    private void Start()
    {
        Verify verify = Verify.Instance;
        if (verify != null && verify.JsonLoaded)
            RatingSever.Connect(true);
        else
            Verify.OnJsonLoaded += OnJsonLoaded;
    }

    private void OnDestroy()
    {
        Verify.OnJsonLoaded -= OnJsonLoaded;
    }

    private void OnJsonLoaded(bool isLoaded)
    {
        Verify.OnJsonLoaded -= OnJsonLoaded;
        if (isLoaded)
            RatingSever.Connect(true);
    }

    private void OnApplicationQuit()
    {
        RatingSever.CloseSocket();
    }

    public void DoCraft(int id, int multiplier)
    {
        CraftItemId = id;
        CraftMultipier = multiplier;
    }

    public void BreakCraft()
    {
        ReadyToContinueLastCraft = false;
    }

    /// <summary>
    /// Would ask the multiplayer server for the item's data after a craft; there is no such server.
    /// </summary>
    public void GetItemData(int id)
    {
    }

    public void LoadObjectsFromScene(List<GameObject> objects)
    {
        _sceneObjects = objects;
    }

    public void SetMovingObjectPrefab(GameObject prefab)
    {
        _movingObjectPrefab = prefab;
    }
}
