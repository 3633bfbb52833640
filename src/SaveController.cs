using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GameItems;
using UnityEngine;
using static GALMEZA.Patterns.Base;

/// <summary>
/// Saves the game into numbered slots (MySingleton.saveID; a new game always plays in slot 0).
/// A slot is the XML key file Save{id}.xml under persistentDataPath, the inventory database
/// InventoryDB.INVENTORY_DB_KEY + id and the screenshot SaveSlotImage{id}.png beside it.
/// Saving raises onSaveID so that every subsystem writes its keys with WriteKey; keys nobody wrote
/// this time (herds of islands not loaded now) keep their earlier values. A continued game reads
/// its keys on onLoad, raised when the player has started. Autosave runs every _autosaveInterval
/// seconds and when the app is paused or closed.
/// </summary>
public class SaveController : MonoBehaviour
{
    public static SaveController instance;

    /// <summary>A saved game has started: read your keys for MySingleton.saveID.</summary>
    public static event Action onLoad;
    /// <summary>Write your keys for this slot with WriteKey.</summary>
    public static event Action<int> onSaveID;
    /// <summary>The game scene and the player are ready, for a new and for a continued game.</summary>
    public static event Action levelLoaded;

    public const string SAVE_TIME_KEY = "SaveTime";
    private const string PLACED_OBJECTS_KEY = "PLACED_OBJECTS";
    private const string SAVE_FILE = "Save";
    private const string SCREENSHOT_FILE = "SaveSlotImage";

    /// <summary>Placed buildings and chests outside the building matrix, saved and placed again on load.</summary>
    public List<GameObject> objects = new List<GameObject>();

    public InAppPurchases InApps = new InAppPurchases();

    [SerializeField] private float _autosaveInterval = 60f;

    // The keys of the slots being saved right now, filled by the onSaveID handlers.
    private readonly Dictionary<int, Dictionary<string, string>> _writing = new Dictionary<int, Dictionary<string, string>>();

    public class SaveKey
    {
        public string Key;
        public string Value;
    }

    public class PlacedObject
    {
        public int Id;
        public Vector3 Position;
        public Quaternion Rotation;
        public int ChestId;
    }

    /// <summary>
    /// Single-purchase shop items already bought (ShopResource ids), for all slots like the gold
    /// they were paid with.
    /// </summary>
    public class InAppPurchases
    {
        private const string PREFS_KEY = "InApp";

        public bool IsPurchased(int id)
        {
            return PlayerPrefs.GetInt(PREFS_KEY + id, 0) == 1;
        }

        public void AddPurchase(int id)
        {
            PlayerPrefs.SetInt(PREFS_KEY + id, 1);
        }
    }

    private void Awake()
    {
        instance = this;
        // A new game takes over its slot: the keys of the game saved there before are dropped.
        if (MySingleton.isNewGame)
            File.Delete(SlotPath(MySingleton.saveID));
    }

    private void OnEnable()
    {
        PlayerStats.playerStart += OnPlayerStart;
        GameEvents.EventManager.Instance.onShopItemBuy += InApps.AddPurchase;
    }

    private void OnDisable()
    {
        PlayerStats.playerStart -= OnPlayerStart;
        GameEvents.EventManager.Instance.onShopItemBuy -= InApps.AddPurchase;
    }

    private void Start()
    {
        InvokeRepeating("SaveCurrent", _autosaveInterval, _autosaveInterval);
    }

