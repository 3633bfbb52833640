using System;
using System.Collections.Generic;
using System.Linq;
using AI;
using GameItems;
using Host;
using OLD;
using StandIn;
using UnityEngine;
using Xunit;
using static Game.Tests.StartTests;

namespace Game.Tests
{
    /// <summary>The animals in a new game as the host builds it: herds from their nests, taming, growth, death, saving, creeps, the old creep, the rex.</summary>
    public class AnimalTests : GameTest
    {
        static PlayerStats Player { get { return PlayerStats.instance; } }
        static SmartAIGroup Boars { get { return Find<SmartAIGroup>("BoarNest"); } }
        static SmartAIGroup Wolves { get { return Find<SmartAIGroup>("WolfNest"); } }

        /// <summary>The nest's next animal as its delayed respawn brings it (SpawnAi), put where the test needs it and started.</summary>
        static SmartAI Spawn(SmartAIGroup nest, Vector3 at)
        {
            nest.SpawnAi(nest.CreepToSpawn, 1, 0.5f);
            SmartAI ai = nest.Ai.Last();
            ai.transform.position = at;
            Engine.Frame();
            return ai;
        }

        /// <summary>The wolves' nest moved next to the player, so that their fights stay inside its patrol area.</summary>
        static SmartAIGroup WolvesNearby()
        {
            Wolves.transform.position = new Vector3(10f, 10f, 0f);
            return Wolves;
        }

        /// <summary>Long stretches of game time in half-second frames and physics steps.</summary>
        static void LongWait(float seconds)
        {
            float frame = Engine.FrameTime, step = Time.fixedDeltaTime;
            Engine.FrameTime = Time.fixedDeltaTime = 0.5f;
            try { Engine.Wait(seconds); }
            finally { Engine.FrameTime = frame; Time.fixedDeltaTime = step; }
        }

        static void Until(Func<bool> done, float seconds)
        {
            for (float t = 0; t < seconds && !done(); t += Engine.FrameTime) Engine.Frame();
            Assert.True(done());
        }

        /// <summary>A hit by the player, as PlayerAttack and ArrowScript give it.</summary>
        static void Hit(EnvironmentObject target, float damage, DamageType type = DamageType.Animal)
        {
            target.GetDamage(damage, type, Player.transform, target.transform.position);
        }

        static int Rods() { return InventoryDB.inventoryDB.GetRecord(TamingRod.TAMING_ROD_ID)?.count ?? 0; }

        static List<string> Fights() { return Analytics.Events.Where(e => e.Contains("battle outcome")).ToList(); }

        [Fact]
        public void AnimalIdlesPatrolsAttacksAndFollowsThePlayerItIsTamedBy()
        {
            NewGame();
            // out of the way while the wolf walks about its nest
            Player.transform.position = new Vector3(10f, 10f, -100f);
            SmartAI wolf = Spawn(WolvesNearby(), new Vector3(40f, 10f, 0f));
            var seen = new List<SmartAI.States> { wolf.FSM.GetCurrentState() };
            Until(() =>
            {
                if (seen.Last() != wolf.FSM.GetCurrentState()) seen.Add(wolf.FSM.GetCurrentState());
                return seen.Count >= 3 && seen.Last() == SmartAI.States.Idle;
            }, 60f);
            Assert.Equal(SmartAI.States.Idle, seen[0]);
            Assert.Contains(SmartAI.States.Patrol, seen);

            Player.transform.position = new Vector3(0f, 10f, 0f);
            wolf.transform.position = new Vector3(8f, 10f, 0f);
            Until(() => wolf.CheckState(SmartAI.States.Attack), 3f);
            Until(() => Player.Health.CurrentValue < 100f, 5f);

            // being tamed it stops biting and keeps by the player
            wolf.GetTame(10);
            Assert.Equal(SmartAI.States.TameIdle, wolf.FSM.GetCurrentState());
            Player.transform.position = new Vector3(-15f, 10f, 0f);
            Until(() => wolf.CheckState(SmartAI.States.TameRun), 1f);
            Until(() => wolf.CheckState(SmartAI.States.TameIdle), 10f);
            Assert.True(Vector3.Distance(wolf.transform.position, Player.transform.position) < 1f);
            NoExceptions();
        }

