using GALMEZA.Patterns;
using UnityEngine;

/// <summary>
/// The menu of buildings to place.
/// </summary>
public class BuildMenu : Singleton<BuildMenu>
{
    [SerializeField] private GameObject _menu;

    public void SetActiveMenu(bool state)
    {
        _menu.SetActive(state);
    }
}
