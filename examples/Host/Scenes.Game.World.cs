// The world: the first island with its resource sources, the prefabs the world spawns again (respawned sources, falling trees, the fog
// of a declined island), and what the game scene's world part holds and hooks (day length, sky colours, music, volume, placing buttons).
using System.Collections.Generic;
using System.Linq;
using GameItems;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static GameObject[] s_Sources;

        /// <summary>A harvestable source: its balance row comes from its name; the editor's "Init" and "UpdateID" gave it its type and a fixed id.</summary>
        static GameObject Source(GameObject go, DamageType type, int id, Vector3 position)
        {
            go.transform.position = position;
            go.AddComponent<BoxCollider>();
            var source = go.AddComponent<EnvironmentItemSource>();
            source.objectType = type;
            source.UniqueId = id;
            return go;
        }

        static void RegisterWorld()
        {
            var types = new[] { DamageType.Tree, DamageType.Rock, DamageType.Bush };
            s_Sources = new[] { "Pine", "Stone", "Bush" }.Select((name, i) => Engine.MakePrefab(name, go => Source(go, types[i], 0, Vector3.zero))).ToArray();
            Engine.MakePrefab("GlobalFog", null, "GlobalFog");

            // island_1000 is built into the game (_globalMap.xml: isBundle); the islands of bundles are the scenes of their names
            Engine.RegisterScene("island_1000", () =>
            {
                Source(new GameObject("Pine (3)"), DamageType.Tree, 1003, new Vector3(20f, 10f, 20f));
                Source(new GameObject("Stone"), DamageType.Rock, 2001, new Vector3(25f, 10f, 20f));
                Source(new GameObject("Bush"), DamageType.Bush, 3001, new Vector3(30f, 10f, 20f));
            });
        }

        static partial void GameWorld()
        {
            GameObject managers = Commands.Find("Managers");
            Set(managers.AddComponent<EnvironmentManager>(), "_environmentObjects", new List<GameObject>(s_Sources));
            Set(managers.AddComponent<TreeManager>(), "_trees", new[] { s_Sources[0] });

            // a day of 40 minutes: night before 500 s and after 2000 s (SunController.IsNight); a new game starts in the morning
            var sun = At<SunController>("Sun");
            sun.DayLengthSeconds = 2400;
            sun.CurrentDayTime = 600f;
            var dayTime = At<DayTime>("DayTime");
            var night = new GradientColorKey(new Color(0.05f, 0.05f, 0.2f), 0f);
            dayTime.m_FogCycleColor.SetKeys(new[] { night, new GradientColorKey(Color.white, 0.5f), new GradientColorKey(night.color, 1f) },
                new[] { new GradientAlphaKey(1f, 0f) });

            var sound = At<SoundSystem>("Managers");
            foreach (string clip in new[] { "underwater", "beach", "jungleDay", "jungleNight", "placeSound", "buttonClickSound", "eatSound", "goldSound", "gameOverSound" })
                typeof(SoundSystem).GetField(clip).SetValue(sound, Resources.Load<AudioClip>("Sounds/" + clip));
            var volume = Child(At<Transform>("GameUI/Settings/_dialog").gameObject, "Volume").AddComponent<Slider>();
            volume.value = 1f;
            volume.onValueChanged.AddListener(sound.SetVolume);

            // the placing panel (InterfaceController.placing) shows while a building is placed
            var placing = At<PlacingItemSystem>("Managers");
            GameObject panel = At<InterfaceController>("GameUI").placing;
            panel.SetActive(false);
            MakeButton(panel, "Accept", "Place", placing.AcceptPlaceItem, sound.playButtonSound);
            MakeButton(panel, "Cancel", "Cancel", placing.CancelPlaceItem, sound.playButtonSound);
        }
    }
}
