/*
 * Plays an animated "items received" sequence: the Scripting coroutine returns slots from the
 * previous run to SmartPool, fades in and spins a background, then shows a caption. The caption is
 * either the given text or three random lines. It then spawns one pooled InventorySlot per entry
 * of itemsToAdd, about a second apart, and ends with a closing caption and the accept button.
 * itemsToAdd must be filled before Scripting starts. The static AlphaFade reaches the shared
 * toNextStage flag through Instance, so it needs an awakened instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ExclusiveAddingItems : MonoBehaviour
{
    [SerializeField]
    private Text actionText;
    [SerializeField]
    private Transform root;
    [SerializeField]
    private GameObject prefab;
    [SerializeField]
    private GameObject acceptButton;
    [SerializeField]
    private Transform bg;

    /// <summary>
    /// When true, a running AlphaFade jumps straight to its end and AddingItems stops waiting
    /// between spawns; both reset it to false when they start.
    /// </summary>
    private bool toNextStage;

    /// <summary>
    /// Slots spawned by the last run, kept so the next Scripting call can despawn them.
    /// </summary>
    List<GameObject> spawned = new List<GameObject>();

    public static ExclusiveAddingItems Instance;

    private static string[] sPre = new string[]
    {
        "Заказыаем в китае.",
        "Платим налоги.",
        "Догоняем курьера.",
        "Жертуем на благоторительность."
    };
    private static string[] sAct = new string[]
    {
        "Открываем пакет...",
        "Заглядыаем внутрь...",
    };
    private static string[] sPost = new string[]
    {
        "Кормим программистов...",
        "Завидуем!",
        "Поздравляем!"
    };

    /// <summary>
    /// Each key/value pair becomes the two arguments of one slot's InitializeSlot.
    /// </summary>
    public Dictionary<int, int> itemsToAdd = new Dictionary<int, int>();

    private void Awake()
    {
        Instance = this;
    }

    IEnumerator AddingItems(Transform root, GameObject prefab)
    {
        toNextStage = false;
        foreach (var it in itemsToAdd)
        {
            var go = SmartPool.Instance.Spawn(prefab);
            go.transform.SetParent(root);
            go.transform.localScale = Vector3.one;
            go.GetComponent<InventorySlot>().InitializeSlot(it.Key, it.Value);
            go.GetComponent<InventorySlot>().isEmpty = true;
            spawned.Add(go);
            // Three entries take about three seconds unless toNextStage is set.
            yield return new WaitForSeconds(toNextStage ? 0f : 1f);
        }
    }

    /// <summary>
    /// Moves alpha by speedPerSecond per second until it passes 0.99 going up or 0.01 going down;
    /// at speed 1 a fade from 0 lasts about a second.
    /// </summary>
    public static IEnumerator AlphaFade(Graphic img, bool isPlus, float speedPerSecond)
    {
        Instance.toNextStage = false;
        while (isPlus ? img.color.a < 0.99f : img.color.a > 0.01)
        {
            if (Instance.toNextStage)
            {
                // Adds or removes a whole unit of alpha in one step, then stops.
                img.color += Color.black * (isPlus ? 1 : -1);
                yield break;
            }
            img.color += Color.black * Time.deltaTime * speedPerSecond * (isPlus ? 1 : -1);
            yield return null;
        }
    }
    public IEnumerator Scripting(string text)
    {
        if (spawned.Count > 0)
        {
            foreach (var go in spawned)
                SmartPool.Instance.Despawn(go);
        }
        spawned.Clear();
        root.gameObject.SetActive(true);
        acceptButton.SetActive(false);
        // Color.black is (0,0,0,1), so this lowers only alpha by one, making the fade start from
        // transparent.
        bg.GetComponent<Image>().color -= Color.black;
        yield return AlphaFade(bg.GetComponent<Image>(), true, 1f);
        // Started without waiting, so it keeps turning the background about z at 10 degrees per
        // second while the captions and slots play.
        StartCoroutine(Rotate(bg, 10f));

        // An empty string selects the random captions, which also fade the background out at the
        // end.
        if (text == string.Empty)
            yield return FunnyTexts();
        else
        {
            actionText.text = text;
            yield return AlphaFade(actionText, true, 1f);
        }
        ///Скрипт основной

        yield return AddingItems(root, prefab);

        //Конец
        actionText.text = "Забирайте!";
        // Restores full alpha, since earlier fades may have left the caption faded out.
        actionText.color = Color.white;
        acceptButton.SetActive(true);
    }

    IEnumerator FunnyTexts()
    {
        // Each phase starts from a transparent caption so the fade-in is visible.
        actionText.color -= Color.black;
        SetRandomText(actionText, sPre);
        yield return AlphaFade(actionText, true, 1f);
        yield return AlphaFade(actionText, false, 1f);
        actionText.color -= Color.black;
        SetRandomText(actionText, sAct);
        yield return AlphaFade(actionText, true, 1f);
        yield return AlphaFade(actionText, false, 1f);
        actionText.color -= Color.black;
        SetRandomText(actionText, sPost);
        yield return AlphaFade(actionText, true, 1f);
        yield return AlphaFade(actionText, false, 1f);
        yield return AlphaFade(bg.GetComponent<Image>(), false, 1f);
    }

    private void SetRandomText(Text text, string[] arr)
    {
        // The int overload of Random.Range excludes its maximum, so any index from 0 to Length-1
        // can come out.
        text.text = arr[Random.Range(0, arr.Length)];
    }

    private bool rotate = true;
    IEnumerator Rotate(Transform transf, float speedPerSecond)
    {
        while(rotate)
        {
            transf.Rotate(0f, 0f, Time.deltaTime * speedPerSecond);
            yield return null;
        }
    }
}