    private void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
            SaveCurrent();
    }

    private void OnApplicationQuit()
    {
        SaveCurrent();
    }

    private void SaveCurrent()
    {
        Save(MySingleton.saveID);
    }

    private void OnPlayerStart()
    {
        if (!MySingleton.isNewGame)
        {
            LoadPlacedObjects();
            if (onLoad != null)
                onLoad();
        }

        if (levelLoaded != null)
            levelLoaded();
    }

    public void Save(int saveID)
    {
        Dictionary<string, string> keys = ReadSlot(saveID);
        _writing[saveID] = keys;

        if (onSaveID != null)
            onSaveID(saveID);
        SavePlacedObjects(saveID);
        WriteKey(SAVE_TIME_KEY, DateTime.Now.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture), saveID);

        _writing.Remove(saveID);
        XmlSerial.WriteXml(SlotPath(saveID), keys.Select(pair => new SaveKey { Key = pair.Key, Value = pair.Value }).ToList());

        // The inventory lives in the slot's SQLite file; another slot gets a copy of the current one.
        DataService inventory = InventoryDB.inventoryDB;
        if (saveID == MySingleton.saveID)
            inventory.WriteAll();
        else
            inventory.WriteAllNewConnection(saveID, File.Exists(inventory.dbPath + saveID));

        if (TakeCameraScreenshot.Instance)
            TakeCameraScreenshot.Instance.TakeScreenshot(Application.persistentDataPath + Path.DirectorySeparatorChar, SCREENSHOT_FILE + saveID);

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Only during a save, from the onSaveID handlers.
    /// </summary>
    public void WriteKey<T>(string key, T value, int saveID)
    {
        _writing[saveID][key] = Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// default(T) when the slot or the key does not exist.
    /// </summary>
    public static T GetKey<T>(string key, int saveID)
    {
        string value;
        if (!ReadSlot(saveID).TryGetValue(key, out value))
            return default(T);
        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }

    public static bool IsSaveExist(int saveID)
    {
        return File.Exists(SlotPath(saveID));
    }

    public static bool IsSaveExist()
    {
        return SaveIDs().Count > 0;
    }

    public static void DeleteSave(int saveID)
    {
        File.Delete(SlotPath(saveID));
        File.Delete(Application.persistentDataPath + "/" + InventoryDB.INVENTORY_DB_KEY + saveID);
        File.Delete(Application.persistentDataPath + Path.DirectorySeparatorChar + SCREENSHOT_FILE + saveID + ".png");
    }

    /// <summary>
    /// Deletes every slot.
    /// </summary>
    public static void DeleteSave()
    {
        foreach (int saveID in SaveIDs())
            DeleteSave(saveID);
    }

    /// <summary>
    /// true: the player died, the game-over panel (with its respawn offer) opens. false: the player
    /// was respawned (AdvertiseService), the panel closes. The game and its save go on either way.
    /// </summary>
    public void GameOver(bool isGameOver)
    {
        // PlayerStats reports the death on every further hit.
        if (MySingleton.Instance.isGameOver == isGameOver)
            return;

        MySingleton.Instance.isGameOver = isGameOver;
        InterfaceController.SetActive(InterfaceController.Instance.gameOverPanel, isGameOver);
        if (isGameOver)
            SoundSystem.instance.playGameOverSound();
    }

    private void SavePlacedObjects(int saveID)
    {
        var placed = new List<PlacedObject>();
        foreach (GameObject go in objects.Distinct())
        {
            // Picked up or despawned since it was placed.
            if (!go || !go.activeInHierarchy)
                continue;

            DB_Chest chest = go.GetComponent<DB_Chest>();
            placed.Add(new PlacedObject
            {
                Id = go.GetComponent<PlaceItem>().items[0].id,
                Position = go.transform.position,
                Rotation = go.transform.rotation,
                ChestId = chest ? chest.chestId : 0
            });
        }

        WriteKey(PLACED_OBJECTS_KEY, XmlSerial.GetXML(placed), saveID);
    }

    private void LoadPlacedObjects()
    {
        string xml = GetKey<string>(PLACED_OBJECTS_KEY, MySingleton.saveID);
        if (string.IsNullOrEmpty(xml))
            return;

        foreach (PlacedObject placed in XmlSerial.GetObjectFromXML<List<PlacedObject>>(xml))
        {
            GameObject go = SmartPool.Instance.Spawn(placed.Id, placed.Position, placed.Rotation);
            // A chest keeps its id, which its contents in the inventory database refer to.
            DB_Chest chest = go.GetComponent<DB_Chest>();
            if (chest)
                chest.Place(true, placed.ChestId.ToString());
            else
                go.GetComponent<PlaceItem>().Place(true);
            objects.Add(go);
        }
    }

    private static string SlotPath(int saveID)
    {
        return Application.persistentDataPath + Path.DirectorySeparatorChar + SAVE_FILE + saveID + ".xml";
    }

    private static Dictionary<string, string> ReadSlot(int saveID)
    {
        var keys = new Dictionary<string, string>();
        string path = SlotPath(saveID);
        if (File.Exists(path))
        {
            foreach (SaveKey key in XmlSerial.ReadXml<List<SaveKey>>(path))
                keys[key.Key] = key.Value;
        }
        return keys;
    }

    private static List<int> SaveIDs()
    {
        var ids = new List<int>();
        foreach (string file in Directory.GetFiles(Application.persistentDataPath, SAVE_FILE + "*.xml"))
        {
            int saveID;
            if (int.TryParse(Path.GetFileNameWithoutExtension(file).Substring(SAVE_FILE.Length), out saveID))
                ids.Add(saveID);
        }
        return ids;
    }
}
