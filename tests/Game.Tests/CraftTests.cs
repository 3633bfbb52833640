using System.Linq;
using GameItems;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;
using static Game.Tests.StartTests;

namespace Game.Tests
{
    public class CraftTests : GameTest
    {
        readonly ITestOutputHelper _out;
        public CraftTests(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void Explore()
        {
            NewGame();
            Play(5);
            var face = InterfaceController.Instance;
            face.SetActivePanel(face.PlayerCanvas);
            Engine.Frame();
            Tap("GameUI/PlayerCanvas/Tabs/Craft");
            face.SetActivePanel(face.gameCanvas);
            var fire = SmartPool.Instance.Spawn((int)AllItems.CookingFire, PlayerStats.instance.transform.position + Vector3.forward, Quaternion.identity);
            fire.GetComponent<PlaceItem>().Place(false);
            Engine.Frames(3);
            _out.WriteLine("pot " + (GameItems.CraftManager.nearestPot != null) + " button " + face.cookingButton.activeSelf + " benches " + GameItems.CraftManager.instance.EnabledWorkbenches.Count);
            Tap("GameUI/cookingButton");
            InventoryDB.inventoryDB.AddItem(31, 2);
            var slot = Find("GameUI/PlayerCanvas/CookingTab/Slots").transform.GetChild(1).GetComponent<GameCook.CookingSlot>();
            slot.SetActive();
            Tap("GameUI/PlayerCanvas/CookingTab/Cook");
            _out.WriteLine(new Commands().Run("ls GameUI/PlayerCanvas/CookingTab"));
            _out.WriteLine("meat " + InventoryDB.inventoryDB.GetRecord(31).count + " roasted " + InventoryDB.inventoryDB.GetRecord(37).count + " warm " + GameItems.CraftManager.nearestPot.Warm.CurrentValue);
            _out.WriteLine(string.Join("\n", Log.Take()));
            _out.WriteLine(string.Join("\n", Log.Exceptions));
        }
    }
}
