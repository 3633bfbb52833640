using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's message box: a text with OK and Cancel buttons. A click runs its callback and then
/// closes the box, unless the callback showed another message (SetError) meanwhile. Cancel is shown
/// only when there is something to confirm, i.e. an OK callback.
/// </summary>
public class ErrorDialog : MonoBehaviour
{
    public enum ErrorType
    {
        NotEnoughtMoney,
        ShopSure,
        CraftSkip,
        CraftFail,
        DeleteStack,
        CantPlace
    }

    public static ErrorDialog Instance { get; private set; }

    [SerializeField] private GameObject _panel;
    [SerializeField] private Text _message;
    [SerializeField] private Button _okButton;
    [SerializeField] private Button _cancelButton;

    private Action _ok;
    private Action _cancel;
    private int _shownCount;

    private void Awake()
    {
        Instance = this;
        _okButton.onClick.AddListener(() => Click(_ok));
        _cancelButton.onClick.AddListener(() => Click(_cancel));
    }

    public void SetError(string message, Action ok, Action cancel)
    {
        _ok = ok;
        _cancel = cancel;
        _shownCount++;

        _message.text = message;
        _cancelButton.gameObject.SetActive(ok != null);
        SetActive(true);
    }

    public void SetError(string message, Action ok)
    {
        SetError(message, ok, null);
    }

    public void SetError(ErrorType type)
    {
        SetError(GetMessage(type), null, null);
    }

    public void SetError(ErrorType type, Action ok)
    {
        SetError(GetMessage(type), ok, null);
    }

    public void SetActive(bool state)
    {
        _panel.SetActive(state);
    }

    private void Click(Action callback)
    {
        int shown = _shownCount;
        if (callback != null)
            callback();
        if (shown == _shownCount)
            SetActive(false);
    }

    // The English text is the localization key (category "Error."), as in the other callers of GetError.
    private static string GetMessage(ErrorType type)
    {
        switch (type)
        {
            case ErrorType.NotEnoughtMoney:
                return Localization.GetError("Not enough gold!");
            case ErrorType.ShopSure:
                return Localization.GetError("Are you sure?");
            case ErrorType.CraftSkip:
                return Localization.GetError("Speed up crafting for gold?");
            case ErrorType.CraftFail:
                return Localization.GetError("Not enough ingredients!");
            case ErrorType.DeleteStack:
                return Localization.GetError("Are you sure, you want to delete this stack?");
            default:
                return Localization.GetError("Cant Place Here");
        }
    }
}
