using System.Collections;
using System.Linq;
using UnityEngine;

public class CheckCollider : MonoBehaviour {
    #region Fields

    [SerializeField] private MeshRenderer _renderer;
    [SerializeField] private Collider _collider;
    [SerializeField] private Vector3 _bounds;
    [SerializeField] private Vector3 _offset;
    public int DefaultValue;
    public int Count;
    private readonly WaitForSeconds _second = new WaitForSeconds(1f);
    private Collider[] _colliders = new Collider[3];

    #endregion

    #region Unity lifecycle

    private void Start() {
        // Assigns _collider from this object's collider. Its own collider shows up in the
        // overlap while enabled, so one hit is allowed.
        if (_collider = GetComponent<Collider>()) {
            DefaultValue = 1;
        }

        if (_renderer == null) {
            _renderer = gameObject.GetComponent<MeshRenderer>();
        }

        StartCoroutine(Check());
    }

    #endregion

    #region Method

    private IEnumerator Check() {
        while (true) {
            // The box spans from position plus offset along the positive axes. Bounds of (2,2,2)
            // put the centre 1 unit along each axis. Count is capped at the buffer size of 3.
            Count = Physics.OverlapBoxNonAlloc(transform.position + _bounds/2f + _offset, _bounds/2f, _colliders, Quaternion.identity, -1, QueryTriggerInteraction.Ignore);
            // Its own collider shows up in the overlap only while enabled, and the player's
            // collider (among the first Count found) is also allowed, so a player standing inside
            // does not hide the object.
            DefaultValue = (_collider && _collider.enabled ? 1 : 0) + (_colliders.Take(Count).Any(x => x != null && x.CompareTag("Player")) ? 1 : 0);
            // Renderer and collider hide when more colliders overlap than allowed. This is checked
            // once per second.
            _renderer.enabled = Count <= DefaultValue;
            if (_collider) _collider.enabled = Count <= DefaultValue;
            yield return _second;
        }
        // ReSharper disable once FunctionNeverReturns
    }

    #endregion

    private void OnDrawGizmos() {
        if (_renderer && _renderer.enabled) {
            Gizmos.color = Color.white - Color.black * 0.9f;
            Gizmos.DrawCube(transform.position + _bounds / 2 + _offset, _bounds);
        }
    }

}
