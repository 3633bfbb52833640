/*
 * Keeps this object at a fixed offset from a target, by default the player's transform, and
 * updates in LateUpdate after other movement; it also runs in edit mode. The offset is taken once
 * from the start position, and per-axis freeze flags pin coordinates to that start.
 */
using Game.Characters.Player;
using UnityEngine;

[ExecuteInEditMode]
public class SimpleFollow : MonoBehaviour
{
    public static SimpleFollow instance;
    
    [SerializeField] private Transform _transform;
    public Transform m_transform
    {
        // Falls back to the player's transform when none is assigned, and derives the offset at
        // that point if it is still zero.
        get
        {
            if (_transform == null && PlayerAttack.instance != null)
            {
                m_transform = PlayerAttack.instance.transform;
                if (deltaPosition == Vector3.zero)
                    deltaPosition = startPosition - _transform.position;
            }
            return _transform;
        }
        set
        {
            _transform = value;
        }
    }
    
    [Range(0f, 5f)]
    [SerializeField] private float smooth = 0.25f;
    [SerializeField] private bool useLocal;
    public bool freezeX;
    public bool freezeY;
    public bool freezeZ;
    public Vector3 deltaPosition;
    public Vector3 startPosition;
    public bool makeInstance;

    private Vector3 plusDelta = Vector3.zero;

    private void Awake()
    {
        // A zero vector counts as unset for both startPosition and deltaPosition.
        if (makeInstance) instance = this;
        if (startPosition == Vector3.zero)
            startPosition = transform.position;

        if (deltaPosition == Vector3.zero && m_transform)
            deltaPosition = startPosition - m_transform.position;
    }

    void LateUpdate()
    {
        if (m_transform)
        {
            // Example: start (0,10,-5) with the target at the origin gives offset (0,10,-5). With
            // the target at (3,0,0) this object goes to (3,10,-5), and freezeX moves x back to 0.
            transform.position = m_transform.position + deltaPosition;

            // useLocal copies rotation only; the position offset stays in world axes.
            if (useLocal)
            {
                transform.rotation = m_transform.rotation;
            }

            if (freezeX)
            {
                transform.position -= (transform.position.x - startPosition.x) * Vector3.right;
            }

            if (freezeY)
            {
                transform.position -= (transform.position.y - startPosition.y) * Vector3.up;
            }

            if (freezeZ)
            {
                transform.position -= (transform.position.z - startPosition.z) * Vector3.forward;
            }
        }
    }
}