        [Fact]
        public void AnimalTakesItsHealthAttackAndDropsFromTheBalance()
        {
            NewGame();
            SmartAI wolf = Spawn(Wolves, Wolves.transform.position), boar = Spawn(Boars, Boars.transform.position);
            AnimalData_DB data = BalanceManager.GetAnimalData(wolf.SourceId);
            // the first growth step comes at once
            Assert.Equal(data.health + data.growHpPerSec, wolf.Health.MaxValue);
            Assert.Equal(wolf.Health.MaxValue, wolf.Health.CurrentValue);
            Assert.Equal(data.runSpeed, wolf.runSpeed);
            Assert.Equal(data.AttackRate, wolf.attackRate);
            Assert.True(wolf.isCanAttack);
            Assert.Equal(5f * Mathf.Pow(data.health, 0.3f), wolf.reactionDistance, 3);
            Assert.Equal(wolf.reactionDistance, wolf.GetComponent<SphereCollider>().radius);
            Assert.Equal((int)(wolf.Health.MaxValue * 0.04f), wolf.core.items.Single(i => i.name == "RawMeet").count);
            // a boar (IsCanAttack 2) does not fight and senses nobody
            Assert.False(boar.isCanAttack);
            Assert.Equal(0f, boar.reactionDistance);
            Assert.Equal((int)(boar.Health.MaxValue * 0.05f), boar.core.items.Single(i => i.name == "Meat").count);
            NoExceptions();
        }

        [Fact]
        public void PackTakesTheEnemyClosestToAnyOfItsMembers()
        {
            NewGame();
            SmartAIGroup nest = WolvesNearby();
            SmartAI follower = Spawn(nest, new Vector3(12f, 10f, 0f)), leader = Spawn(nest, new Vector3(30f, 10f, 0f));
            leader.scale = 0.3f;
            nest.NewLeader();
            Assert.Same(leader.transform, follower.leader);
            // the player is beyond the leader's reaction sphere but inside the follower's
            Assert.True(leader.reactionDistance < 30f && follower.reactionDistance > 12f);
            Until(() => leader.TargetObject == Player && follower.TargetObject == Player, 5f);
            NoExceptions();
        }

        [Fact]
        public void PetDefendsThePlayerAgainstAnAnimalThatComesNear()
        {
            NewGame();
            SmartAI pet = Spawn(Wolves, new Vector3(2f, 10f, 0f));
            pet.GetTame(1000);
            SmartAI boar = Spawn(Boars, new Vector3(4f, 10f, 0f));
            Until(() => pet.TargetObject == boar, 3f);
            Until(() => boar.Health.CurrentValue < boar.Health.MaxValue, 5f);
            Until(() => boar.TargetObject == pet, 3f);
            Assert.Equal(100f, Player.Health.CurrentValue);
            NoExceptions();
        }

        [Fact]
        public void HitAnimalProvokesItsHerdDrainsTheTameBarFirstAndGivesExperienceWhenKilled()
        {
            NewGame();
            SmartAI leader = Spawn(Boars, new Vector3(12f, 10f, 0f)), boar = Spawn(Boars, new Vector3(14f, 10f, 0f));
            leader.scale = 0.3f;
            Boars.NewLeader();
            Hit(boar, 10);
            Assert.Equal(boar.Health.MaxValue - 10, boar.Health.CurrentValue);
            // the herd's leader hunts the attacker and the herd takes its target; boars flee
            Until(() => leader.TargetObject == Player && boar.TargetObject == Player, 5f);
            Until(() => leader.CheckState(SmartAI.States.Run), 2f);

            leader.GetTame(30);
            float health = leader.Health.CurrentValue;
            Hit(leader, 20);
            Assert.Equal(health, leader.Health.CurrentValue);
            Assert.Equal(10f, leader.tamingBar);
            Hit(leader, 20);
            Assert.Equal(health - 10, leader.Health.CurrentValue);
            Assert.False(leader.IsTaming);

            int experience = PlayerStats.experience;
            Hit(boar, 1000);
            Assert.True(PlayerStats.experience > experience);
            Assert.Equal(SmartAI.States.Die, boar.FSM.GetCurrentState());
            NoExceptions();
        }

