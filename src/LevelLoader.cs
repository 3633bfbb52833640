/*
 * Scene-switching helpers for menus and the game. Full loads go through the scene named
 * loadingScene, and the target name is kept in the static LevelToLoad so it outlasts the scene
 * change. NewGame and LoadLevelUnstatic set the shared new-game flag before loading, and SetLow
 * writes the forced low-quality setting.
 */
using PG.Language;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class LevelLoader : MonoBehaviour
{
    public static LevelLoader Instance;

    public static string LevelToLoad;

    void Awake()
    {
        Instance = this;
    }

    public void LoadLevelAdditive(string name)
    {
        // Adds the scene alongside the scenes already loaded instead of replacing them.
        SceneManager.LoadScene(name, LoadSceneMode.Additive);
    }

    public void SetLow(bool state)
    {
        SettingsController.forceLow = state;
    }
    public static void LoadLevel(string name)
    {
        LevelToLoad = name;

        SceneManager.LoadScene("loadingScene");
    }

    public void LoadLevelUnstatic(string levelName)
    {
        SunController.SetTimeScale(1f);
        MySingleton.isNewGame = false;
        LoadLevel(levelName);
    }

    public void LoadLevelWithVerification(string name)
    {
        LevelToLoad = name;
        SceneManager.LoadScene("loadingScene");
    }

    public void NewGame(string levelName)
    {
        MySingleton.saveID = 0;
        MySingleton.isNewGame = true;
        LoadLevel(levelName);
    }

    public void ExitGame()
    {
        Application.Quit();
    }
}
