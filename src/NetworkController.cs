using System;
using System.Collections.Generic;
using System.Linq;
using GameItems;
using Networking;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's server connections, made as soon as Verify has read the server addresses. RatingSever is the
/// rating server's TCP connection, its commands AES-encrypted with the key and vector of Verify's settings;
/// OnSuccessAuth tells that it is up. With MySingleton.isMultiplayerEnabled the multiplayer server (plain
/// JSON text) is connected too; while it is, the game is multiplayer (MySingleton.isMultiplayer) and that
/// server runs CraftManager's crafts: it starts them (CraftItemOnServer), hands the finished item
/// (FinishCraftFromServer), cancels (CancelCraft) and, when a game scene loads, continues the craft still
/// running (ContinueCraft, at once or when the player opens a tab). Replies arrive on the socket's thread; they reach the game in Update.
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

    public static event Action OnSuccessAuth;

    public TcpConnect RatingSever { get; private set; }
    public TcpConnect MultiplayerServer { get; private set; }

    public Account AccountInfo { get; private set; }

    public int CraftItemId;
    public int CraftMultipier;
    public float CraftTime;
    public float CurrentCraftTime;
    public bool ReadyToContinueLastCraft { get; set; }

    private List<GameObject> _sceneObjects = new List<GameObject>();
    private GameObject _movingObjectPrefab;
    private readonly List<Action> _replies = new List<Action>();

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
            ConnectServers();
        else
            Verify.OnJsonLoaded += OnJsonLoaded;
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnDestroy()
    {
        Verify.OnJsonLoaded -= OnJsonLoaded;
    }

    private void OnJsonLoaded(bool isLoaded)
    {
        Verify.OnJsonLoaded -= OnJsonLoaded;
        if (isLoaded)
            ConnectServers();
    }

    private void ConnectServers()
    {
        RatingSever = new TcpConnect(Verify.Instance.RatingCryptKey, Verify.Instance.RatingInitVector);
        RatingSever.Connect(true);
        if (RatingSever.IsConnected && OnSuccessAuth != null)
            OnSuccessAuth();

        if (MySingleton.isMultiplayerEnabled)
        {
            MultiplayerServer = new TcpConnect();
            MultiplayerServer.Connect();
            MySingleton.isMultiplayer = MultiplayerServer.IsConnected;
        }
    }

    private void OnApplicationQuit()
    {
        RatingSever.CloseSocket();
        if (MultiplayerServer != null)
            MultiplayerServer.CloseSocket();
    }

    private void Update()
    {
        Action[] replies;
        lock (_replies)
        {
            replies = _replies.ToArray();
            _replies.Clear();
        }
        foreach (Action reply in replies)
            reply();
    }

    // Sends a craft command; its reply is handed to the game on the main thread.
    private void SendCraftCommand(string commandName, int id, Action<CmdCraft.Reply> onReply)
    {
        CmdCraft cmd = new CmdCraft(commandName, reply =>
        {
            lock (_replies)
                _replies.Add(() => onReply(reply));
        });
        cmd.id = id;
        cmd.count = CraftMultipier;
        if (commandName == "craft")
        {
            cmd.time = BalanceManager.GetItemData(id).craftTime;
            foreach (CraftRecord record in CraftManager.instance.craftTable.Where(x => x.item_id == id))
            {
                InventoryDB_Record have = InventoryDB.inventoryDB.GetRecord(record.res_id);
                cmd.items.Add(new CmdCraft.Ingredient { id = record.res_id, need = record.res_count * CraftMultipier, have = have != null ? have.count : 0 });
            }
        }
        MultiplayerServer.SendCommand(cmd);
    }

    // Asked once, when the scene of the game's CraftManager loads (not again for each island or cutscene added to it).
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (MySingleton.isMultiplayer && CraftManager.instance != null && CraftManager.instance.gameObject.scene == scene)
            SendCraftCommand("lastCraft", 0, OnLastCraft);
    }

    private void OnLastCraft(CmdCraft.Reply reply)
    {
        if (reply.id <= 0)
            return;
        CraftItemId = reply.id;
        CraftMultipier = reply.count;
        CraftTime = reply.time * reply.count;
        CurrentCraftTime = reply.currentTime;
        if (CraftManager.instance.gameObject.activeInHierarchy)
            CraftManager.instance.ContinueCraft(reply.id, reply.count, reply.time, reply.currentTime);
        else
            ReadyToContinueLastCraft = true; // CraftManager continues it when the player opens a tab
    }

    public void DoCraft(int id, int multiplier)
    {
        CraftItemId = id;
        CraftMultipier = multiplier;
        SendCraftCommand("craft", id, reply => CraftManager.instance.CraftItemOnServer(reply.id, reply.count, reply.time, reply.isSuccess, reply.changedItems));
    }

    public void BreakCraft()
    {
        ReadyToContinueLastCraft = false;
        SendCraftCommand("breakCraft", CraftItemId, reply => CraftManager.instance.CancelCraft(reply.items));
    }

    /// <summary>
    /// Asks the multiplayer server for the item a finished craft made; it arrives in FinishCraftFromServer.
    /// </summary>
    public void GetItemData(int id)
    {
        SendCraftCommand("getItemData", id, reply => CraftManager.instance.FinishCraftFromServer(new Craft.ItemDataInfo { itemId = reply.id }));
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