        [Fact]
        public void TamedAnimalBecomesAPetThatLeavesThePlayerAloneAndFollowsHim()
        {
            NewGame();
            SmartAI wolf = Spawn(WolvesNearby(), new Vector3(3f, 10f, 0f));
            Until(() => wolf.TargetObject == Player, 3f);
            int rods = Rods();
            wolf.GetTame(50);
            Assert.False(wolf.InLove);
            wolf.GetTame(50);
            Assert.True(wolf.InLove);
            Assert.Same(wolf, Player.TamedBeast);
            Assert.Same(Player.transform, wolf.leader);
            Assert.True(wolf.DinoCollar.gameObject.activeSelf);
            Assert.DoesNotContain(wolf, Wolves.Ai);
            Assert.Equal(Math.Max(0, rods - 1), Rods());
            // the new pet leaves its owner alone
            float health = Player.Health.CurrentValue;
            Engine.Wait(3f);
            Assert.Equal(health, Player.Health.CurrentValue);
            Player.transform.position = new Vector3(-40f, 10f, 0f);
            Until(() => Vector3.Distance(wolf.transform.position, Player.transform.position) < wolf.PatrolDistance, 15f);
            NoExceptions();
        }

        [Fact]
        public void TamingFadesWhenTheAnimalIsLeftAlone()
        {
            NewGame();
            SmartAI boar = Spawn(Boars, Boars.transform.position);
            boar.GetTame(10);
            Assert.True(boar.IsTaming);
            Assert.Same(boar, Player.TamingBeast);
            // 5% of the love given goes every 30 s
            LongWait(570f);
            Assert.True(boar.IsTaming);
            LongWait(35f);
            Assert.False(boar.IsTaming);
            Assert.Equal(0f, boar.tamingBar);
            NoExceptions();
        }

        [Fact]
        public void AnimalGrowsEveryThirtySecondsAndPastItsLifetimeLosesHealthUntilItDies()
        {
            NewGame();
            SmartAI boar = Spawn(Boars, Boars.transform.position);
            AnimalData_DB data = BalanceManager.GetAnimalData(boar.SourceId);
            float max = boar.Health.MaxValue, scale = boar.scale;
            Engine.Wait(31f);
            Assert.Equal(max + data.growHpPerSec, boar.Health.MaxValue);
            Assert.True(boar.scale > scale);
            Assert.Equal(Mathf.Pow(boar.Health.MaxValue, 0.5f) * 4, boar.PatrolDistance, 3);

            boar.Health.MaxValue = boar.Health.CurrentValue = data.health + data.lifeTime / 30 * data.growHpPerSec + 1;
            Engine.Wait(31f);
            float health = boar.Health.CurrentValue;
            Engine.Wait(10f);
            Assert.InRange(health - boar.Health.CurrentValue, 9f, 11f);
            Assert.Equal(data.health + data.lifeTime / 30 * data.growHpPerSec + 1, boar.Health.MaxValue);
            boar.Health.CurrentValue = 2;
            Engine.Wait(3f);
            Assert.True(boar.isDie);
            NoExceptions();
        }

        [Fact]
        public void DeadAnimalIsRespawnedByItsNestAndAStarvedPetIsLost()
        {
            NewGame();
            SmartAI pet = Spawn(Wolves, Wolves.transform.position), wolf = Spawn(Wolves, Wolves.transform.position);
            pet.GetTame(1000);
            int rods = Rods(), queued = Wolves.SpawnCount;
            Hit(wolf, 1000);
            Assert.Equal(SmartAI.States.Die, wolf.FSM.GetCurrentState());
            Assert.True(wolf.isDie);
            Assert.False(wolf.IsHitable);
            Assert.Equal(queued + 1, Wolves.SpawnCount);
            Engine.Wait(61f);
            Assert.False(wolf.gameObject.activeSelf);
            // the pet's hunger runs out in about 6 minutes; the nest's first respawn comes after 400 s and takes the body from the pool
            LongWait(410f);
            Assert.Null(Player.TamedBeast);
            Assert.True(pet.isDie);
            Assert.Equal(rods + 1, Rods());
            Assert.Contains(wolf, Wolves.Ai);
            Assert.True(wolf.IsHitable);
            Assert.Equal(wolf.Health.MaxValue, wolf.Health.CurrentValue);
            NoExceptions();
        }

