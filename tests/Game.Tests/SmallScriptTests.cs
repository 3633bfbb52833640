/*
 * Checks small components and extension methods one at a time: a rotation randomized on enable,
 * random picks from plain and weighted lists, the player's touch-control toggle, and the helpers
 * for groups of objects and billboards.
 */
using System.Collections.Generic;
using GALMEZA;
using Host;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SmallScriptTests : GameTest
    {
        [Fact]
        public void RandomizeRotationTurnsWithinItsLimitsOnEnable()
        {
            Start();
            var go = new GameObject("Rock");
            // The object is switched off before the component is added so its OnEnable waits until
            // maxAngles is set; added to an active object, Unity would run OnEnable at once with
            // the default limits.
            go.SetActive(false);
            Scenes.Set(go.AddComponent<RandomizeRotation>(), "maxAngles", new Vector3(0, 90, 0));
            go.SetActive(true);
            Vector3 e = go.transform.eulerAngles;
            // With only the y limit at 90, the y angle must land in 0–90 while x and z stay at
            // zero to three decimal places.
            Assert.InRange(e.y, 0f, 90f);
            Assert.Equal(0f, e.x, 3);
            Assert.Equal(0f, e.z, 3);
        }

        [Fact]
        public void RandomListHelpersPickAndRemove()
        {
            var list = new List<int> { 1, 2, 3 };
            int item = list.PopRandomItem();
            Assert.DoesNotContain(item, list);
            Assert.Equal(2, list.Count);
            Assert.Contains(list.PeekRandomItem(), list);
            // An empty list gives the element type's default, 0 for int, instead of throwing, and
            // a null list counts as empty.
            Assert.Equal(0, new List<int>().PeekRandomItem());
            Assert.True(((List<int>)null).IsNullOrEmpty());
        }

        [Fact]
        public void WeightedPickNeverTakesAZeroWeight()
        {
            var weights = WeightedListExtensions.CreateWeightedList(new Dictionary<string, float> { { "none", 0f }, { "all", 5f } });
            // Fifty draws that all land on the key weighted 5 show that the key weighted 0 is
            // never chosen; an empty weighted list yields null.
            for (int i = 0; i < 50; i++) Assert.Equal("all", weights.PeekRandomKey());
            Assert.Null(new List<WeightPair<string>>().PeekRandomKey());
        }

        [Fact]
        public void PlayerControlsHideTheTouchControlsButNotCrouch()
        {
            var controls = new PlayerControls
            {
                touchPad = new GameObject("TouchPad"), joystick = new GameObject("Joystick"), use = new GameObject("Use"),
                crouch = new GameObject("Crouch"), controls = new GameObject("Controls")
            };
            controls.SetAcive(false);
            Assert.False(controls.touchPad.activeSelf || controls.joystick.activeSelf || controls.use.activeSelf || controls.controls.activeSelf);
            // Crouch is checked on its own because it must keep its active state while every other
            // touch control and the controls root are hidden.
            Assert.True(controls.crouch.activeSelf);
        }

        [Fact]
        public void EditorHelpersToggleAndReparent()
        {
            Start();
            // The null in the middle checks that SetActiveAll gets past a missing entry and still
            // switches off the objects on both sides.
            var parts = new[] { new GameObject("Head"), null, new GameObject("Legs") };
            parts.SetActiveAll(false);
            Assert.False(parts[0].activeSelf || parts[2].activeSelf);

            var manager = new GameObject("Tree") { isStatic = true }.AddComponent<BillBoardManager>();
            var billboard = new GameObject("TreeBillboard");
            // The manager starts on a static object; SetBillBoardParent must move the billboard
            // under an object named Billboard, and SetUnstatic must clear the static flag.
            Scenes.Set(manager, "billboard", billboard);
            manager.SetBillBoardParent();
            manager.SetUnstatic();
            Assert.Equal("Billboard", billboard.transform.parent.name);
            Assert.False(manager.gameObject.isStatic);
        }
    }
}
