using UnityEngine;
using UnityEngine.UI;

public class ContentSlot : MonoBehaviour
{
    [SerializeField]
    Text title;

    [SerializeField]
    Image indicator;

    /// <summary>
    /// Hides Object.name, so setting it does not rename the GameObject.
    /// </summary>
    public string name {get;set;}
    public string bundleName { get; set; }
    public string URL { get; set; }
    /// <summary>
    /// Shared by all slots: the last selected one, whose indicator is switched off on the next
    /// selection so only one shows.
    /// </summary>
    public static ContentSlot slot;
    /// <summary>
    /// Обновляет информацию действет в слоте, без прямой "привязки к бандлу"
    /// </summary>
    /// <param name="prefabName"></param>
    /// <param name="bundleName"></param>
    /// <param name="URL"></param>
    public void UpdateSlot(string prefabName, string bundleName, string URL)
    {
        name = prefabName;
        this.bundleName = bundleName;
        this.URL = URL;

        Debug.LogFormat("{0} {1} {2}", prefabName, bundleName, URL);
        SetTitle(prefabName);
    }

    /// <summary>
    /// Обновляет информацию действенную в слоте на основе информации о бандле с которым меняем связь
    /// </summary>
    /// <param name="bundle"></param>
    public void UpdateSlot(Bundle bundle)
    {
        // The bundle name serves as both the prefab name and the bundle name.
        UpdateSlot(bundle.name, bundle.name, bundle.link);
    }

    void SetTitle(string text)
    {
        title.text = text;
    }

    public void SetActiveThis()
    {
        ContentManager.Instance.StartLoadBundle(name);
        // Null on the first selection; then only this indicator is turned on.
        if(slot != null)
        slot.indicator.enabled = false;

        this.indicator.enabled = true;

        slot = this;
    }
}