        [Fact]
        public void SavedPetComesBackWhereItWasLedByThePlayer()
        {
            NewGame();
            SmartAI boar = Spawn(Boars, new Vector3(3f, 10f, 3f));
            boar.GetTame(1000);
            Engine.Frame();
            Vector3 at = boar.transform.position;
            float max = boar.Health.MaxValue, hunger = Player.BeastHunger.CurrentValue;
            Assert.True(max > 100f);
            Relaunch();
            Tap("Menu/Load");
            Tap("LoadPanel/Slot0");
            Play(5);
            SmartAI pet = Player.TamedBeast;
            Assert.NotNull(pet);
            Assert.True(pet.InLove);
            Assert.Same(Player.transform, pet.leader);
            Assert.True(Vector3.Distance(at, pet.transform.position) < 0.5f);
            Assert.Equal(max, pet.Health.MaxValue);
            Assert.Equal(max, pet.Health.CurrentValue);
            Assert.True(pet.DinoCollar.gameObject.activeSelf);
            Assert.InRange(Player.BeastHunger.CurrentValue, hunger - 2 * max * 0.05f, hunger);
            NoExceptions();
        }

        [Fact]
        public void FightOutcomeIsSentOnceWhenItIsDecided()
        {
            NewGame();
            SmartAIGroup nest = WolvesNearby();
            SmartAI wolf = Spawn(nest, new Vector3(6f, 10f, 0f));
            Analytics.Events.Clear();
            Until(() => Player.Health.CurrentValue < 90f, 10f);
            Assert.Empty(Fights());
            Hit(wolf, 1000);
            Hit(wolf, 10);
            Assert.Equal(2, Fights().Count);
            Assert.StartsWith("CustomEvent First fight {animal=Wolf", Fights()[0]);
            Assert.All(Fights(), e => Assert.EndsWith("battle outcome=win}", e));

            SmartAI other = Spawn(nest, new Vector3(6f, 10f, 0f));
            Until(() => other.TargetObject == Player, 3f);
            Player.transform.position = new Vector3(150f, 10f, 0f);
            Until(() => other.CheckState(SmartAI.States.Evade), 2f);
            Assert.EndsWith("battle outcome=leave}", Fights().Last());
            Assert.Equal(3, Fights().Count);
            // it takes no damage until it is back at its nest, and then again as before
            float health = other.Health.CurrentValue;
            Hit(other, 10);
            Assert.Equal(health, other.Health.CurrentValue);
            Until(() => other.CheckState(SmartAI.States.Idle), 10f);
            Hit(other, 10);
            Assert.Equal(health - 10, other.Health.CurrentValue);
            Assert.Contains(other, Wolves.Ai);
            NoExceptions();
        }

        [Fact]
        public void NestSpawnsItsHerdOneBySpawnTimeAndTheBiggestLeads()
        {
            NewGame();
            SmartAIGroup nest = Boars;
            AnimalData_DB data = BalanceManager.GetAnimalData(4);
            Assert.Equal(data.flockCount, nest.groupMaxMembers);
            Assert.Equal(data.flockCount, nest.SpawnCount);
            Assert.Equal(data.health * 15f, nest.NestItemSource.Health.CurrentValue);
            LongWait(data.SpawnTime - 5);
            Assert.Empty(nest.Ai);
            LongWait(6f);
            SmartAI first = Assert.Single(nest.Ai);
            LongWait(data.SpawnTime);
            Assert.Equal(2, nest.Ai.Count);
            Assert.Equal(data.flockCount - 2, nest.SpawnCount);
            Assert.True(first.scale > nest.Ai[1].scale);
            Assert.All(nest.Ai, ai => Assert.Same(first.transform, ai.leader));
            NoExceptions();
        }

