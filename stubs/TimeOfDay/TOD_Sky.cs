// Stand-in for Time of Day's TOD_Sky, TOD_CycleParameters and TOD_Time: the sky keeps the date and hour (no rendering); Instance is the last enabled sky; TOD_Time is only a field type in src, so it is empty.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TOD_Sky : MonoBehaviour
{
    static readonly List<TOD_Sky> s_Enabled = new List<TOD_Sky>();

    public static TOD_Sky Instance { get { return s_Enabled.Count > 0 ? s_Enabled[s_Enabled.Count - 1] : null; } }

    public TOD_CycleParameters Cycle = new TOD_CycleParameters();

    void OnEnable() { s_Enabled.Remove(this); s_Enabled.Add(this); }
    void OnDisable() { s_Enabled.Remove(this); }
}

[Serializable]
public class TOD_CycleParameters
{
    [SerializeField] float m_Hour = 12f;
    [SerializeField] int m_Day = 1, m_Month = 1, m_Year = 2000;

    public float Hour { get { return m_Hour; } set { m_Hour = Mathf.Clamp(value, 0f, 24f); } }
    public int Day { get { return m_Day; } set { m_Day = Mathf.Clamp(value, 1, 31); } }
    public int Month { get { return m_Month; } set { m_Month = Mathf.Clamp(value, 1, 12); } }
    public int Year { get { return m_Year; } set { m_Year = Mathf.Clamp(value, 1, 9999); } }

    public System.DateTime DateTime
    {
        get
        {
            var date = new System.DateTime(m_Year, m_Month, Math.Min(m_Day, System.DateTime.DaysInMonth(m_Year, m_Month)));
            return date.AddHours(m_Hour);
        }
        set
        {
            Year = value.Year;
            Month = value.Month;
            Day = value.Day;
            Hour = (float)value.TimeOfDay.TotalHours;
        }
    }
}

public class TOD_Time : MonoBehaviour
{
}
