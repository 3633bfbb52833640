/*
 * Plays a wet-lens effect when EventManager raises dryLense. The renderer is shown, spray normal
 * and cutout textures are stepped over dryingTime, then the material's _Cutout value is ramped
 * down, and the renderer is hidden. Only one run happens at a time, and dryEnum marks a run in
 * progress.
 */
using System.Collections;
using GameEvents;
using UnityEngine;

public class AquaLens : MonoBehaviour
{
    [SerializeField] private Material airLensMaterial;
    [SerializeField] private Renderer _render;

    [Space(5)] public Texture2D[] sprayFrames;
    public Texture2D[] sprayFramesCutout;

    [SerializeField] private bool dry;
    IEnumerator dryEnum;
    
    [Header("Set how long the lens stays wet after diving up.")]
    public float wetTime = 1.0f;
    [Space(5)]
    [Header("Set how long the lens needs to dry.")]
    public float dryingTime = 1.5f;

    public float rundownSpeed = 72;

    int _sprayFrameIndex;

    public AquaLens(Material airLensMaterial)
    {
        this.airLensMaterial = airLensMaterial;
    }

    void OnEnable()
    {
        EventManager.Instance.dryLense += StartDrying;
    }
    void OnDisable()
    {
        EventManager.Instance.dryLense -= StartDrying;
        // Clearing the marker lets StartDrying begin a fresh run after the component is enabled
        // again.
        dryEnum = null;
    }

    void StartDrying()
    {
        // A dry event that arrives during a run is ignored.
        if (dryEnum != null) return;
        dryEnum = Dry();
        StartCoroutine(dryEnum);
    }

    IEnumerator Rundown()
    {
        foreach (var tex in sprayFrames)
        {
            // Spreads dryingTime evenly across the frames; for example, 1.5 s over 6 frames waits
            // 0.25 s before each step.
            yield return new WaitForSeconds(dryingTime / sprayFrames.Length);
            NextFrame();
        }
    }

    IEnumerator Dryng()
    {
        // i falls from 1 to just below -0.1 at real-time speed, taking about 1.1 s. Dividing by
        // wetTime scales the cutout value, not the duration; with wetTime 2 the cutout starts at
        // 0.5.
        for (var i = 1.0f; i > -0.1; i -= Time.deltaTime)
        {
            SetCutout(i / wetTime);
            yield return null;
        }
    }

    IEnumerator Dry()
    {
        _render.enabled = true;
        SetCutout(1);
        // Yielding the nested enumerators runs Rundown to completion, then Dryng, before the
        // renderer is hidden.
        yield return Rundown();
        yield return Dryng();
        dryEnum = null;
        _render.enabled = false;
    }

    private void NextFrame()
    {
        // Wraps the index; sprayFramesCutout needs at least as many entries as sprayFrames or the
        // lookup goes out of range.
        if (_sprayFrameIndex >= sprayFrames.Length)
        {
            _sprayFrameIndex = 0;
        }

        airLensMaterial.SetTexture("_CutoutReferenceTexture", sprayFramesCutout[_sprayFrameIndex]);
        airLensMaterial.SetTexture("_Normal", sprayFrames[_sprayFrameIndex]);
        _sprayFrameIndex++;
    }

    private void SetCutout(float value)
    {
        airLensMaterial.SetFloat("_Cutout", value);
    }
}
