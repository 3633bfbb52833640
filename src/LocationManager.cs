/*
 * Streams a grid of world segments around the player as additively loaded scenes. GetMap builds
 * the segment list from an XML map file. When a level loads, the player's rigidbody is frozen
 * while WaitButton queues every segment near the player and AddScene loads them. SceneLoaded
 * removes arrived scenes from ToLoadScenes and unfreezes the player once the queue empties.
 * Afterwards each PlayerUpdate re-centres the grid when the player has moved far enough, queuing
 * near segments and unloading far ones; a declined bundle gets a fog object in place of its
 * scenes.
 */
using AssetBundles;
using static GALMEZA.Patterns.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.AI;
using UnityEngine.Events;

public class LocationManager : MonoBehaviour
{
    /// <summary>
    /// Points at the most recently enabled manager; ShowMessage writes declined bundles through it.
    /// </summary>
    public static LocationManager instance;
    [Header("Игрок:")]
    public Transform player;
    [Header("Корректор пивота:")]
    public Vector3 offSet;
    /// <summary>
    /// Flattened player position at the last streaming pass; movement is measured from here.
    /// </summary>
    private Vector3 oldPos;
    public int newCubes;
    protected bool setKinematic;
    public static bool button;

    //Фальшивые фоги
    public List<string> notLoadBundles;
    /// <summary>
    /// Dialog handshake: ReciveMessage sets both, and ShowMessage polls reciveMarker and then reads
    /// loadMessage.
    /// </summary>
    private bool reciveMarker, loadMessage;

    [Header("Сцены:")]
    public List<SceneStruct> scenesStruct = new List<SceneStruct>();
    [Header("Размер сегмента:")]
    public float segmentScale = 1f;
    [Header("Шаг проверки (сколько сегментов):")]
    public float changeStep = 1f;
    [Header("Обзор (сколько сегментов):")]
    public float visibility = 1.5f;
    /// <summary>
    /// Filled by ChangeWorld and drained by UnloadScenes on the next PlayerUpdate.
    /// </summary>
    List<string> scenesToRemove = new List<string>();
    Dictionary<SceneStruct, GameObject> fogs = new Dictionary<SceneStruct, GameObject>();
    /// <summary>
    /// Lowercased bundle names whose bundle-named scene was already queued during the initial load.
    /// </summary>
    List<string> NavMeshScenes = new List<string>();

    /// <summary>
    /// Scenes requested but not yet loaded; PlayerUpdate starts no new pass while it is non-empty.
    /// </summary>
    public List<SceneStruct> ToLoadScenes = new List<SceneStruct>();
    #region Базовые функции
    void OnEnable()
    {
        instance = this;

        var temp = MySingleton.Instance.name;

        GetMap();
        SaveController.levelLoaded += OnLevelLoaded;

        PlayerStats.playerUpdate += PlayerUpdate;

        SceneManager.sceneLoaded += SceneLoaded;
    }

    void OnDisable()
    {
        SaveController.levelLoaded -= OnLevelLoaded;
        PlayerStats.playerUpdate -= PlayerUpdate;

        SceneManager.sceneLoaded -= SceneLoaded;
    }

    public void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // An empty queue here means the scene was not requested by this manager, so the player
        // stays frozen.
        bool tutorial = ToLoadScenes.Count == 0;
        var removeSceneStructs = new List<SceneStruct>();

        // Matches are collected first and removed in a second loop, because removing from a list
        // while enumerating it throws.
        foreach (var ss in ToLoadScenes)
        {
            if (ss.sceneName == scene.name)
            {
                removeSceneStructs.Add(ss);
            }
        }

        foreach (var ss in removeSceneStructs)
        {
            ToLoadScenes.Remove(ss);
        }

