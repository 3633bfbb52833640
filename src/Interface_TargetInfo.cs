/*
 * Shows a target's name with a health bar and a tame bar, then hides them after five seconds
 * without another update. Each SetInto or BarChanges call makes the visuals visible, writes the
 * values and restarts the hide timer held in disable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Interface_TargetInfo : MonoBehaviour
{
    public static Interface_TargetInfo instance;
    [SerializeField]
    Text targetName;
    [SerializeField]
    Image backGroung;
    [SerializeField]
    Image fillBar;
    [SerializeField]
    Image tameFillBar;
    private EnvironmentObject _target;
    IEnumerator disable;
    public EnvironmentObject target
    {
        set
        {
            _target = value;
        }
    }

    void Awake()
    {
        instance = this;
        disable = Disable();
        StartCoroutine(disable);
    }
    void OnEnable()
    {
        SetActive(false);
    }

    public void SetInto(float fill, string name)
    {
        gameObject.SetActive(true);
        SetActive(true);
        fillBar.fillAmount = fill;
        targetName.text = name;
        // Stopping the previous timer before starting a new one keeps an old countdown from hiding
        // fresh data early.
        if (disable != null)
            StopCoroutine(disable);
        disable = Disable();
        StartCoroutine(disable);
    }

    public void BarChanges(float fill, float hpFill, string name)
    {
        // Only this path localizes the name; SetInto shows its name as given.
        string localizedName = Localization.GetSourceName(name);
        gameObject.SetActive(true);
        SetActive(true);
        tameFillBar.fillAmount = fill;
        fillBar.fillAmount = hpFill;
        targetName.text = localizedName;
        if (disable != null)
            StopCoroutine(disable);
        disable = Disable();
        StartCoroutine(disable);
    }

    IEnumerator Disable()
    {
        yield return new WaitForSeconds(5f);
        SetActive(false);
    }

    /// <summary>
    /// Toggles only the child graphics; the GameObject itself stays active.
    /// </summary>
    void SetActive(bool state)
    {
        backGroung.enabled = state;
        fillBar.enabled = state;
        tameFillBar.enabled = state;
        targetName.enabled = state;
    }
}
