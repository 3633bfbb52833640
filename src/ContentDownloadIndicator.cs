using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The content download screen: title, message, progress bar, and a play button once the game
/// can go on while the rest downloads.
/// </summary>
public class ContentDownloadIndicator : MonoBehaviour
{
    [SerializeField] private GameObject _canvas;
    [SerializeField] private Image _progress;
    [SerializeField] private Text _title;
    [SerializeField] private Text _message;
    [SerializeField] private GameObject _playButton;

    public void SetProgress(float progress)
    {
        _progress.fillAmount = progress;
    }

    public void SetCanvas(bool state)
    {
        _canvas.SetActive(state);
    }

    public void SetPlayable(bool state)
    {
        _playButton.SetActive(state);
    }

    public void SetTitle(string title)
    {
        _title.text = title;
    }

    public void SetMessage(string message)
    {
        _message.text = message;
    }
}