        [Fact]
        public void SavedHerdComesBackWithItsAnimalsAndTheRestToSpawn()
        {
            NewGame();
            SmartAI a = Spawn(Boars, new Vector3(30f, 10f, 30f)), b = Spawn(Boars, new Vector3(35f, 10f, 30f));
            Hit(a, 20);
            var saved = new[] { a, b }.Select(ai => (ai.transform.position, ai.Health.CurrentValue, ai.Health.MaxValue)).ToList();
            Relaunch();
            Assert.Contains("<SmartAIGroupSaveData", SaveController.GetKey<string>("ANIMALS_DATA1001", 0));
            Tap("Menu/Load");
            Tap("LoadPanel/Slot0");
            Play(5);
            int grow = BalanceManager.GetAnimalData(4).growHpPerSec;
            Assert.Equal(2, Boars.Ai.Count);
            for (int i = 0; i < 2; i++)
            {
                Assert.True(Vector3.Distance(saved[i].position, Boars.Ai[i].transform.position) < 0.5f);
                Assert.Equal(saved[i].CurrentValue + grow, Boars.Ai[i].Health.CurrentValue);
                Assert.Equal(saved[i].MaxValue + grow, Boars.Ai[i].Health.MaxValue);
            }
            Assert.Equal(1, Boars.SpawnCount);
            NoExceptions();
        }

        [Fact]
        public void BrokenNestStopsItsHerdUntilTheWorldBringsItBackWhole()
        {
            NewGame();
            SmartAIGroup nest = Boars;
            EnvironmentItemSource source = nest.NestItemSource;
            float health = source.Health.MaxValue;
            Hit(source, 2 * health, DamageType.Nest);
            Assert.False(source.gameObject.activeSelf);
            Assert.Null(nest.Nest);
            LongWait(nest.SpawnTime + 1);
            Assert.Empty(nest.Ai);

            // the location manager shows it again when its respawn time is up (shortened here from an hour)
            LocationManager_v2.instance.RemoveDeactivated(source.UniqueId);
            LocationManager_v2.instance.AddDeactivated(source.UniqueId, source.transform, 1f);
            Engine.Wait(2f);
            Assert.True(source.gameObject.activeSelf);
            Assert.Equal(health, source.Health.CurrentValue);
            LongWait(nest.SpawnTime + 1);
            Assert.Single(nest.Ai);

            nest.SetSpawnSpotInstID();
            Assert.Equal(nest.gameObject.GetInstanceID(), nest.SpawnSpotInstID);
            NoExceptions();
        }

        [Fact]
        public void CreepPrideWaitsAtHomeChasesThePlayerWithin25MetresAndFleesWhenItCannotFight()
        {
            NewGame();
            var spot = Find<CreepSpawnSpot>("CreepSpot1");
            CreepController[] creeps = spot.GetComponentsInChildren<CreepController>();
            Assert.InRange(creeps.Length, 1, 3);
            // the idle boss is sent to a random point of the walkable ground above 10 m, else home (this ground is at 10 m)
            Until(() => creeps[0].GetComponent<UnityEngine.AI.NavMeshAgent>().destination == spot.transform.position, 6f);

            Player.transform.position = spot.transform.position + new Vector3(5f, 0f, 0f);
            Until(() => creeps.All(c => c.enemy == Player.transform), 2f);
            Until(() => creeps[0].creepState == CreepController.State.attack, 3f);
            Player.transform.position = spot.transform.position + new Vector3(40f, 0f, 0f);
            Until(() => creeps.All(c => c.enemy == null), 2f);

            creeps[0].isCanAttack = false;
            Player.transform.position = creeps[0].transform.position + new Vector3(5f, 0f, 0f);
            Until(() => creeps[0].enemy == Player.transform, 2f);
            float distance = Vector3.Distance(creeps[0].transform.position, Player.transform.position);
            Engine.Wait(1f);
            Assert.Equal(CreepController.State.run, creeps[0].creepState);
            Assert.True(Vector3.Distance(creeps[0].transform.position, Player.transform.position) > distance + 2f);
            NoExceptions();
        }

