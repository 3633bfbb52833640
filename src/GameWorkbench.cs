using Craft;
using GameItems;
using UnityEngine;

/// <summary>
/// A workbench: once placed, the crafts of its states are enabled (removed again when it is
/// destroyed, EnvironmentItemSource.Destroy, or picked up, DB_Core.Use).
/// </summary>
public class GameWorkbench : MonoBehaviour, PlaceAble
{
    public WorkbenchState[] WbStates = new WorkbenchState[0];

    public void Place(bool isFromSave)
    {
        CraftManager.instance.AddWorkBench(WbStates);
    }
}