        // The player is released only after the last queued scene arrives; AddScene also drops
        // already-loaded or declined entries from the queue.
        if (setKinematic && !tutorial && ToLoadScenes.Count == 0)
        {
            setKinematic = false;
            PlayerStats.instance.transform.GetComponent<Rigidbody>().isKinematic = false;
        }
    }

    public void GetMap()
    {
        scenesStruct.Clear();

        var worldSegments = XmlSerial.ReadXml<List<WorldSegment>>(Application.persistentDataPath + "/" + ContentManager.globalMapSaveName);

        foreach (var ws in worldSegments)
        {
            for (int lenX = 0; lenX < ws.x; lenX++)
            {
                for (int lenZ = 0; lenZ < ws.z; lenZ++)
                {
                    // Each map entry covers a block of ws.x by ws.z segments; for root (2,3), x=2,
                    // z=1 and segmentScale 10 this adds "2_3" at (20,0,30) and "3_3" at (30,0,30).
                    scenesStruct.Add(new SceneStruct()
                    {
                        coords = new Vector3((ws.root.x + lenX) * segmentScale, 0, (ws.root.z + lenZ) * segmentScale),
                        sceneName = string.Format(ws.root.x + lenX + "_" + (ws.root.z + lenZ)),
                        bundleName = ws.bundleName.ToLower()
                    });
                }
            }
        }
    }

    private void PlayerUpdate()
    {
        // Stays null until WaitButton finishes the initial load, so streaming is idle before that.
        if (player == null)
            return;
        // With changeStep 1 and segmentScale 10, the player must move more than 10 units on the XZ
        // plane from oldPos.
        if (Vector3.Distance(GetProectedPosition(player.position), oldPos) > changeStep * segmentScale && newCubes == 0 && ToLoadScenes.Count == 0)
        {
            ChangeWorld();
        }
        // Runs on every update, so segments marked by ChangeWorld are unloaded at once.
        UnloadScenes();
    }

    private void UnloadScenes()
    {
        // Walks backwards so removals do not shift entries not yet visited; each entry is dropped
        // even if its scene was not loaded.
        for (int i = scenesToRemove.Count - 1; i >= 0; i--)
        {
            if (SceneManager.GetSceneByName(scenesToRemove[i]).isLoaded)
            {
                SceneManager.UnloadScene(scenesToRemove[i]);
            }
            scenesToRemove.Remove(scenesToRemove[i]);
        }
    }

    private void OnLevelLoaded()
    {
        // setKinematic tells SceneLoaded to restore physics once the queued scenes are in.
        setKinematic = true;
        PlayerStats.instance.transform.GetComponent<Rigidbody>().isKinematic = true;
        StartCoroutine(WaitButton());
    }

    IEnumerator WaitButton()
    {
        while (!ContentManager.Instance)
        {
            yield return null;
        }
        var playerTransform = PlayerStats.instance.transform;
        oldPos = GetProectedPosition(playerTransform.position);
        for (int i = 0; i < scenesStruct.Count; i++)
        {
            // With visibility 1.5 and segmentScale 10 the radius is 15, so the 3 by 3 block around
            // the player is taken (diagonal 14.14) and segments 20 away are not.
            if (Vector3.Distance(oldPos, scenesStruct[i].coords) < visibility * segmentScale)
            {
                var TB = scenesStruct[i].bundleName;
                // The first time a bundle is met, an extra entry whose scene name is the
                // lowercased bundle name is queued ahead of its segment.
                if (!NavMeshScenes.Contains(scenesStruct[i].bundleName.ToLower()))
                {
                    var ss = scenesStruct[i];
                    ss.sceneName = ss.bundleName.ToLower();
                    ToLoadScenes.Add(ss);
                    NavMeshScenes.Add(scenesStruct[i].bundleName.ToLower());
                }
                ToLoadScenes.Add(scenesStruct[i]);
            }
        }
        Debug.Log("<color=red>" + "AddScene PRE" + "</color>");
        // isFirst skips the download prompt for this initial batch.
        yield return AddScene(ToLoadScenes.ToArray(), true);
        Debug.LogError("POST");
        button = false;
        player = playerTransform;
    }
    #endregion
    #region Второстепенные функции
    private void ChangeWorld()
    {
        scenesToRemove.Clear();
        // The new centre is taken before the distance checks, so both loading and unloading use
        // it.
        oldPos = GetProectedPosition(player.position);
        for (int i = 0; i < scenesStruct.Count; i++)
        {
            if (Vector3.Distance(oldPos, scenesStruct[i].coords) < visibility * segmentScale)
            {

                var ss = scenesStruct[i];
                if (!SceneManager.GetSceneByName(ss.sceneName).isLoaded)
                {
                    ToLoadScenes.Add(scenesStruct[i]);
                }
            }
            else
            {
                // Every out-of-range segment is listed; UnloadScenes only unloads those actually
                // loaded.
                scenesToRemove.Add(scenesStruct[i].sceneName);
                GameObject fog;
                if (!fogs.TryGetValue(scenesStruct[i], out fog))
                {
                    continue;
                }
                fogs.Remove(scenesStruct[i]);
                Destroy(fog);
            }
        }
        StartCoroutine(AddScene(ToLoadScenes.ToArray()));
    }

    private Vector3 GetProectedPosition(Vector3 vector)
    {
        Vector3 tempVector = vector;
        // Applies the pivot correction and drops height, so distances compare with coords that
        // always have y 0.
        tempVector += offSet;
        tempVector.y = 0;
        return tempVector;
    }

    /// <summary>
    /// Добавление сцены
    /// </summary>
    /// <param name="scenesToLoad">Сцены для загрузки</param>
    IEnumerator AddScene(SceneStruct[] scenesToLoad, bool isFirst = false)
    {
        Debug.Log("MyFirst " + isFirst);
        // Waits one frame before any loading starts.
        yield return null;
        Debug.Log("AddScene " + isFirst);
        if (notLoadBundles == null)
            notLoadBundles = new List<string>();
        AssetBundleManager.DebugLoadedBundles();
        foreach (var scene in scenesToLoad)
        {
            // A bundle that is neither loaded nor loading makes the player choose before its scene
            // is loaded.
            if (!isFirst && !AssetBundleManager.IsBundleLoaded(scene.bundleName) && !AssetBundleManager.IsBundleLoading(scene.bundleName))
            {
                yield return ShowMessage(scene.bundleName, scene.sceneName, LoadSceneMode.Additive);
            }
            if (!notLoadBundles.Contains(scene.bundleName.ToLower()))
            {
                while (!ContentManager.Instance)
                {
                    yield return null;
                }
                bool isLoaded = SceneManager.GetSceneByName(scene.sceneName).isLoaded;
                // An already-loaded scene raises no sceneLoaded event, so it is taken off the
                // queue here.
                if (isLoaded)
                {
                    ToLoadScenes.Remove(scene);
                    continue;
                }
                Debug.LogWarning("AddScene");
                yield return ContentManager.Instance.LoadSceneAnync(scene.bundleName, scene.sceneName, LoadSceneMode.Additive);
            }
            else
            {
                // Declined bundles leave the queue and get one fog per segment, keyed by the
                // segment in fogs.
                ToLoadScenes.Remove(scene);
                if (!fogs.ContainsKey(scene))
                {
                    GameObject fo = Instantiate(Resources.Load<GameObject>("GlobalFog"));
                    fo.transform.position = scene.coords;
                    fogs.Add(scene, fo);
                    Debug.LogError("FOG!!!");
                }
            }
        }
    }

    void ReciveMessage(bool load)
    {
        Debug.LogWarning("ReciveMessage " + load);
        reciveMarker = true;
        loadMessage = load;
    }
    /// <summary>
    /// Shows the bundle name on the loading indicator, waits for the error dialog, and asks whether
    /// to load the new island.
    /// </summary>
    IEnumerator ShowMessage(string bundleName, string sceneName, LoadSceneMode mode)
    {
        Debug.LogWarning("ShowMessage");
        ContentManager.Instance.indicatior.SetCanvas(true);
        ContentManager.Instance.indicatior.SetTitle(bundleName);
        while (!ErrorDialog.Instance)
        {
            yield return null;
        }

        string t = Localization.GetError(
            "Congratulations! You have found new island. Do you want to load it?"
            );

        ErrorDialog.Instance.SetError(t, () =>
        {
            ReciveMessage(true);

            ErrorDialog.Instance.SetActive(false);
        }, () =>
        {
            ReciveMessage(false);
            ErrorDialog.Instance.SetActive(false);
        });

        // Polls each frame until a dialog button calls ReciveMessage; the marker is then reset for
        // the next prompt.
        while (!reciveMarker)
        {
            Debug.LogWarning("!reciveMarker");
            yield return null;
        }
        reciveMarker = false;
        button = true;

        Debug.LogWarning("loadMessage " + loadMessage);

        // A refusal is recorded in notLoadBundles, which makes AddScene place fog instead of
        // loading.
        if (!loadMessage)
        {
            Debug.Log("notLoadBundlesAdd " + bundleName);
            if (instance != null)
                instance.notLoadBundles.Add(bundleName);
        }

    }

    /// <summary>
    /// Добавление сцены
    /// </summary>
    /// <param name="sceneStruct">Сцена для загрузки</param>
    IEnumerator AddScene(SceneStruct sceneStruct)
    {
        if (notLoadBundles == null)
            notLoadBundles = new List<string>();

        if (!AssetBundleManager.IsBundleLoaded(sceneStruct.bundleName) && !AssetBundleManager.IsBundleLoading(sceneStruct.bundleName))
        {
            yield return ShowMessage(sceneStruct.bundleName, sceneStruct.sceneName, LoadSceneMode.Additive);
        }
        if (!notLoadBundles.Contains(sceneStruct.bundleName.ToLower()))
        {
            while (!ContentManager.Instance)
            {
                yield return null;
            }
            Debug.LogWarning("AddScene");
            yield return ContentManager.Instance.LoadSceneAnync(sceneStruct.bundleName, sceneStruct.sceneName, LoadSceneMode.Additive);
        }

        // Checked again after the prompt, so a refusal made there still places fog.
        if (notLoadBundles.Contains(sceneStruct.bundleName.ToLower()))
        {
            if (!fogs.ContainsKey(sceneStruct))
            {
                GameObject fog = Instantiate(Resources.Load<GameObject>("GlobalFog"));
                fog.transform.position = sceneStruct.coords;
                fogs.Add(sceneStruct, fog);

                Debug.LogWarning("Added FOG!!!");
            }
        }
    }
    #endregion
}