        [Fact]
        public void CreepBitesItsEnemyDiesWithoutAnotherBiteAndIsBackAfterEightMinutes()
        {
            NewGame();
            var spot = Find<CreepSpawnSpot>("CreepSpot1");
            CreepController[] creeps = spot.GetComponentsInChildren<CreepController>();
            CreepController creep = creeps[0];
            foreach (CreepController other in creeps.Skip(1)) Hit(other, 1000);
            // a creep of another pride is an enemy
            CreepController stranger = Find<CreepSpawnSpot>("CreepSpot2").GetComponentInChildren<CreepController>();
            stranger.transform.position = creep.transform.position + new Vector3(2f, 0f, 0f);
            Until(() => creep.enemy == stranger.transform, 2f);
            Until(() => stranger.Health.CurrentValue < stranger.Health.MaxValue, 3f);
            Hit(stranger, 1000);
            Until(() => creep.enemy == null, 2f);

            Player.transform.position = creep.transform.position + new Vector3(3f, 0f, 0f);
            Until(() => Player.Health.CurrentValue < 100f, 5f);
            Until(() => creep.attackCor != null, 2f);
            float health = Player.Health.CurrentValue;
            Hit(creep, 1000);
            Assert.Equal(CreepController.State.death, creep.creepState);
            Assert.Null(creep.transform.parent);
            Assert.True(creep.GetComponentInChildren<Animation>().IsPlaying("death"));
            Engine.Wait(2f);
            Assert.Equal(health, Player.Health.CurrentValue);

            LongWait(480f);
            Assert.Same(spot.transform, creep.transform.parent);
            Assert.Equal(CreepController.State.idle, creep.creepState);
            Assert.Equal(creep.Health.MaxValue, creep.Health.CurrentValue);
            Assert.True(creep.enabled);
            NoExceptions();
        }

        [Fact]
        public void OldCreepWakesForThePlayerBitesFleesAndDiesWithItsDrops()
        {
            NewGame();
            var lion = Find<AnimatorCreeps>("Lion");
            Assert.False(lion.enabled);
            Player.transform.position = lion.transform.position + new Vector3(10f, 0f, 0f);
            Until(() => lion.enabled && lion.target == Player.transform, 1f);
            Until(() => lion._creepState == AnimatorCreeps.CreepState.Attack, 5f);
            Until(() => Player.Health.CurrentValue == 100f - lion.damageScore, 2f);

            lion.isCanAttack = false;
            Engine.Frame();
            Assert.Equal(AnimatorCreeps.CreepState.RunAway, lion._creepState);
            lion.isCanAttack = true;

            Until(() => lion._creepState == AnimatorCreeps.CreepState.Attack, 2f);
            lion.GetDamage(1000f, DamageType.Animal, Player.transform);
            Assert.Equal(AnimatorCreeps.CreepState.Death, lion._creepState);
            float health = Player.Health.CurrentValue;
            Engine.Wait(2f);
            Assert.Equal(health, Player.Health.CurrentValue);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<DB_Core>(), d => d.name == "RawMeet" && Vector3.Distance(d.transform.position, lion.transform.position) < 3f);
            LongWait(121f);
            Assert.False(lion.gameObject.activeInHierarchy);
            NoExceptions();
        }

        [Fact]
        public void RexWalksRunsOnTheKeysKeepsToTheGroundAndWadesSlowerInWater()
        {
            NewGame();
            var rex = Find<rex_cs>("TRex");
            var animator = rex.GetComponent<Animator>();
            Vector3 start = rex.transform.position;
            Assert.Equal("", new Commands().Run("key W"));
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Rex|Walk"));
            Engine.Wait(1f);
            Assert.InRange(Vector3.Distance(start, rex.transform.position), 1f, 6f);

            Func<float, float> held = seconds =>
            {
                Vector3 from = rex.transform.position;
                Engine.Wait(seconds);
                return Vector3.Distance(from, rex.transform.position);
            };
            Feed.KeyDown("W");
            float walk = held(2f);
            Feed.KeyDown("LeftShift");
            held(1f);
            float run = held(2f);
            Feed.KeyUp("LeftShift");
            Assert.True(run > 1.3f * walk, run + " vs " + walk);

            held(1f);
            var lake = new GameObject("Water", typeof(BoxCollider));
            lake.GetComponent<BoxCollider>().isTrigger = true;
            lake.transform.position = rex.transform.position;
            lake.transform.localScale = new Vector3(200f, 10f, 200f);
            Engine.Wait(0.1f);
            Assert.Equal(0.75f, animator.speed);
            Assert.InRange(held(2f), 0.7f * walk, 0.8f * walk);

            rex.transform.position += Vector3.up * 3f;
            Engine.Frame();
            Assert.Equal(10f, rex.transform.position.y, 3);
            NoExceptions();
        }
    }
}
