/*
 * Exercises the small world scripts one at a time in a bare scene. Each test assembles GameObjects
 * by hand, using Box for positioned colliders and Scenes.Set to fill private fields. It then
 * advances the engine with Engine.Frames or Engine.Wait so that trigger callbacks and coroutines
 * can run before the visible result is asserted.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class WorldScriptTests : GameTest
    {
        /// <summary>
        /// Makes a named, tagged object with a BoxCollider at the given position, as a trigger when
        /// asked. Tests tag the moving objects "Player" or "MainCamera" for the scripts under test.
        /// </summary>
        static GameObject Box(string name, Vector3 position, bool trigger = false, string tag = "Untagged")
        {
            var go = new GameObject(name) { tag = tag };
            go.transform.position = position;
            go.AddComponent<BoxCollider>().isTrigger = trigger;
            return go;
        }

        [Fact]
        public void OverlappedObjectHidesUntilTheOverlapEnds()
        {
            Start();
            var hut = Box("Hut", Vector3.zero);
            hut.AddComponent<MeshRenderer>();
            // Scenes.Set writes the named private field and returns the component, so calls can be
            // chained. The 2×2×2 bounds around the origin contain both the rock and the player at
            // (1, 1, 1).
            Scenes.Set(hut.AddComponent<CheckCollider>(), "_bounds", new Vector3(2, 2, 2));
            // a fence without a collider of its own
            var fence = new GameObject("Fence", typeof(MeshRenderer));
            // The fence sits at x = 10, so the stone at (11, 1, 1) is inside its bounds even
            // though the fence has no collider.
            fence.transform.position = new Vector3(10, 0, 0);
            Scenes.Set(fence.AddComponent<CheckCollider>(), "_bounds", new Vector3(2, 2, 2));
            var rock = Box("Rock", new Vector3(1, 1, 1));
            var stone = Box("Stone", new Vector3(11, 1, 1));
            var player = Box("Player", new Vector3(1, 1, 1), tag: "Player");
            Engine.Frames(2);
            Assert.False(hut.GetComponent<MeshRenderer>().enabled || fence.GetComponent<MeshRenderer>().enabled);
            // the hut's own collider is off while hidden: the rock keeps it hidden, with the player inside and after he leaves
            Engine.Wait(1.1f);
            Assert.False(hut.GetComponent<MeshRenderer>().enabled);
            // The player leaves, but the rock is still inside, so the hut stays hidden.
            player.transform.position = new Vector3(20, 0, 0);
            Engine.Wait(1.1f);
            Assert.False(hut.GetComponent<MeshRenderer>().enabled);
            // Only once both the rock and the stone are gone do the hut and the fence show again.
            Object.Destroy(rock);
            Object.Destroy(stone);
            Engine.Wait(1.1f);
            Assert.True(hut.GetComponent<MeshRenderer>().enabled && fence.GetComponent<MeshRenderer>().enabled);
        }

        [Fact]
        public void CubeRisesWhileThePlayerIsInside()
        {
            Start();
            var stand = new GameObject("Stand");
            var cube = Box("Cube", Vector3.zero, trigger: true);
            cube.transform.SetParent(stand.transform);
            var mover = cube.AddComponent<CubeMoover>();
            Scenes.Set(mover, "line", cube.AddComponent<LineRenderer>());
            Scenes.Set(mover, "mianAnim", cube.AddComponent<Animator>());
            var player = Box("Player", new Vector3(10, 0, 0), tag: "Player");
            // The player is stretched to 10 units tall so that it still overlaps the cube after
            // the stand has lifted the cube by about 2 units.
            player.transform.localScale = new Vector3(1, 10, 1);
            Engine.Frames(2);
            player.transform.position = Vector3.zero;
            Engine.Wait(3f);
            // After 3 s inside, the stand has risen to between 2 and 2.2. After 3 s outside, it is
            // back to between −0.2 and 0.
            Assert.InRange(stand.transform.position.y, 2f, 2.2f);
            player.transform.position = new Vector3(10, 0, 0);
            Engine.Wait(3f);
            Assert.InRange(stand.transform.position.y, -0.2f, 0f);
        }

        [Fact]
        public void NavFollowerWalksToItsTarget()
        {
            Start();
            var target = new GameObject("Player");
            target.transform.position = new Vector3(10, 0, 0);
            // SimpleNav drives the NavMeshAgent on the same object, and 4 s is enough for it to
            // cover the 10 units to within 0.5.
            var follower = new GameObject("Dog", typeof(NavMeshAgent)).AddComponent<_Scripts.SimpleNav>();
            follower.target = target.transform;
            Engine.Wait(4f);
            Assert.True(Vector3.Distance(follower.transform.position, target.transform.position) < 0.5f);
        }

        [Fact]
        public void ColourPickerSetsAChannelAndRandomisesOnClick()
        {
            Start();
            var lamp = new GameObject("Lamp", typeof(Light)).AddComponent<ChangeColor>();
            // The light starts white, so setting only the blue channel gives (1, 1, 0.25).
            lamp.SetBlue(0.25f);
            Assert.Equal(new Color(1f, 1f, 0.25f), lamp.GetComponent<Light>().color);
            var cube = new GameObject("Cube", typeof(MeshRenderer)).AddComponent<ChangeColor>();
            cube.GetComponent<Renderer>().sharedMaterial = Resources.Load<Material>("Materials/Cube");
            cube.SetRed(0.5f);
            Assert.Equal(0.5f, cube.GetComponent<Renderer>().material.color.r);
            // A click with null event data picks a random colour, which the assert expects to be
            // fully opaque.
            cube.OnPointerClick(null);
            Assert.Equal(1f, cube.GetComponent<Renderer>().material.color.a);
        }

        [Fact]
        public void UiSwitchSetsTheAnimatorFlag()
        {
            Start();
            var go = new GameObject("Door", typeof(Animator));
            // The two chained Set calls fill anim and fieldName. SetValue(true) then sets the
            // Animator bool named by fieldName.
            var script = Scenes.Set(Scenes.Set(go.AddComponent<AnimatorControllerScript>(), "anim", go.GetComponent<Animator>()), "fieldName", "Open");
            script.SetValue(true);
            Assert.True(go.GetComponent<Animator>().GetBool("Open"));
        }

        [Fact]
        public void LeavingTheTutorialZoneEndsTheTutorial()
        {
            Start();
            int ended = 0;
            // tutorialEnd is static, so the counter is hooked in here and unhooked before the
            // assert to keep it out of later tests.
            TutorialTrigger.tutorialEnd = () => ended++;
            Box("EndZone", Vector3.zero, trigger: true).AddComponent<TutorialTrigger>();
            var player = Box("Player", Vector3.zero, tag: "Player");
            Engine.Frames(3);
            player.transform.position = new Vector3(20, 0, 0);
            Engine.Frames(3);
            TutorialTrigger.tutorialEnd = null;
            Assert.Equal(1, ended);
        }

        [Fact]
        public void TextOutlineAddsEightCopies()
        {
            Start();
            var outline = new GameObject("Label", typeof(Text)).AddComponent<NicerOutline>();
            var vh = new VertexHelper();
            vh.AddUIVertexTriangleStream(new List<UIVertex> { new UIVertex(), new UIVertex(), new UIVertex() });
            // One triangle of 3 vertices plus eight shifted copies gives 3 + 8 × 3 = 27 vertices.
            outline.ModifyMesh(vh);
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            Assert.Equal(27, verts.Count);
        }

        [Fact]
        public void EditorToolsCopyTemplatesAndResizeTextures()
        {
            Start();
            var prefab = new GameObject("Hill");
            var parent = new GameObject("Templates");
            var template = new NavMeshBakingHelper.MultObject();
            // The template's fields are private, so they are set by reflection: three copies under
            // Templates, with a delta of 1 and a scale delta of 0.5.
            foreach (var (field, value) in new (string, object)[] { ("_parent", parent.transform), ("_prefab", prefab), ("_count", 3), ("_delta", 1f), ("_scaleDelta", 0.5f) })
                typeof(NavMeshBakingHelper.MultObject).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(template, value);
            Scenes.Set(new GameObject("Baker").AddComponent<NavMeshBakingHelper>(), "_objectToGeneration", template).GenerateNavMeshTemplate();
            Assert.Equal(3, parent.transform.childCount);
            // The copy at index 2 is expected 2 units down and at scale 2, and the prefab itself
            // is left inactive.
            Assert.Equal(-2f, parent.transform.GetChild(2).position.y, 3);
            Assert.Equal(2f, parent.transform.GetChild(2).localScale.x, 3);
            Assert.False(prefab.activeSelf);

            var resizer = new GameObject("Resizer").AddComponent<TextureResizer>();
            resizer.textures = new[] { new Texture2D(129, 98) };
            resizer.resize = true;
            Engine.Frames(2);
            // Both sides go up to the next multiple of four: 129 becomes 132 and 98 becomes 100.
            Assert.Equal((132, 100), (resizer.textures[0].width, resizer.textures[0].height));
        }

        [Fact]
        public void CameraShakesWhileThePlayerIsInTheZone()
        {
            Start();
            Transform camera = new GameObject("Camera").AddComponent<EZCameraShake.CameraShaker>().transform;
            var player = Box("Player", new Vector3(20, 0, 0), tag: "Player");
            Box("Zone", Vector3.zero, trigger: true).AddComponent<ShakeOnTrigger>();
            Engine.Frames(3);
            player.transform.position = Vector3.zero;
            Engine.Wait(1.5f);
            // While the player stands in the zone, the shaker moves the camera. 3.5 s after the
            // player leaves, the camera has settled back at exactly zero.
            Assert.NotEqual(Vector3.zero, camera.localPosition);
            player.transform.position = new Vector3(20, 0, 0);
            Engine.Wait(3.5f);
            Assert.Equal(Vector3.zero, camera.localPosition);
        }

        [Fact]
        public void PoolReusesObjectsByNameAndSpawnsCopiesOfThePrefabAskedFor()
        {
            Start();
            GameObject prefab = Engine.MakePrefab("Crate", go => go.AddComponent<BoxCollider>());
            SmartPool pool = SmartPool.Instance;
            GameObject a = pool.Spawn(prefab, new Vector3(1, 0, 0), Quaternion.identity);
            // A spawned copy keeps the prefab's plain name, takes the given position and is
            // tracked as spawned.
            Assert.True(a.name == "Crate" && a.transform.position.x == 1 && pool.IsSpawned(a));
            pool.Despawn(a);
            Assert.False(a.activeSelf || pool.IsSpawned(a));
            // A despawned object is inactive and untracked. The next spawn of that prefab hands it
            // back rather than making a copy, and with none free a second spawn makes a new one.
            Assert.Same(a, pool.Spawn(prefab));
            GameObject b = pool.Spawn(prefab);
            Assert.NotSame(a, b);
            pool.DespawnAll();
            Assert.False(a.activeSelf || b.activeSelf);

            // a pool begun by despawning a scene object of that name
            var crate = new GameObject("Barrel", typeof(Light));
            GameObject barrel = Engine.MakePrefab("Barrel", go => go.AddComponent<BoxCollider>());
            pool.Despawn(crate);
            // Despawning a scene object starts a pool under its name. The first spawn of the
            // Barrel prefab therefore returns that Light object, while the next is a real copy
            // with the prefab's BoxCollider.
            Assert.Same(crate, pool.Spawn(barrel));
            Assert.NotNull(pool.Spawn(barrel).GetComponent<BoxCollider>());

            // the pool made on demand goes with its scene; the next one despawns on time
            UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.First);
            Engine.Frame();
            GameObject c = SmartPool.Instance.Spawn(prefab);
            SmartPool.Instance.Despawn(c, 0.5f);
            Engine.Wait(1f);
            Assert.False(c.activeSelf);
        }

        [Fact]
        public void LakeSetsTheWaterLevelWhileTheCameraIsInside()
        {
            Start();
            GameWater.WaterLevel = 0f;
            // The water level is static, so it is reset to 0 first. The lake's water position has
            // y = 5.
            Scenes.Set(Box("Lake", Vector3.zero, trigger: true).AddComponent<Island_1000_Lake>(), "_waterPosition", new Vector3(0, 5, 0));
            var camera = Box("Camera", new Vector3(20, 0, 0), tag: "MainCamera");
            Engine.Frames(2);
            camera.transform.position = Vector3.zero;
            Engine.Frames(2);
            // While the MainCamera-tagged object is inside the trigger, the level is 5. Once it
            // leaves, the level is 0 again.
            Assert.Equal(5f, GameWater.WaterLevel);
            camera.transform.position = new Vector3(20, 0, 0);
            Engine.Frames(2);
            Assert.Equal(0f, GameWater.WaterLevel);
        }

        [Fact]
        public void TrapHurtsWhatEntersIt()
        {
            Start();
            Box("Trap", Vector3.zero, trigger: true).AddComponent<Trap>();
            var boar = Box("Boar", new Vector3(20, 0, 0)).AddComponent<EnvironmentObject>();
            Engine.Frames(2);
            boar.transform.position = Vector3.zero;
            Engine.Frames(2);
            // Entering the trap once brings the boar's health down to 95.
            Assert.Equal(95f, boar.Health.CurrentValue);
        }

        [Fact]
        public void SpawnPointTableIsWrittenOnceAndReadBack()
        {
            Start();
            var table = new GameObject("Spawns").AddComponent<SpawnForID>();
            Engine.Frame();
            Assert.True(File.Exists(SpawnForID.fullPath));
            table.LoadSpawnTable();
            Assert.Equal(Vector3.zero, table.SpawnRecords.Single().spawnPoint);
        }
    }
}
