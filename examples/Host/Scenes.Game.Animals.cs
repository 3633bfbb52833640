// The game scene's animals: a nest per herd (SmartAIGroup), two creep spawn spots with their prides, the old creep and the rex.
using OLD;
using StandIn;
using UnityEngine;
using UnityEngine.AI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void GameAnimals()
        {
            Nest("BoarNest", "Boar", 1001, new Vector3(40f, 10f, 40f));
            Nest("WolfNest", "Wolf", 1002, new Vector3(-150f, 10f, 150f));

            // two prides of one to three creeps each, that chase the player and each other within 25 m and wander around their boss
            GameObject creep = Engine.MakePrefab("Creep", CreepPrefab);
            CreepSpot("CreepSpot1", new Vector3(-60f, 10f, 100f), creep);
            CreepSpot("CreepSpot2", new Vector3(-60f, 10f, 20f), creep);

            // the old creep AI sleeps until the player enters its reaction sphere
            var lion = new GameObject("Lion", typeof(NavMeshAgent), typeof(Animation), typeof(AudioSource));
            lion.transform.position = new Vector3(60f, 10f, 100f);
            lion.AddComponent<SphereCollider>().isTrigger = true;
            GameObject body = Child(lion, "Model");
            body.AddComponent<SkinnedMeshRenderer>();
            body.AddComponent<MeshCollider>();
            var creeps = lion.AddComponent<AnimatorCreeps>();
            creeps._animals = AnimatorCreeps.Animal.Lion;
            creeps.animationsAttack = new AnimationClip[0];
            creeps.dropPrefab = new[] { Resources.Load<GameObject>("Items/RawMeet") };
            creeps._nav = lion.GetComponent<NavMeshAgent>();
            creeps.Health.SetValues(0, 60, 60);

            Rex();
        }

        /// <summary>A nest (SmartAIGroup) with the herd animal it spawns and the breakable nest object (tagged "Nest") it watches.</summary>
        static void Nest(string name, string animal, int id, Vector3 at)
        {
            var group = new GameObject(name).AddComponent<SmartAIGroup>();
            group.transform.position = at;
            group.CreepToSpawn = Resources.Load<GameObject>("NewAnimals/" + animal);
            group.SpawnSpotInstID = id;
            GameObject nest = Child(group.gameObject, "Nest");
            nest.tag = "Nest";
            nest.AddComponent<BoxCollider>();
            nest.AddComponent<EnvironmentItemSource>().UniqueId = id;
        }

        static void CreepSpot(string name, Vector3 at, GameObject creep)
        {
            var spot = new GameObject(name).AddComponent<CreepSpawnSpot>();
            spot.transform.position = at;
            spot.prides = new[] { new CreepSpawnSpot.Pride { creepPrefab = creep } };
        }

        /// <summary>A creep: its model first (SetActiveCreep shows or hides child 0), its reaction sphere and body collider, legacy animations.</summary>
        static void CreepPrefab(GameObject go)
        {
            go.tag = "Creeps";
            GameObject model = Child(go, "Model");
            model.AddComponent<Animation>();
            go.AddComponent<NavMeshAgent>();
            go.AddComponent<AudioSource>();
            go.AddComponent<SphereCollider>().isTrigger = true;
            var creep = go.AddComponent<CreepController>();
            creep.rigidCollider = go.AddComponent<BoxCollider>();
            creep.objectType = GameItems.DamageType.Animal;
            creep.Health.SetValues(0, 50, 50);
            creep.isCanAttack = true;
            creep.attackDistance = 2f;
            Set(creep, "reactionDistance", 10f);
            Set(creep, "damageScores", 5);
            Set(creep, "attackSounds", new AudioClip[0]);
        }

        /// <summary>The rex: key-driven, its bones found by path under "Rex/root", its animator states picked by the "State" integer.</summary>
        static void Rex()
        {
            var rex = new GameObject("TRex", typeof(AudioSource), typeof(LODGroup), typeof(Rigidbody), typeof(BoxCollider));
            rex.transform.position = new Vector3(30f, 10f, 0f);
            Animators.Define(rex.AddComponent<Animator>(),
                new AnimatorState("Rex|Walk", "State=1", 1f), new AnimatorState("Rex|Run", "State=3", 0.7f),
                new AnimatorState("Rex|Step1-", "State=-2", 1f), new AnimatorState("Rex|Stand1Attack", "Attack", 1f));
            GameObject model = Child(rex, "Rex");
            var skin = model.AddComponent<SkinnedMeshRenderer>();
            skin.sharedMaterials = new[] { Resources.Load<Material>("RexBody"), Resources.Load<Material>("RexEyes") };
            skin.sharedMesh = new Mesh();
            Transform bone = Child(model, "root").transform;
            foreach (string path in new[] { "tail0/tail1/tail2/tail3/tail4/tail5/tail6", "spine0/spine1/spine2/spine3/neck0/neck1/neck2/head" })
            {
                Transform parent = bone;
                foreach (string part in path.Split('/')) parent = Child(parent.gameObject, part).transform;
            }
            var controller = rex.AddComponent<rex_cs>();
            controller.skin = new[] { Resources.Load<Texture>("RexSkin0"), Resources.Load<Texture>("RexSkin1"), Resources.Load<Texture>("RexSkin2") };
            controller.eyes = new[] { Resources.Load<Texture>("RexEyes0"), Resources.Load<Texture>("RexEyes1"), Resources.Load<Texture>("RexEyes2") };
        }
    }
}
