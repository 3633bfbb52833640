/*
 * Drives the day/night look each frame, in edit mode as well. When a SunController exists it
 * supplies the day progress; otherwise the serialized _dayProgress is used as set. That progress
 * samples the colour gradients and the wind and sun curves. The fire nearest the player is then
 * picked, and every value is pushed to global shader properties, fog colour and the sky material.
 */
using System.Collections.Generic;
using Core.Extentions;
using UnityEngine;

[System.Serializable]
public class DaySettings
{
	public string name;
	public Vector3 sunRotation;
}

[ExecuteInEditMode]
public class DayTime : MonoBehaviour
{
    public static DayTime Instance;

    public Vector4 m_LightVector;

    public Color m_DayColor = Color.white;
    public Color m_FogColor = Color.grey;
    public Color m_SkyColor = Color.grey;
    public Color m_SunColor = Color.grey;
    public Color m_CloudsColor = Color.grey;

    public Material m_SkyMaterial;

    [Space(20)]
    [SerializeField]
    private Transform light;
    private Light lightPoint => _lightPoint ?? (_lightPoint = light.GetComponent<Light>());
    private Light _lightPoint;

    [SerializeField]
    private List<DaySettings> settings = new List<DaySettings>();

    public Gradient m_DayCycleColor;
    public Gradient m_FogCycleColor;
    public Gradient m_SkyCycleColor;
    public Gradient m_SunCycleColor;
    public Gradient m_CloudsCycleColor;
	
	[SerializeField]
	private float _dayProgress;
    public float DayProgress
    {
	    get => _dayProgress;
	    set
	    {
		    _dayProgress = value;
		}
    }

    public AnimationCurve m_windPower;
    public AnimationCurve m_SunPhase;

    private float windPower;
    private float SunPhase;

    public List<Transform> SimplGameFires = new List<Transform>();

    void Awake ()
    {
        Instance = this;
    }

    void Start ()
    {
        // Pushes the serialized colours once, before the first Update recomputes them.
        SetColor ();
    }
    void Update ()
    {
	    if (SunController.Instance)
	    {
		    // Gradient.Evaluate works over 0..1, so this progress is expected in that range.
		    _dayProgress = SunController.Instance.DayProgress();
	    }
        m_FogColor = m_FogCycleColor.Evaluate(_dayProgress);
        m_DayColor = m_DayCycleColor.Evaluate(_dayProgress);
        m_SkyColor = m_SkyCycleColor.Evaluate(_dayProgress);
        m_SunColor = m_SunCycleColor.Evaluate(_dayProgress);
        m_CloudsColor = m_CloudsCycleColor.Evaluate(_dayProgress);

        windPower = m_windPower.Evaluate(_dayProgress);
        SunPhase = m_SunPhase.Evaluate(_dayProgress);
        CheckFire();
        SetColor();
    }

    public void CheckFire()
    {
	    if (SimplGameFires.Count == 0)
	    {
		    return;
	    }
        Vector3 firePosition = Vector3.zero;
        // -1 marks that no fire has been seen yet, so the first fire is always taken. A later fire
        // replaces it when its squared distance is not larger, so ties go to the later fire: for
        // 9, 4, 4 the third fire wins.
        float nearest = -1;

        Vector3 PlayerPos =  GALMEZA.Patterns.Singleton<PlayerAnimator>.Instance.transform.position;
        foreach (Transform  lite in SimplGameFires)
        {
            // Squared distance keeps the same ordering as true distance without a square root.
            float magnitude = Vector3.SqrMagnitude(lite.position - PlayerPos);
            if (magnitude > nearest && nearest != -1)
            {
                continue;
            }
            nearest = magnitude;
            firePosition = lite.position;
          
        }
        // A nearest fire exactly at the world origin counts the same as no fire, and _Point keeps
        // its previous value.
        if (firePosition != Vector3.zero)
        {
            Shader.SetGlobalVector("_Point", firePosition);
        }
    }
    private float CurrentStateProgress ()
    {
        return ( (settings.Count) * (_dayProgress) % 1);
    }
    
    private int GetNextState (float dayProgress)
    {
        int result = (int)(settings.Count * (dayProgress) + 1);

        result %= settings.Count;

        return result;
    }
    
    public void SetColor ()
	{
		// Global properties reach any shader that declares these names. The sky material is set
		// directly below.
		Shader.SetGlobalColor("_DayColor",m_DayColor);
		Shader.SetGlobalColor("_CloudsColor",m_CloudsColor);
		Shader.SetGlobalVector("_LightVector",m_LightVector);
		Shader.SetGlobalFloat("_windPower",windPower);
		Shader.SetGlobalFloat("_SunPhase",SunPhase);
		Shader.SetGlobalColor("_SunColor",m_SunColor);
		RenderSettings.fogColor = m_FogColor;
        if (m_SkyMaterial)
        {
            m_SkyMaterial.SetColor("_Color", m_SkyColor);
            m_SkyMaterial.SetColor("_SunColor", m_SunColor);
            m_SkyMaterial.SetColor("_CloudsColor", m_CloudsColor);
        }
    }
}
