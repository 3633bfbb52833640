// The player's part of the game scene: what the editor sets on the player (animator states, body models, swim rig, lens,
// camera collision) and on the HUD (attack, run and crouch, equipment slots, pet, teleport, map, quick-use bar),
// the water the bucket and the rod reach, and the prefabs the player's items need.
using System.Collections.Generic;
using Animations.BlendShapes;
using Control;
using GameEvents;
using GameItems;
using RootMotion.FinalIK;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>Items the player uses that are not in AllItems (a torch), and the sleeping place's icon.</summary>
        static void PlayerPrefabs()
        {
            Engine.MakePrefab("Torch", go =>
            {
                go.AddComponent<BoxCollider>();
                go.AddComponent<DB_Core>().items = new[] { new Item { id = BalanceManager.NameToId("Torch"), count = 1 } };
                var fire = go.AddComponent<SimpleGameFire>();
                Set(fire, "fireObject", Child(go, "Fire"));
                GameObject light = Child(go, "Light");
                light.AddComponent<Light>();
                Set(fire, "light", light);
                fire.enabled = true;
            }, "Items/Torch");
            Engine.MakePrefab("SleepIcon", go => go.AddComponent<MeshRenderer>().material = new Material((Shader)null), "SleepIcon");
        }

        /// <summary>What an item the player holds or shoots carries: an arrow flies, a bow bends.</summary>
        static void PlayerItemParts(AllItems item, GameObject go)
        {
            if (item == AllItems.MakeshiftWoodenArrows)
            {
                var arrow = go.AddComponent<ArrowScript>();
                Set(arrow, "selfTrans", go.transform);
                Set(arrow, "trailRenderer", go.AddComponent<TrailRenderer>());
                arrow.enabled = false;
            }
            if (item == AllItems.MakeshiftWoodenBow || item == AllItems.MakeshiftBoneBow)
            {
                var mesh = new Mesh();
                mesh.AddBlendShapeFrame("Bend", 100f, null, null, null);
                var string_ = Child(go, "String").AddComponent<SkinnedMeshRenderer>();
                string_.sharedMesh = mesh;
                Set(go.AddComponent<BowBlendShapeDrive>(), "_skinnedMesh", string_);
            }
        }

        static partial void GamePlayer()
        {
            GameObject player = Commands.Find("Player");
            GameObject fpCamera = Commands.Find("Player/CameraPivot/FPCamera");
            var animator = player.GetComponent<Animator>();

            // The attack clip: the arrow is nocked (ArrowMarker) while the bow bends (ItemBlend), then the blow lands or the
            // arrow leaves (AttackMarker). Every weapon plays it, the fishing rod too (its cast loops while Attack holds).
            Animators.Define(animator, new AnimatorState("Attack", "Attack", 0.8f)
                .Pulse("ArrowMarker", 0.15f, 0.45f).Pulse("ItemBlend", 0.15f, 0.55f).Pulse("AttackMarker", 0.5f, 0.7f));
            var controller = player.GetComponent<CharacterController>();
            controller.center = new Vector3(0f, 0.9f, 0f);
            controller.height = 1.8f;
            controller.radius = 0.3f;
            controller.stepOffset = 0.4f;
            var attack = player.GetComponent<PlayerAttack>();
            attack.HitTree = attack.HitRock = attack.BowShoot = new[] { Resources.Load<AudioClip>("Hit") };
            // the arrow is nocked at the hand, its up (the way it flies) along the bow
            attack.arrowDot.localPosition = new Vector3(0.2f, 1.5f, 0.4f);
            attack.arrowOffSetRot = new Vector3(90f, 0f, 0f);

            // the two body models (gender, tattoo colour) and the swim rig
            var stats = player.GetComponent<PlayerStats>();
            Set(stats, "_man", Body(player, "ManBody", true));
            Set(stats, "_woman", Body(player, "WomanBody", false));
            var character = player.AddComponent<ThirdPersonCharacter>();
            player.AddComponent<ThirdPersonUserControl>();
            GameObject body = Child(player, "Body");
            var capsule = body.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0f, 0.9f, 0f);
            capsule.height = 1.8f;
            capsule.radius = 0.3f;
            capsule.isTrigger = true;
            body.AddComponent<Rigidbody>().isKinematic = true;
            var swim = player.AddComponent<SwimController>();
            var swimIK = Child(player, "SwimIK").AddComponent<FullBodyBipedIK>();
            swimIK.solver.IKPositionWeight = 0f;
            Set(swim, "_playerCamera", fpCamera.transform);
            Set(swim, "_swimBiped", swimIK);
            Set(swim, "_otherBipeds", new List<FullBodyBipedIK> { Child(player, "BodyIK").AddComponent<FullBodyBipedIK>() });
            Set(swim, "_playerAnimator", animator);
            Set(swim, "_personController", character);
            Set(swim, "_rb", body.GetComponent<Rigidbody>());
            Set(swim, "_playerCapsule", capsule);
            // the camera's height when the body is 0.15 m above PlayerAnimator.waterLevel (the shipped water level 8): walking in, the
            // camera goes below it before the body starts swimming, so SwimController sees the two disagree and switches the rigs
            Set(swim, "_swimLevelY", 8f - 0.7f + 1.6f + 0.15f);

            // the head camera: it bends away from walls, and its lens stays wet for a while after a dive
            fpCamera.AddComponent<SphereCollider>().isTrigger = true;
            fpCamera.GetComponent<SphereCollider>().radius = 0.2f;
            fpCamera.AddComponent<FPCamCollisionController>();
            GameObject lensObject = Child(fpCamera, "Lens");
            var lensRenderer = lensObject.AddComponent<MeshRenderer>();
            lensRenderer.enabled = false;
            var lens = lensObject.AddComponent<AquaLens>();
            lens.wetTime = 1f;
            lens.dryingTime = 1.5f;
            Set(lens, "airLensMaterial", lensRenderer.material = new Material((Shader)null));
            Set(lens, "_render", lensRenderer);
            lens.sprayFrames = new Texture2D[4];
            lens.sprayFramesCutout = new Texture2D[4];
            for (int i = 0; i < 4; i++)
            {
                lens.sprayFrames[i] = new Texture2D(4, 4) { name = "Spray" + i };
                lens.sprayFramesCutout[i] = new Texture2D(4, 4) { name = "SprayCutout" + i };
            }

            // water the bucket fills from and the rod is cast into
            var lake = new GameObject("Lake", typeof(BoxCollider)) { tag = "Water" };
            lake.transform.position = new Vector3(0f, 9.8f, 8f);
            lake.transform.localScale = new Vector3(8f, 0.5f, 8f);
            lake.GetComponent<BoxCollider>().isTrigger = true;
            lake.AddComponent<DB_Core>().items = new[] { new Item { id = (int)AllItems.Water, count = 1 } };

            var managers = Commands.Find("Managers");
            managers.AddComponent<Fishing.FishingSystem>();
            var control = managers.GetComponent<UserControl>();
            var mapCamera = new GameObject("MapCamera");
            mapCamera.transform.position = player.transform.position + new Vector3(0f, 60f, 0f);
            Set(mapCamera.AddComponent<SimpleFollow>(), "_transform", player.transform);

            // ---------- the HUD ----------
            GameObject ui = Commands.Find("GameUI");
            var face = ui.GetComponent<InterfaceController>();
            GameObject gameCanvas = face.gameCanvas;
            Hook(Commands.Find("GameUI/GameCanvas/hit"), At<Interface_AttackButton>("GameUI/GameCanvas").AttackButtonClick);
            face.runToggle.onValueChanged.AddListener(control.SetRun);
            face.crouchToggle.onValueChanged.AddListener(control.SetCrouch);

            var crossHair = At<CrossHairIndicator>("GameUI/GameCanvas/CrossHair");
            crossHair.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            Commands.Find("GameUI/GameCanvas/CrossHair/_image").transform.SetParent(Commands.Find("GameUI/GameCanvas/CrossHair/root").transform, false);
            Set(crossHair, "def", Color.white);
            Set(crossHair, "canAttack", Color.red);
            Set(crossHair, "canAim", Color.yellow);
            Commands.Find("GameUI/GameCanvas/CrossHair/_fillСircle").SetActive(false);

            face.gameOverPanel.SetActive(false);

            var equip = At<Interface_Equip>("GameUI/PlayerCanvas/InventoryTab");
            foreach (EquipSlot slot in equip.slots)
            {
                EquipSlot s = slot;
                slot.gameObject.AddComponent<Button>().onClick.AddListener(() => equip.Unequip(s));
            }

            Button dismiss = Commands.Find("GameUI/dismissPetButton").GetComponent<Button>();
            dismiss.onClick.AddListener(EventManager.Instance.RaiseOnDismissPet);
            dismiss.gameObject.SetActive(false);
            Hook(Commands.Find("GameUI/petHealthImage"), face.ShowHideDismissPetButton);

            var teleport = At<TeleportManager>("GameUI/GameCanvas/Teleport");
            Hook(teleport.gameObject, teleport.SetTeleportation);
            Commands.Find("GameUI/GameCanvas/Teleport/_teleportationTimer").SetActive(false);

            GameObject map = Child(ui, "Map");
            map.SetActive(false);
            var openMap = map.AddComponent<OpenMapScr>();
            MakeButton(gameCanvas, "MapButton", "Map", () => { map.SetActive(true); openMap.OpenMap(); });
            MakeButton(map, "Close", "Close", () => { map.SetActive(false); openMap.CloseMap(); });

            // the quick-use bar's button (the bag and the tab buttons of the player panel are GameInventory's and GameCraft's)
            Hook(Commands.Find("GameUI/GameCanvas/_openFastUsage"), () => face.Btn_FastUsage(true));
        }

        /// <summary>A body model of the player: its renderer shows it (the man's at start) and takes the tattoo colour.</summary>
        static CharacterBody Body(GameObject player, string name, bool visible)
        {
            GameObject body = Child(player, name);
            var mesh = Child(body, "Mesh").AddComponent<SkinnedMeshRenderer>();
            mesh.material = new Material((Shader)null);
            mesh.enabled = visible;
            return body.AddComponent<CharacterBody>();
        }
    }
}
