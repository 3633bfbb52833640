/*
 * Runs the opening tutorial sequence once the player starts. Start records in PlayerPrefs whether
 * the tutorial has run. StartTutorial is hooked to PlayerStats.playerStart while this component is
 * enabled; it turns both cameras off and starts Scripting. Scripting runs each enabled stage in
 * order, each waiting for the one before: standing up, the camera intro, the sensitivity panel and
 * the settings dialog. The last two stages block until UI code passes true to SetSensetivityFlag
 * or SetSettingsFlag.
 */
using Control;
using UnityEngine;
using System.Collections;

public class TutorialSystem : MonoBehaviour
{
    private static readonly string tutorialKey = "TUTORIAL";

    public GameObject sensetivityCanvas;
    public GameObject[] panels;
    public GameObject[] playerFirstDeativate;
    private int step;

    public bool isUpAtStart;
    public bool doTutorial;
    public bool setSence;
    public bool setSettings;

    private IEnumerator tutorial;

    private bool sensetivityFlag = false;
    private bool settingsFlag = false;

    public Animator animator { get { return ThirdPersonUserControl.instance.m_Character.m_Animator; } }

    void Start()
    {
        // On the first run, step starts at 0 and the key is saved right away. On later runs, step
        // is set to panels.Length, past every panel.
        if (!PlayerPrefs.HasKey(tutorialKey))
        {
            step = 0;
            PlayerPrefs.SetInt(tutorialKey, 1);
        }
        else
        {
            step = panels.Length;
        }
    }

    private void Awake()
    {
        if (!SettingsController.Instance.TPCamera || !SettingsController.Instance.FPCamera) return;
        SettingsController.Instance.TPCamera.enabled = false;
        SettingsController.Instance.FPCamera.enabled = false;
    }

    private void OnEnable()
    {
        PlayerStats.playerStart += StartTutorial;
    }

    private void OnDisable()
    {
        PlayerStats.playerStart -= StartTutorial;
    }

    private void StartTutorial()
    {
        SettingsController.Instance.TPCamera.enabled = false;
        SettingsController.Instance.FPCamera.enabled = false;
        StartCoroutine(Scripting());
    }

    public void NextStep(int i)
    {
        // Nothing can advance past the last panel. On a later run step equals panels.Length, so no
        // panel is changed.
        if (step >= panels.Length - 1) return;
        step += i;
        // Only the panel at index step is left active. Example: with three panels and step 0,
        // NextStep(1) sets step to 1 and shows only the second panel.
        foreach (var panel in panels)
            panel.SetActive(step >= panels.Length ? false : panel == panels[step]);
    }

    IEnumerator Scripting()
    {
        SettingsController.Instance.SetCamerasEnable(false);

        // This replaces the Inspector value, so the prompt appears only until the "setSence" key
        // has been stored.
        setSence = !PlayerPrefs.HasKey("setSence");
        if (isUpAtStart)
            yield return StandUp();

        if (doTutorial)
            yield return Tutorial();

        if (setSence)
            yield return SetSensetivity();

        if (setSettings)
            yield return SetSettings();
    }

    public void SetSensetivityFlag(bool state)
    {
        sensetivityFlag = state;
    }

    IEnumerator SetSensetivity()
    {
        InterfaceController.Instance.SetActivePanel(sensetivityCanvas);
        while (!sensetivityFlag)
            yield return null;
        InterfaceController.Instance.SetActivePanel(InterfaceController.GAME_CANVAS);
        // Storing the key, with any value, keeps the prompt from appearing again.
        PlayerPrefs.SetString("setSence", "");
    }

    public void SetSettingsFlag(bool state)
    {
        settingsFlag = state;
    }

    IEnumerator SetSettings()
    {
        SettingsController.Instance.OpenDialog();
        while (!settingsFlag)
            yield return null;
    }

    IEnumerator StandUp()
    {
        Debug.LogWarning("StandUp");
        animator.SetBool("Start", true);
        SettingsController.Instance.SetCamerasEnable(false);
        InterfaceController.Instance.SetActivePanel(null);
        // The Start flag stays set until the animator reaches its "laying" state.
        while(!animator.GetCurrentAnimatorStateInfo(0).IsName("laying"))
            yield return null;
        animator.SetBool("Start", false);
    }

    IEnumerator Tutorial()
    {
        Debug.LogWarning("Tutorial");
        SettingsController.Instance.TPCamera.enabled = true;        
        yield return new WaitForSeconds(6f);
        SettingsController.Instance.TPCamera.GetComponent<Animator>().SetBool("FirstPlayer", true);
        yield return new WaitForSeconds(2f);
        // Disables the third-person camera a frame at a time until it stays off, then hands over
        // to the first-person camera.
        while (SettingsController.Instance.TPCamera.enabled)
        {
            yield return null;
            SettingsController.Instance.TPCamera.enabled = false;
        }
        SettingsController.Instance.FPCamera.enabled = true;
        InterfaceController.Instance.SetActivePanel(InterfaceController.GAME_CANVAS);
        yield return null;
        // Passing 0 leaves step unchanged and just shows the current panel.
        NextStep(0);
    }
}
