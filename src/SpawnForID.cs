/*
 * Keeps a table of spawn points by ID in an XML file under the persistent data path. Start writes
 * a file holding one default record if none exists, and LoadSpawnTable reads the file into
 * SpawnRecords.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using static GALMEZA.Patterns.Base;
using System.Xml.Serialization;

public class SpawnRecord
{
    public int Id;
    public float X;
    public float Y;
    public float Z;
    
    /// <summary>
    /// Read-only, so XML serialization stores only X, Y and Z and this vector is rebuilt from them.
    /// </summary>
    public Vector3 spawnPoint
    {
        get
        {
           return new Vector3(X,Y,Z);
        }
    }
}

public class SpawnForID : MonoBehaviour
{
    public static string filename = "spawnPointsByID.xml";

    public List<SpawnRecord> SpawnRecords;

    [ContextMenu("Save XML")]
    private void Save()
    {
        var xmldb = new List<SpawnRecord>();
        xmldb.Add(new SpawnRecord());

        XmlSerial.WriteXml(fullPath, xmldb, false);
    }

    public static string fullPath
    {
        get
        {
            return Application.persistentDataPath + Path.DirectorySeparatorChar + filename;
        }
    }

    public void LoadSpawnTable()
    {
        SpawnRecords = XmlSerial.ReadXml<List<SpawnRecord>>(fullPath);
    }

    void Start()
    {
        if (!File.Exists(fullPath))
        {
            Save();
        }
    }
}
