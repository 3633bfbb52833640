using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One tip line on the HUD. SetTip shows the text as given (callers localize it) for a few seconds;
/// a new tip restarts the time. The component stays active; only the panel is shown and hidden.
/// </summary>
public class TipsController : MonoBehaviour
{
    public static TipsController instance;

    [SerializeField] private GameObject _panel;
    [SerializeField] private Text _text;
    [SerializeField] private float _showTime = 3f;

    private Coroutine _hiding;

    private void Awake()
    {
        instance = this;
    }

    public void SetTip(string tip)
    {
        _text.text = tip;
        SetActive(true);

        if (_hiding != null)
            StopCoroutine(_hiding);
        _hiding = StartCoroutine(HideLater());
    }

    public void SetActive(bool state)
    {
        _panel.SetActive(state);
    }

    // Real time, so tips also go away while the game is paused (inventory, dialogs).
    private IEnumerator HideLater()
    {
        yield return new WaitForSecondsRealtime(_showTime);
        _hiding = null;
        SetActive(false);
    }
}
