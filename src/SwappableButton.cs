/*
 * Puts a UI button into either its normal or its blocked look: it picks the localized text from
 * one of two keys, sets the text colour and sets whether the button can be clicked. The Text and
 * Button references are found on first use when they are not assigned.
 */
using UnityEngine;
using UnityEngine.UI;


public class SwappableButton : MonoBehaviour
{
    [SerializeField] Text _text;
    [SerializeField] Button _button;
    [SerializeField] string _baseText;
    [SerializeField] string _swapText;
    [SerializeField] Color _baseColor = Color.white;
    [SerializeField] Color _swapColor = new Color32(174, 42, 42, 255);

    public Text Text
    {
        get
        {
            // Falls back to the first Text among this object's children.
            if ( _text == null )
                _text = GetComponentInChildren<Text>();

            return _text;
        }
        set { _text = value; }
    }

    public UnityEngine.UI.Button Button
    {
        get
        {
            if ( _button == null )
                _button = GetComponent<UnityEngine.UI.Button>();

            return _button;
        }
        set { _button = value; }
    }

    public void SwapAll( bool state, string baseText, string swapText = "BLOCKED" )
    {
        // When state is true the button gets the base text, base colour and is clickable. When
        // false it gets the swap key (by default "BLOCKED"), the swap colour, and cannot be
        // clicked.
        Text.text        = state ? Localization.GetGameName( baseText ): Localization.GetGameName( swapText );
        Text.color       = state ? _baseColor : _swapColor;
        Button.interactable = state;
    }

}
