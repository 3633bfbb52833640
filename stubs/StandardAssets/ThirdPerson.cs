// Stand-in for Standard Assets' (project-modified) ThirdPersonUserControl and ThirdPersonCharacter: they hold the axis names, the swim flag and the animator; movement is not simulated.
using UnityEngine;

public class ThirdPersonUserControl : MonoBehaviour
{
    public static ThirdPersonUserControl instance;

    public string horizontalAxisMove = "Horizontal";
    public string verticalAxisMove = "Vertical";
    public string horizontalAxisCamera = "Mouse X";
    public string verticalAxisCamera = "Mouse Y";
    public ThirdPersonCharacter m_Character;

    bool m_Swim;

    void Awake()
    {
        instance = this;
        if (m_Character == null) m_Character = GetComponent<ThirdPersonCharacter>();
    }

    public void SetSwim(bool isSwim) { m_Swim = isSwim; }
}

public class ThirdPersonCharacter : MonoBehaviour
{
    public Animator m_Animator;

    void Awake()
    {
        if (m_Animator == null) m_Animator = GetComponent<Animator>();
    }
}
