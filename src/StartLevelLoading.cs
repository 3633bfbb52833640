/*
 * Loads the scene named by LevelLoader.LevelToLoad when loadAtStart is set, switching to quality
 * level 4 first if SettingsController.forceLow is set. Three known scene names load additively
 * with a progress bar, and any other name loads synchronously.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class StartLevelLoading : MonoBehaviour
{
    public Image loadBarFillImage;
    [SerializeField]
    private bool loadAtStart = true;
    void Start()
    {
        if (SettingsController.forceLow)
        {
            QualitySettings.SetQualityLevel(4);
        }

        Debug.LogWarning(MySingleton.levelToload);
        if (loadAtStart)
        {
            Load(LevelLoader.LevelToLoad);
        }
    }

    public IEnumerator LoadLevel (string indexLevel) {
        Debug.Log (string.Format ("[Start Level Loading: {0}]", indexLevel));
        ContentManager.backGroundMode = indexLevel == "TutorialEvolve";
        // Additive loading keeps this loader's scene alive while the bar fills; SetActiveScene
        // then makes the new scene receive newly created objects and supply the lighting settings.
        if (indexLevel == "MainMenu" || indexLevel == "TutorialEvolve" || indexLevel == "GameScene") {
            AsyncOperation async = SceneManager.LoadSceneAsync (indexLevel, LoadSceneMode.Additive);
            while (!async.isDone) {
                this.loadBarFillImage.fillAmount = async.progress;
                yield return null;
            }
            SceneManager.SetActiveScene (SceneManager.GetSceneByName (indexLevel));
        }
        else {
            SceneManager.LoadScene(indexLevel);

            Debug.LogWarning(string.Format("{0} isDone", indexLevel));
        }
    }

    public void Load(string value)
    {
        StartCoroutine(LoadLevel(value));
    }

    void SetSettingsLow()
    {
        SettingsController.Instance.SetSettings(4);
    }
}
