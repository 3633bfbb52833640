/*
 * Crosshair UI whose colour follows the highest active CrossHairStates flag, kept in a bit set.
 * UpdateTarget places it over a world point, clamped to the middle of the screen. Instance finds
 * the object lazily, and OnEnable makes the most recently enabled one the instance.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CrossHairIndicator : MonoBehaviour
{
    private static CrossHairIndicator _instance;
    public static CrossHairIndicator Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<CrossHairIndicator>();
            return _instance;
        }
    }
    public enum CrossHairStates
    {
        Empty,
        CanAim,
        CanAttack
    }
    private CrossHairStates _state;
    public CrossHairStates state
    {
        get { return _state; }
    }
    private CrossHairStates _stateTemp;
    public int byteState;
    public bool Aim;
    [SerializeField] private Color def;
    [SerializeField] private Color canAttack;
    [SerializeField] private Color canAim;

    [SerializeField] private Image _image;

    [SerializeField] private Transform root;

    public void AddState(CrossHairStates ch, bool isAdd = true)
    {
        // Each state gets one bit: Empty is 1, CanAim is 2 and CanAttack is 4.
        byte st = (byte)Mathf.Pow(2, (int)ch);
        // For example, adding CanAim and CanAttack gives 6; removing CanAttack leaves 2, which
        // resolves to CanAim.
        if (isAdd) byteState |= st;
        else byteState &= ~st;
        UpdateState();
    }

    void UpdateState()
    {
        // The default is Empty, which is also the result when no bits are set.
        CrossHairStates lastState = new CrossHairStates();
        // Scans the int's 32 bits from the top down, so the highest set state wins.
        System.Collections.BitArray b = new System.Collections.BitArray(System.BitConverter.GetBytes(byteState));
        for (int i = b.Length - 1; i >= 0; i--)
        {
            if (b[i])
            {
                lastState = (CrossHairStates)i;
                break;
            }
        }
        // The image colour is touched only when the resolved state changes.
        if (lastState != _state)
        {
            _state = lastState;
            switch (_state)
            {
                case CrossHairStates.Empty:
                    _image.color = def;
                    break;
                case CrossHairStates.CanAim:
                    _image.color = canAim;
                    break;
                case CrossHairStates.CanAttack:
                    _image.color = canAttack;
                    break;
            }
        }
    }

    [SerializeField] private Image _fillСircle;
    public Image FillСircle { get { return _fillСircle; } set { _fillСircle = value; } }

    void OnEnable()
    {
        _instance = this;
    }

    public Ray attackRay
    {
        // A ray from the first-person camera through the crosshair image's current screen
        // position.
        get { return SettingsController.Instance.FPCamera.ScreenPointToRay(_image.transform.position); }
    }

    public void UpdateTarget(Vector3 position)
    {
        // WorldToScreenPoint's z is the depth and is kept; only x and y are clamped.
        root.position = SettingsController.Instance.FPCamera.WorldToScreenPoint(position);
        // Keeps the crosshair within 20%–80% of the screen; at 1920 px wide, x stays between 384
        // and 1536.
        clampedPos.x = Mathf.Clamp(root.position.x, 0.2f * Screen.width, 0.8f * Screen.width);
        clampedPos.y = Mathf.Clamp(root.position.y, 0.2f * Screen.height, 0.8f * Screen.height);
        clampedPos.z = root.position.z;
        root.position = clampedPos;
    }

    public void Clear()
    {
        root.localPosition = Vector3.zero;
    }

    public void SetActiveFillСircle(bool state)
    {
        // The fill is reset to full when shown and to empty when hidden.
        FillСircle.fillAmount = state ? 1 : 0;
        FillСircle.gameObject.SetActive(state);
    }

    Vector3 clampedPos;
}
