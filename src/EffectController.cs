using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public enum Effect2DType
{
    PickupProgress,
    MoveIcon
}

public abstract class Effect2DArgs
{
}

/// <summary>
/// A pickup that completes after Time seconds by calling Callback.
/// </summary>
public class PuckupProgressArgs : Effect2DArgs
{
    public Vector3 WorldPosition;
    public float Time;
    public Action Callback;
}

/// <summary>
/// An item icon flying from a point of the screen into the bag.
/// </summary>
public class Effect2DMoveIconArgs : Effect2DArgs
{
    public Vector3 ViewportPosition;
    public Sprite Icon;
}

/// <summary>
/// The 2D effects over the game screen: the pickup progress, icons flying to the bag and the
/// tutorial's pointer.
/// </summary>
public class EffectController : RootMotion.Singleton<EffectController>
{
    private const float MOVE_TIME = 0.5f;

    [SerializeField] private Image _pickupProgress;
    [SerializeField] private Image _moveIcon;
    [SerializeField] private GameObject _movePointer;

    private Coroutine _pickup;

    public void CreateEffect(Effect2DType type, Effect2DArgs args)
    {
        switch (type)
        {
            case Effect2DType.PickupProgress:
                // One pickup at a time: a new one (or an empty one, a tap on nothing) cancels the last.
                if (_pickup != null)
                    StopCoroutine(_pickup);
                _pickup = StartCoroutine(PickupProgress((PuckupProgressArgs)args));
                break;
            case Effect2DType.MoveIcon:
                StartCoroutine(MoveIcon((Effect2DMoveIconArgs)args));
                break;
        }
    }

    /// <summary>
    /// Shows the pointer over rect for a moment (tutorial hint at target).
    /// </summary>
    public void CreateMove(GameObject target, Vector2 pivot, RectTransform rect)
    {
        if (_movePointer)
            StartCoroutine(MovePointer(rect));
    }

    private IEnumerator PickupProgress(PuckupProgressArgs args)
    {
        if (_pickupProgress)
            _pickupProgress.enabled = args.Time > 0;

        for (float time = 0; time < args.Time; time += Time.deltaTime)
        {
            if (_pickupProgress)
                _pickupProgress.fillAmount = time / args.Time;
            yield return null;
        }

        if (_pickupProgress)
            _pickupProgress.enabled = false;
        _pickup = null;
        if (args.Callback != null)
            args.Callback();
    }

    private IEnumerator MoveIcon(Effect2DMoveIconArgs args)
    {
        if (!_moveIcon)
            yield break;

        _moveIcon.sprite = args.Icon;
        _moveIcon.enabled = true;
        yield return new WaitForSeconds(MOVE_TIME);
        _moveIcon.enabled = false;
    }

    private IEnumerator MovePointer(RectTransform rect)
    {
        _movePointer.transform.SetParent(rect, false);
        _movePointer.SetActive(true);
        yield return new WaitForSeconds(MOVE_TIME);
        _movePointer.SetActive(false);
    }
}
