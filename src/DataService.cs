/*
 * Keeps an SQLite inventory and chest store in memory and writes it back in bulk. Lists of records
 * are loaded per record type on first use into chachedTables, and every add, remove and chest
 * change edits those lists rather than the database. Inventory changes raise EventManager events
 * and OnAddItems in a fixed order after the list is updated. WriteAll or WriteAllNewConnection
 * then rebuilds the chest tables and inserts every cached list with OR REPLACE. CreatDatabase
 * resets the tables and seeds one inventory row per item definition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using GameItems;
using SQLite4Unity3d;
using UnityEngine;
using GALMEZA.Patterns;
using UnityEngine.UI;
using UnityEngine.SceneManagement;



public class DataService
{
	public SQLiteConnection _connection;
	/// <summary>
	/// Maps a record type to its loaded List of that type; all edits happen here until a write
	/// method copies them to a connection.
	/// </summary>
	private Dictionary<Type, object> chachedTables = new Dictionary<Type, object>();

	private TableQuery<InventoryDB_Record> cachedTable;


	/// <summary>
	/// The id is appended to the database path as text, so name "save.db" with id "2" opens
	/// "save.db2".
	/// </summary>
	public DataService(string databaseName, string id = "")
	{
		dbPath = SetDataBasePath(databaseName);


		_connection = new SQLiteConnection(dbPath + id, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
		
	}
	
	
	public string dbPath { get; private set; }

	/// <summary>
	/// Returns the file path under persistentDataPath, first copying the bundled database out of
	/// the Android APK's StreamingAssets if no copy exists there yet.
	/// </summary>
	public static string SetDataBasePath(string DatabaseName)
	{			
		var dbPath = $"{Application.persistentDataPath}/{DatabaseName}";
		
		if (!File.Exists(dbPath))
		{
			
			
			Debug.Log("Database not in Persistent path");
			// Copy the file from the streaming assets to the Application.persistentDataPath because you cant write on the special folder
			var loadDb = new WWW("jar:file://" + Application.dataPath + "!/assets/" + DatabaseName);  // this is the path to your StreamingAssets in android
			// Blocks until the WWW load finishes, so the bytes are complete before they are
			// written.
			while (!loadDb.isDone) { }
			// then save to Application.persistentDataPath
			File.WriteAllBytes(dbPath, loadDb.bytes);
			


			UnityEngine.Debug.LogError("Connection here");

			Debug.Log("Database written");
		}
		return dbPath;
	}

	public void Close()
	{
		_connection.Close();
	}

	public Dictionary<Type, object> ChachedTables
	{
		get { return chachedTables; }
		set { chachedTables = value; }
	}

	/// <summary>
	/// Returns the cached list for T, loading the whole table from the connection on first request.
	/// On a load failure the error is logged and the default pair's null value is returned, so
	/// callers must handle null.
	/// </summary>
	private List<T> GetTableLocal<T>() where T : new()
	{
		var keyValuePair = chachedTables.FirstOrDefault(x => x.Key == typeof(T));
		if (keyValuePair.Value == null)
		{
			try
			{
				chachedTables.Add(typeof(T), _connection.Table<T>().ToList());
				keyValuePair = chachedTables.FirstOrDefault(x => x.Key == typeof(T));
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
			}
		}

		return keyValuePair.Value as List<T>;
	}

	public static event Action OnAddItems = () => { };


	/// <summary>
	/// Merges records into the cached inventory by id: an unknown id appends the given instance, a
	/// known id adds its count to the existing record. Negative counts act as removals.
	/// </summary>
	public void AddItems<T>(InventoryDB_Record[] items, ItemSource source = ItemSource.Null) where T : InventoryDB_Record
	{
		var table = GetTableLocal<InventoryDB_Record>();
		if (table == null)
		{
			Debug.LogError("(table == null)");
			return;
		}

		// In creative mode negative counts are clamped to zero, so removals leave stored counts
		// unchanged.
		if (MySingleton.isCreative)
		{
			foreach (InventoryDB_Record record in items)
			{
					if (record.count < 0)
					{
						record.count = 0;
					}

			}
		}

		foreach (var i in items)
		{
			if (i == null)
			{
				Debug.LogError("(i == null)");
				continue;
			}

			var old = table.FirstOrDefault(x => x.id == i.id);
			if (old == null)
			{
				table.Add(i);
			}
			else
			{
				old.count += i.count;
			}
		}


		// The change event fires before the cache swap and OnAddItems. Each refresh then carries
		// the input record's count, which for a merged id is the delta, not the new total.
		GameEvents.EventManager.Instance.ChangeItemRecord(items, source);
		InsertOrReplaceCache(table);
		OnAddItems();
		
		foreach (var record in items)
		{
			GameEvents.EventManager.Instance.OnItemRefresh(record.id, record.count);
		}
	}

	/// <summary>
	/// Converts game items to inventory records, merges them, then raises OnItemAdded once per item
	/// with the count that was added.
	/// </summary>
	public void AddItems<T>(Item[] items, ItemSource source = ItemSource.Null) where T : InventoryDB_Record
	{
		var dbItems = new InventoryDB_Record[items.Count()];
		for (var i = 0; i < items.Count(); i++)
		{
			var record = new InventoryDB_Record
			{
				name = items[i].name,
				count = items[i].count,
				id = items[i].id
			};
			dbItems[i] = record;
		}
		AddItems<T>(dbItems, source);
		foreach (var record in dbItems)
		{
			GameEvents.EventManager.Instance.OnItemAdded(record.id, record.count);
		}
	}

	public bool AddItem(InventoryDB_Record record)
	{
		// Looked up before the merge and read after it: an existing record then holds the new
		// total, and an unknown id resolves to the passed record itself, which the merge appends.
		// Either way the event gets the stored total.
		var item = GetTableLocal<InventoryDB_Record>()
			.FirstOrDefault(x => x.id == record.id) ?? record;

		AddItems<InventoryDB_Record>(new[] { record }, ItemSource.Null);
		GameEvents.EventManager.Instance.OnItemAdded(record.id, item.count);

		return false;
	}

	/// <summary>
	/// Adds count of id through the Item overload. A negative count removes outside creative mode;
	/// zero is refused with a warning, and creative mode refuses anything not positive.
	/// </summary>
	public bool AddItem(int id, int count, ItemSource source = ItemSource.Null)
	{
		var table = GetTableLocal<InventoryDB_Record>();
		var wherQuery = table.Where(x => x.count != 0).ToList();

		if (count <= 0 && MySingleton.isCreative)
		{
			return false;
		}
            
		if (count == 0)
		{
			Debug.LogWarning("DTS: Try to add ZERO id: "+ id);
			return false;
		}

		var item = new Item();
		item.count = count;
		item.id = id;
		item.Source = source;
            
		
            
		var intems = new List<Item>();
		intems.Add(item);
		AddItems<InventoryDB_Record>(intems.ToArray(), source);

		return true;
	}

	/// <summary>
	/// Adds count to the record for item id inside chest handlerId, creating the record if absent.
	/// Creative mode ignores non-positive counts, so chest removals do nothing there.
	/// </summary>
	public void AddItemToChest(int id, int count, int handlerId, int capacity = 0)
	{
		if (count <= 0 && MySingleton.isCreative)
		{
			return;
		}
            
		if (count == 0)
		{
			return;
		}

		
		var tempRecord = GetRecordChest(handlerId, id);
		if (tempRecord == null)
			tempRecord = SetRecordChest(handlerId, id);

		tempRecord.count += count;
		
		var table = GetTableLocal<ChestDB_Record>();
		// Chest records are matched by keyString, which SetRecordChest builds as "id_chest": item
		// 5 in chest 12 gives "5_12".
		if (table.Exists(record => record.keyString == tempRecord.keyString))
		{
			var existingRecord = table.FirstOrDefault(record => record.keyString == tempRecord.keyString);
			existingRecord.count = tempRecord.count;
		}
		else
		{
			table.Add(tempRecord);
		}

		InsertOrReplaceCache(table);
	}

	/// <summary>
	/// Appends a chest description without checking for an existing id; PlaceChest chooses an
	/// unused id before calling this.
	/// </summary>
	public void AddChestDB(int chestID, int capacity)
	{
		var chest = new ChestInfo_Record();
		chest.id = chestID;
		chest.capacity = capacity;
		var table = GetTableLocal<ChestInfo_Record>();
		table.Add(chest);
		InsertOrReplaceCache(table);
	}

	public void RemoveItemFromChests(int id, int count)
	{
		var chestCounts = CheckInChests(id, count);
		foreach (var chestCount in chestCounts)
		{
			AddItemToChest(id, -chestCount.Value, chestCount.Key);
		}
	}

	/// <summary>
	/// Spreads a wanted count over chests holding the item, in table order. For count 5 and chests
	/// holding 3 and 4, the first gives 3 and the second 2; any later chest maps to 0. Add throws
	/// if two matching records share a handlerId.
	/// </summary>
	public Dictionary<int, int> CheckInChests(int id, int count)
	{
		List<ChestDB_Record> chestRecords = GetTableLocal<ChestDB_Record>()
		                                    .Where(x => x != null && x.id == id && x.count > 0)
		                                    .ToList();
		var chestAndCount = new Dictionary<int, int>();
		foreach (var chestRecord in chestRecords)
		{
			var takeItemCount = chestRecord.count >= count ? count : chestRecord.count;
			count -= takeItemCount;
			
			chestAndCount.Add(chestRecord.handlerId, takeItemCount);
		}
		return chestAndCount;
	}

	public int GetItemInChests(int id)
	{
		List<ChestDB_Record> chestRecords = GetTableLocal<ChestDB_Record>()
		                                    .Where(x => x != null && x.id == id && x.count > 0)
		                                    .ToList();
		var count = 0;
		foreach (var chestRecord in chestRecords)
		{
			
			count += chestRecord.count;
		}
		return count;
	}

	/// <summary>
	/// Replaces every cached inventory record with the given id by itemDelta. It reads the
	/// dictionary directly and does not load the table, so the inventory must already be cached.
	/// </summary>
	public void ChangeItem(InventoryDB_Record itemDelta)
	{
		var dictContent = chachedTables.FirstOrDefault(x => x.Key == typeof(InventoryDB_Record));
		if (dictContent.Value == null)
		{
			Debug.LogError("Item dont exist " + itemDelta.GetType().Name);
			return;
		}

		var tab = dictContent.Value as List<InventoryDB_Record>;
		if (tab == null)
		{
			Debug.Log("Cant cast to InventoryDB_Record");
			return;
		}

		tab.RemoveAll(x => x.id == itemDelta.id);
		tab.Add(itemDelta);
	}


	/// <summary>
	/// Copies each item's locked count from the stack manager into the cached records.
	/// </summary>
	public void UpdateDBLockCounts()
	{
		var itemsTable = GetTableLocal<InventoryDB_Record>();
		
		if (itemsTable == null)
		{
			Debug.LogError("(table == null)");
			return;
		}

		foreach (var item in itemsTable)
		{
			if (item == null)
			{
				continue;
			}
			item.LockCount = Singleton<BelongingsStackManager>.Instance.GetItemLockedCount(item.id);
		}

		InsertOrReplaceCache(itemsTable);

	}

	/// <summary>
	/// Stores newTable as the cache for T, adding the key when no list is cached yet and
	/// overwriting it otherwise.
	/// </summary>
	public void InsertOrReplaceCache<T>(List<T> newTable) where T : new()
	{
		var cache = chachedTables.FirstOrDefault(x => x.Key == typeof(T));
		if (cache.Value == null)
		{
			//if cache does not exist add
			chachedTables.Add(typeof(T), newTable);
		}
		else
		{
			//if cache exists replace
			var item = chachedTables.FirstOrDefault(x => x.Value == cache.Value);
			chachedTables[typeof(T)] = newTable;
		}
	}

	
	/// <summary>
	/// Serializes each item's stack layout into StackInfo so it is saved with the record.
	/// </summary>
	public void WriteStackInfo()
	{
		List<InventoryDB_Record> table = GetTableData();
		foreach (InventoryDB_Record record in table)
		{
			record.StackInfo = Singleton<BelongingsStackManager>.Instance.InventoryStackToString(record.id);
		}
	}

	public void WriteAll()
	{
		// Must run before the insert loop: it loads both chest tables into the cache and then
		// empties them in the database, so the loop writes back exactly the cached chests.
		ReWriteChestTables(_connection);
        
		WriteStackInfo();

		foreach (var keyValuePair in chachedTables)
		{
			IList q = (IList) keyValuePair.Value;
                
			_connection.InsertAll(q, "OR REPLACE");
		}
	}


	/// <summary>
	/// The two loads matter: without them the drop would discard chest rows that were never read
	/// into memory.
	/// </summary>
	private void ReWriteChestTables(SQLiteConnection connection)
	{
		GetTableLocal<ChestInfo_Record>();
		GetTableLocal<ChestDB_Record>();
		connection.DropTable<ChestInfo_Record>();
		connection.CreateTable<ChestInfo_Record>();
		
		connection.DropTable<ChestDB_Record>();
		connection.CreateTable<ChestDB_Record>();
	}

	/// <summary>
	/// Writes every cached list to a second database at dbPath plus id, recreating its inventory
	/// table only when existsPath is false, then closes that connection.
	/// </summary>
	public void WriteAllNewConnection(int id, bool existsPath)
	{
		var con = new SQLiteConnection(dbPath + id, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
    	if (!existsPath)
   		{
		    con.DropTable<InventoryDB_Record>();
		    con.CreateTable<InventoryDB_Record>();
   		}
		
		ReWriteChestTables(con);
        
		WriteStackInfo();
		foreach (var keyValuePair in chachedTables)
		{
			IList q = (IList) keyValuePair.Value;
                
			con.InsertAll(q, "OR REPLACE");
		}

		con.Close();
	}
	/// <summary>
	/// Writes only the cached list for T to the main connection, loading it first if needed.
	/// </summary>
	public void Write<T>() where T : new()
	{
		var tempTable = GetTableLocal<T>();
		_connection.InsertAll(tempTable, "OR REPLACE");
	}


	public List<T> GetTable<T>() where T : new()
	{
		// Finds the cache entry by its value's list type rather than by key, then falls back to
		// loading through GetTableLocal.
		object table = chachedTables.FirstOrDefault(x => x.Value as List<T> != null).Value;
		if (table == null)
		{
			try
			{
				table = GetTableLocal<T>();
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
			}
		}

		return table as List<T>;
	}


	/// <summary>
	/// Works on the shared InventoryDB.inventoryDB instance and expects the record to exist, since
	/// GetRecord returns null for an unknown id.
	/// </summary>
	public void SetDurability(int id, int value)
	{
		var recordItem = InventoryDB.inventoryDB.GetRecord(id);
		recordItem.durability = value;
		InventoryDB.inventoryDB.ChangeItem(recordItem);
	}



	public List<String> GetAllTableNames()
	{
		// Lists tables from both the main and temp schemas; each row's name column is read into an
		// InventoryDB_Record's name field.
		var Tables = _connection.Query<InventoryDB_Record>(@"SELECT name FROM
    (SELECT * FROM sqlite_master 
   UNION ALL 
   SELECT * FROM sqlite_temp_master)
WHERE type = 'table'
ORDER BY name");

		return Tables.Select(ir => ir.name).ToList();
	}

	/// <summary>
	/// Drops and recreates the three tables directly in the database, leaving chachedTables
	/// untouched, then inserts one inventory record per ItemDataDB row.
	/// </summary>
	public void CreatDatabase()
	{
		Debug.Log("Creating New Database");
		_connection.Table<InventoryDB_Record>().Where(x => x.id == 10);
		_connection.DropTable<InventoryDB_Record>();
		_connection.CreateTable<InventoryDB_Record>();

		_connection.DropTable<ChestDB_Record>();
		_connection.CreateTable<ChestDB_Record>();
		
		_connection.DropTable<ChestInfo_Record>();
		_connection.CreateTable<ChestInfo_Record>();
		
		var startCount = 0;
		if (MySingleton.isCreative)
		{
			// Creative games start with 900 of every item; other games start every item at 0.
			startCount = 900;
		}
		
		var items = InventoryDB.itemsDB.GetTable<ItemDataDB>().Select(t =>
		{
			var record = new InventoryDB_Record();
			record.id = t.id;
			record.name = t._typeItem;
			record.count = startCount;
			return record;
		}).ToArray();

		_connection.InsertAll(items);
	}

	public void CreatDatabase<T>()
	{
		_connection.DropTable<T>();
		_connection.CreateTable<T>();
	}

	public void Delete<T>(T item)
	{
		_connection.Delete(item);
	}

	public static int inventoryCapacity = 1000;

	

	/// <summary>
	/// Removal is a negative AddItem, so outside creative mode it lowers the cached count.
	/// </summary>
	public void RemoveItem(int id, int count)
	{
		AddItem(id, -count);
	}
	
	/// <summary>
	/// Removes count of the slot's first item from the inventory and reports the stack change. The
	/// slot must hold at least one item.
	/// </summary>
	public void RemoveItemFromStack(BaseSlot slot, int count)
	{
		if (slot == null)
		{
			return;
		}
		int itemID = slot.items[0].id;
		// After negation a removal of n is -n, so in creative mode the next check returns without
		// changing anything.
		count = -count;
		var table = GetTableLocal<InventoryDB_Record>();
		var wherQuery = table.Where(x => x.count != 0).ToList();

		if (count <= 0 && MySingleton.isCreative)
		{
			return;
		}
            
		if (count == 0)
		{
			return;
		}

		Item item = new Item();
		item.count = count;
		item.id = itemID;
		InventoryDB_Record temp = new InventoryDB_Record
		{
			name = item.name,
			count = item.count,
			id = item.id
		};
		
		
		
		
		
		
		table = GetTableLocal<InventoryDB_Record>();
		if (table == null)
		{
			return;
		}
		
		if (MySingleton.isCreative)
		{
			if (item.count < 0)
			{
				item.count = 0;
			}
		}

		if (temp == null)
		{
			return;
		}
		
		var old = table.FirstOrDefault(x => x.id == temp.id);
		if (old == null)
		{
			table.Add(temp);
		}
		else
		{
			old.count += temp.count;
		}


		// The negative count goes to DeleteFromStack with the slot's key before the cache is
		// replaced and the listeners run.
		GameEvents.EventManager.Instance.DeleteFromStack(slot.StackKey, count);
		InsertOrReplaceCache(table);
		OnAddItems();
		GameEvents.EventManager.Instance.OnItemRefresh(item.id, item.count);
		GameEvents.EventManager.Instance.OnItemAdded(itemID, count);
        
	}

	public void RemoveItemFromStack(BaseSlot slot)
	{
		RemoveItemFromStack(slot, slot.items[0].count);
    }
    
    
    /// <summary>
    /// Removes the whole stored count of id; the record must exist.
    /// </summary>
    public void RemoveItemFull(int id)
    {
	    var record = GetRecord(id);
	    RemoveItem(record.id, record.count);
    }

    public InventoryDB_Record GetRecord(int ID)
    {
        return GetTableLocal<InventoryDB_Record>().FirstOrDefault(rec => rec.id == ID);
    }

	/// <summary>
	/// Filters the chest records by chest first, then returns the first one holding item ID, or
	/// null.
	/// </summary>
	public ChestDB_Record GetRecordChest(int chestID, int ID)
	{
		var enumerable = GetTableLocal<ChestDB_Record>().Where(record => record.handlerId == chestID);
		return enumerable
			.FirstOrDefault(record => record.id == ID);
	}

	/// <summary>
	/// Builds a new chest record without adding it; AddItemToChest adds it to the cached table.
	/// </summary>
	public ChestDB_Record SetRecordChest(int chestID, int ID)
	{
		var record = new ChestDB_Record();
		record.id = ID;
		record.handlerId = chestID;
		record.keyString = (ID+ "_"+ chestID).ToString();
		record.name = BalanceManager.IdToName(ID);
		
		return record;
	}


	public List<InventoryDB_Record> GetTableData()
	{
		return GetTableLocal<InventoryDB_Record>();
	}
	
	
	/// <summary>
	/// Returns the cached chest record list; the argument is not used.
	/// </summary>
	public List<ChestDB_Record> GetTableDataChest(string tableName)
	{
		return GetTableLocal<ChestDB_Record>();
	}
}
