/*
 * xUnit tests that drive a hosted game through its animals: each test starts a game with Game() or
 * Load(), places animals with Spawn or finds scene objects by name, advances simulated time with
 * Engine.Frame, Engine.Wait, Until or LongWait, and asserts on states, health, targets, inventory
 * counts and analytics lines. Spawn takes a nest's newest animal and gives it one frame at its new
 * place. LongWait coarsens both the frame time and the physics step so waits of hundreds of
 * seconds stay short. Tests share the static PlayerStats instance and the StandIn.Analytics event
 * list, which one test clears before counting. Every test ends by asserting that no exception was
 * logged.
 */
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

namespace Game.Tests
{
    /// <summary>The animals of a new game as the host builds it: herds from their nests, taming, growth, death, saving, creeps, the old creep, the rex.</summary>
    public class AnimalTests : GameTest
    {
        /// <summary>
        /// Expression-bodied, so each access runs the lookup again and picks up the objects of a
        /// game loaded later.
        /// </summary>
        static PlayerStats Player => PlayerStats.instance;
        static SmartAIGroup Boars => Find<SmartAIGroup>("BoarNest");
        static SmartAIGroup Wolves => Find<SmartAIGroup>("WolfNest");
        /// <summary>
        /// Every test point sits at height 10, the ground level the creep and rex tests check
        /// against; At(x) alone lies on the z = 0 line.
        /// </summary>
        static Vector3 At(float x, float z = 0f) { return new Vector3(x, 10f, z); }

        /// <summary>The nest's next animal as its respawn brings it (SpawnAi), placed and started.</summary>
        static SmartAI Spawn(SmartAIGroup nest, Vector3 at)
        {
            // The new animal is read back as the last entry of nest.Ai, so this depends on SpawnAi
            // appending to that list.
            nest.SpawnAi(nest.CreepToSpawn, 1, 0.5f);
            SmartAI ai = nest.Ai.Last();
            ai.transform.position = at;
            // One frame lets the animal start up at the new position before the test acts on it.
            Engine.Frame();
            return ai;
        }

        /// <summary>The wolves' nest moved near the player, so their fights stay inside its patrol area.</summary>
        static SmartAIGroup WolvesNearby()
        {
            Wolves.transform.position = At(10f);
            return Wolves;
        }

        /// <summary>Long game times in half-second frames and physics steps.</summary>
        static void LongWait(float seconds)
        {
            // Both values are saved and restored in finally, so a failing wait still leaves normal
            // timing for later tests; at 0.5 s a 570 s wait takes 1140 frames.
            float frame = Engine.FrameTime, step = Time.fixedDeltaTime;
            Engine.FrameTime = Time.fixedDeltaTime = 0.5f;
            try { Engine.Wait(seconds); }
            finally { Engine.FrameTime = frame; Time.fixedDeltaTime = step; }
        }

        /// <summary>A hit by the player, as PlayerAttack and ArrowScript give it.</summary>
        static void Hit(EnvironmentObject target, float damage, DamageType type = DamageType.Animal)
        {
            // The player's transform is the attacker, and the hit lands at the target's own
            // position.
            target.GetDamage(damage, type, Player.transform, target.transform.position);
        }

        static bool In(SmartAI ai, SmartAI.States state) { return ai.CheckState(state); }
        /// <summary>
        /// Matches any event line carrying "battle outcome", whatever animal or result it names.
        /// </summary>
        static List<string> Fights() { return StandIn.Analytics.Events.Where(e => e.Contains("battle outcome")).ToList(); }
        /// <summary>A new game, or the saved one, once its island is there (the player stands still until then).</summary>
        static void Game() { NewGame(); WaitForTheIsland(); }
        /// <summary>
        /// The extra frame lets restored animals settle after the island appears.
        /// </summary>
        static void Load() { Continue(); WaitForTheIsland(); Engine.Frame(); }

        [Fact]
        public void AnimalIdlesPatrolsAttacksAndFollowsWhileTamed()
        {
            Game();
            // The player starts 100 m off along z, so the wolf runs its idle and patrol cycle
            // undisturbed.
            Player.transform.position = At(10f, -100f);
            SmartAI wolf = Spawn(WolvesNearby(), At(40f));
            var seen = new List<SmartAI.States> { wolf.FSM.GetCurrentState() };
            // A state is recorded each time the wolf leaves the last one seen, so a run such as
            // Idle, Patrol, Idle ends the wait.
            Until(() =>
            {
                if (!In(wolf, seen.Last())) seen.Add(wolf.FSM.GetCurrentState());
                return seen.Count >= 3 && seen.Last() == SmartAI.States.Idle;
            }, 60f);
            Assert.Equal(SmartAI.States.Idle, seen[0]);
            Assert.Contains(SmartAI.States.Patrol, seen);

            // Player and wolf 8 m apart, close enough for the wolf to attack.
            Player.transform.position = At(0f);
            wolf.transform.position = At(8f);
            Until(() => In(wolf, SmartAI.States.Attack), 3f);
            // Player health starts at 100, so any drop shows a bite has landed.
            Until(() => Player.Health.CurrentValue < 100f, 5f);
            // being tamed it stops biting and keeps by the player
            wolf.GetTame(10);
            Assert.True(In(wolf, SmartAI.States.TameIdle));
            Player.transform.position = At(-15f);
            // Moving the player 15 m away makes the tamed wolf run after it, then stand again once
            // near.
            Until(() => In(wolf, SmartAI.States.TameRun), 1f);
            Until(() => In(wolf, SmartAI.States.TameIdle), 10f);
            NoExceptions();
        }

        [Fact]
        public void AnimalTakesItsStatsAndDropsFromTheBalance()
        {
            Game();
            SmartAI wolf = Spawn(Wolves, At(0f)), boar = Spawn(Boars, At(5f));
            AnimalData_DB data = BalanceManager.GetAnimalData(wolf.SourceId);
            // the first growth step comes at once
            Assert.Equal(data.health + data.growHpPerSec, wolf.Health.CurrentValue);
            Assert.Equal((data.runSpeed, data.AttackRate, true), (wolf.runSpeed, wolf.attackRate, wolf.isCanAttack));
            // The reaction sphere grows with the balance health: a health of 100 gives 5 × 100^0.3
            // ≈ 19.9 m; checked to three decimals.
            Assert.Equal(5f * Mathf.Pow(data.health, 0.3f), wolf.GetComponent<SphereCollider>().radius, 3);
            // The meat dropped is 4% of maximum health, truncated: a maximum of 250 gives 10
            // pieces.
            Assert.Equal((int)(wolf.Health.MaxValue * 0.04f), wolf.core.items.Single(i => i.name == "RawMeet").count);
            // a boar (IsCanAttack 2) does not fight and senses nobody
            Assert.False(boar.isCanAttack);
            Assert.Equal(0f, boar.reactionDistance);
            NoExceptions();
        }

        [Fact]
        public void PackTakesTheEnemyClosestToAnyMember()
        {
            Game();
            SmartAIGroup nest = WolvesNearby();
            // The nest sits at x = 10, so the follower is 2 m from it and the leader 20 m.
            SmartAI follower = Spawn(nest, At(12f)), leader = Spawn(nest, At(30f));
            // The scale change is what makes NewLeader choose this animal, as the next assert
            // confirms.
            leader.scale = 0.3f;
            nest.NewLeader();
            Assert.Same(leader.transform, follower.leader);
            // the player is beyond the leader's reaction sphere but inside the follower's
            Assert.True(leader.reactionDistance < 30f && follower.reactionDistance > 12f);
            // The leader takes the player as target although the player is outside its own sphere,
            // so a pack shares the enemy closest to any member.
            Until(() => leader.TargetObject == Player && follower.TargetObject == Player, 5f);
            NoExceptions();
        }

        [Fact]
        public void PetDefendsThePlayer()
        {
            Game();
            SmartAI pet = Spawn(Wolves, At(2f));
            // 1000 taming points is far above the 100 the taming test needs, so the wolf becomes a
            // pet at once.
            pet.GetTame(1000);
            SmartAI boar = Spawn(Boars, At(4f));
            Until(() => pet.TargetObject == boar && In(pet, SmartAI.States.Attack), 3f);
            // Player health stays at 100: the pet takes the fight and the boar does no harm.
            Assert.Equal(100f, Player.Health.CurrentValue);
            NoExceptions();
        }

        [Fact]
        public void HitProvokesTheHerdAndDrainsTheTameBarFirst()
        {
            Game();
            SmartAI leader = Spawn(Boars, At(12f)), boar = Spawn(Boars, At(14f));
            leader.scale = 0.3f;
            Boars.NewLeader();
            Hit(boar, 10);
            // the leader hunts the attacker, the herd takes its target; boars flee
            Until(() => leader.TargetObject == Player && boar.TargetObject == Player, 5f);
            // Being boars, they answer the hit by running, not attacking.
            Until(() => In(leader, SmartAI.States.Run), 2f);

            leader.GetTame(30);
            float health = leader.Health.CurrentValue;
            // With 30 points on the taming bar, a 20 damage hit only lowers the bar to 10; the
            // next 20 uses the remaining 10 and takes 10 from health, ending the taming.
            Hit(leader, 20);
            Assert.Equal((health, 10f), (leader.Health.CurrentValue, leader.tamingBar));
            Hit(leader, 20);
            Assert.Equal(health - 10, leader.Health.CurrentValue);
            Assert.False(leader.IsTaming);

            // Experience is static on PlayerStats, so it is compared before and after the kill.
            int experience = PlayerStats.experience;
            Hit(boar, 1000);
            Assert.True(PlayerStats.experience > experience && In(boar, SmartAI.States.Die));
            NoExceptions();
        }

        [Fact]
        public void TamedAnimalBecomesAPetThatFollowsThePlayer()
        {
            Game();
            SmartAI wolf = Spawn(WolvesNearby(), At(3f));
            // The wolf is hostile first, to show that taming takes it out of the fight.
            Until(() => wolf.TargetObject == Player, 3f);
            int rods = Count(AllItems.TamingRod);
            Hit(wolf, 10);
            wolf.GetTame(50);
            // 50 points are not enough; the second 50 completes taming.
            Assert.False(wolf.InLove);
            wolf.GetTame(50);
            // A pet wears its collar and is no longer counted among its nest's animals.
            Assert.True(wolf.InLove && wolf.DinoCollar.gameObject.activeSelf && !Wolves.Ai.Contains(wolf));
            Assert.Same(wolf, Player.TamedBeast);
            Assert.Same(Player.transform, wolf.leader);
            // One taming rod is used up, but the count never goes below zero when the player had
            // none.
            Assert.Equal(Math.Max(0, rods - 1), Count(AllItems.TamingRod));
            float health = Player.Health.CurrentValue;
            Engine.Wait(5f);
            // Over 5 s the pet does no damage to the player.
            Assert.Equal(health, Player.Health.CurrentValue);
            Player.transform.position = At(-40f);
            // After the player moves 40 m, the pet must come back within its patrol distance.
            Until(() => Vector3.Distance(wolf.transform.position, Player.transform.position) < wolf.PatrolDistance, 15f);
            NoExceptions();
        }

        [Fact]
        public void TamingFadesWhenTheAnimalIsLeftAlone()
        {
            Game();
            // Placed far from the player so nothing interrupts the taming timer.
            SmartAI boar = Spawn(Boars, At(40f, 40f));
            boar.GetTame(10);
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
        public void AnimalGrowsAndPastItsLifetimeDies()
        {
            Game();
            SmartAI boar = Spawn(Boars, At(40f, 40f));
            AnimalData_DB data = BalanceManager.GetAnimalData(boar.SourceId);
            float max = boar.Health.MaxValue, scale = boar.scale;
            // One growth step comes about every 30 s, so 31 s adds exactly one step to the
            // maximum.
            Engine.Wait(31f);
            Assert.Equal(max + data.growHpPerSec, boar.Health.MaxValue);
            Assert.True(boar.scale > scale);

            // Health is set one above what the lifetime's growth steps would reach, so the animal
            // counts as past its lifetime: with health 100, lifetime 600 and growth 5, that is
            // 201.
            float old = boar.Health.MaxValue = boar.Health.CurrentValue = data.health + data.lifeTime / 30 * data.growHpPerSec + 1;
            Engine.Wait(31f);
            float health = boar.Health.CurrentValue;
            Engine.Wait(10f);
            // Past its lifetime the animal loses about 1 health a second and its maximum stops
            // growing.
            Assert.InRange(health - boar.Health.CurrentValue, 9f, 11f);
            Assert.Equal(old, boar.Health.MaxValue);
            boar.Health.CurrentValue = 2;
            Engine.Wait(3f);
            Assert.True(boar.isDie);
            NoExceptions();
        }

        [Fact]
        public void DeadAnimalIsRespawnedAndAStarvedPetLost()
        {
            Game();
            // The second wolf starts at the nest itself.
            SmartAI pet = Spawn(Wolves, At(0f)), wolf = Spawn(Wolves, Wolves.transform.position);
            pet.GetTame(1000);
            int rods = Count(AllItems.TamingRod), queued = Wolves.SpawnCount;
            Hit(wolf, 1000);
            Assert.True(In(wolf, SmartAI.States.Die) && wolf.isDie && !wolf.IsHitable);
            // Each death queues one more respawn on the nest.
            Assert.Equal(queued + 1, Wolves.SpawnCount);
            Engine.Wait(61f);
            Assert.False(wolf.gameObject.activeSelf);
            // the pet's hunger runs out in about 6 minutes; the nest's first respawn, at 400 s, takes the body from the pool
            LongWait(410f);
            // A starved pet dies, the player loses it and gets a taming rod back.
            Assert.True(Player.TamedBeast == null && pet.isDie);
            Assert.Equal(rods + 1, Count(AllItems.TamingRod));
            // The respawn reuses the dead wolf's body, back at full health and hittable.
            Assert.Contains(wolf, Wolves.Ai);
            Assert.True(wolf.IsHitable && wolf.Health.CurrentValue == wolf.Health.MaxValue);
            // one left to starve dies within seconds (a chance of 0.3 a second)
            SmartAI starving = Spawn(Wolves, At(-20f));
            // The starving coroutine is started directly, without waiting for real hunger to run
            // out.
            starving.StartCoroutine(starving.DieAfterStarving());
            Engine.Wait(30f);
            Assert.True(starving.isDie && In(starving, SmartAI.States.Die));
            NoExceptions();
        }

        [Fact]
        public void SavedPetComesBackLedByThePlayer()
        {
            Game();
            SmartAI boar = Spawn(Boars, At(3f, 3f));
            boar.GetTame(1000);
            // One frame after taming so the pet's position is settled before it is read.
            Engine.Frame();
            Vector3 at = boar.transform.position;
            float max = boar.Health.MaxValue, hunger = Player.BeastHunger.CurrentValue;
            Assert.True(max > 100f);
            Load();
            SmartAI pet = Player.TamedBeast;
            Assert.True(pet.InLove && pet.DinoCollar.gameObject.activeSelf);
            Assert.Same(Player.transform, pet.leader);
            Assert.True(Vector3.Distance(at, pet.transform.position) < 0.5f);
            Assert.Equal((max, max), (pet.Health.CurrentValue, pet.Health.MaxValue));
            // Hunger may drop by at most a tenth of the pet's maximum health, e.g. 15 for a
            // maximum of 150.
            Assert.InRange(Player.BeastHunger.CurrentValue, hunger - 2 * max * 0.05f, hunger);
            NoExceptions();
        }

        [Fact]
        public void FightOutcomeIsSentOnceDecided()
        {
            Game();
            SmartAI wolf = Spawn(WolvesNearby(), At(6f));
            // Cleared so only this test's fight events are counted.
            StandIn.Analytics.Events.Clear();
            // The fight is under way, but no outcome is sent while both sides live.
            Until(() => Player.Health.CurrentValue < 90f, 10f);
            Assert.Empty(Fights());
            Hit(wolf, 1000);
            // The second hit lands on the dead wolf; both lines report a win.
            Hit(wolf, 10);
            Assert.Equal(2, Fights().Count);
            Assert.StartsWith("CustomEvent First fight {animal=Wolf", Fights()[0]);
            Assert.All(Fights(), e => Assert.EndsWith("battle outcome=win}", e));

            SmartAI other = Spawn(Wolves, At(6f));
            Until(() => other.TargetObject == Player, 3f);
            // Moving the player 150 m away ends the chase; the wolf evades and a "leave" outcome
            // is sent.
            Player.transform.position = At(150f);
            Until(() => In(other, SmartAI.States.Evade), 2f);
            Assert.Equal(3, Fights().Count);
            Assert.EndsWith("battle outcome=leave}", Fights().Last());
            float health = other.Health.CurrentValue;
            // An evading animal ignores damage.
            Hit(other, 10);
            Assert.Equal(health, other.Health.CurrentValue);
            // back at its nest it takes damage again
            Until(() => In(other, SmartAI.States.Idle), 10f);
            Hit(other, 10);
            Assert.Equal(health - 10, other.Health.CurrentValue);
            Assert.Contains(other, Wolves.Ai);
            NoExceptions();
        }

        [Fact]
        public void NestSpawnsItsHerdAndTheBiggestLeads()
        {
            Game();
            SmartAIGroup nest = Boars;
            // The same balance row is used for the boar nest in the saved herd test.
            AnimalData_DB data = BalanceManager.GetAnimalData(4);
            // At the start the whole flock is queued and the member limit equals the flock count.
            Assert.Equal((data.flockCount, data.flockCount), (nest.groupMaxMembers, nest.SpawnCount));
            // Time.time already counts the seconds since the game began, so this stops 3 s before
            // the first spawn is due.
            LongWait(data.SpawnTime - 3 - Time.time);
            Assert.Empty(nest.Ai);
            LongWait(4f);
            SmartAI first = Assert.Single(nest.Ai);
            LongWait(data.SpawnTime);
            // After a second spawn time the nest has two animals and two fewer queued.
            Assert.Equal((2, data.flockCount - 2), (nest.Ai.Count, nest.SpawnCount));
            Assert.True(first.scale > nest.Ai[1].scale);
            // Each animal, the first one included, is led by the first, which is also the biggest.
            Assert.All(nest.Ai, ai => Assert.Same(first.transform, ai.leader));
            NoExceptions();
        }

        [Fact]
        public void SavedHerdComesBackWithTheRestToSpawn()
        {
            Game();
            SmartAI a = Spawn(Boars, At(30f, 30f)), b = Spawn(Boars, At(35f, 30f));
            // The hit makes the two boars' health differ, so a mix-up on loading would show.
            Hit(a, 20);
            var saved = new[] { a, b }.Select(ai => (at: ai.transform.position, hp: ai.Health.CurrentValue, max: ai.Health.MaxValue)).ToList();
            Load();
            int grow = BalanceManager.GetAnimalData(4).growHpPerSec;
            // The two saved boars come back and one spawn remains queued.
            Assert.Equal((2, 1), (Boars.Ai.Count, Boars.SpawnCount));
            for (int i = 0; i < 2; i++)
            {
                SmartAI ai = Boars.Ai[i];
                Assert.True(Vector3.Distance(saved[i].at, ai.transform.position) < 0.5f);
                // Each loaded boar gains one growth step on both health and maximum, as a new
                // animal does at once.
                Assert.Equal((saved[i].hp + grow, saved[i].max + grow), (ai.Health.CurrentValue, ai.Health.MaxValue));
            }
            NoExceptions();
        }

        [Fact]
        public void BrokenNestStopsItsHerdUntilItIsBack()
        {
            Game();
            SmartAIGroup nest = Boars;
            EnvironmentItemSource source = nest.NestItemSource;
            float health = source.Health.MaxValue;
            // Twice its maximum health with nest damage breaks the nest in one hit.
            Hit(source, 2 * health, DamageType.Nest);
            Assert.False(source.gameObject.activeSelf);
            Assert.Null(nest.Nest);
            LongWait(nest.SpawnTime + 1);
            // A broken nest spawns nothing even after its spawn time passes.
            Assert.Empty(nest.Ai);

            // the location manager shows it again when its time is up (shortened here from an hour)
            LocationManager_v2.instance.RemoveDeactivated(source.UniqueId);
            LocationManager_v2.instance.AddDeactivated(source.UniqueId, source.transform, 1f);
            Engine.Wait(2f);
            Assert.True(source.gameObject.activeSelf);
            Assert.Equal(health, source.Health.CurrentValue);
            // With the nest back, the next spawn time brings one animal.
            LongWait(nest.SpawnTime + 1);
            Assert.Single(nest.Ai);
            NoExceptions();
        }

        [Fact]
        public void CreepPrideChasesWithin25MetresOrFlees()
        {
            Game();
            Transform spot = Find("CreepSpot1").transform;
            CreepController[] creeps = spot.GetComponentsInChildren<CreepController>();
            // The first creep under the spot is taken as the pride's boss.
            CreepController boss = creeps[0];
            Assert.InRange(creeps.Length, 1, 3);
            // the idle boss walks to a random point of the ground above 10 m, else home (this ground is at 10 m)
            Until(() => boss.GetComponent<UnityEngine.AI.NavMeshAgent>().destination == spot.position, 6f);

            // At 5 m every creep of the pride takes the player as enemy, and the boss goes on to
            // attack.
            Player.transform.position = spot.position + Vector3.right * 5f;
            Until(() => creeps.All(c => c.enemy == Player.transform), 2f);
            Until(() => boss.creepState == CreepController.State.attack, 3f);
            // At 40 m they all drop the player.
            Player.transform.position = spot.position + Vector3.right * 40f;
            Until(() => creeps.All(c => c.enemy == null), 2f);

            // A boss that cannot attack runs from the player instead, ending more than 7 m away.
            boss.isCanAttack = false;
            Player.transform.position = boss.transform.position + Vector3.right * 5f;
            Until(() => boss.enemy == Player.transform, 2f);
            Engine.Wait(1f);
            Assert.Equal(CreepController.State.run, boss.creepState);
            Assert.True(Vector3.Distance(boss.transform.position, Player.transform.position) > 7f);
            NoExceptions();
        }

        [Fact]
        public void CreepFightsDiesAndComesBack()
        {
            Game();
            Transform spot = Find("CreepSpot1").transform;
            CreepController[] creeps = spot.GetComponentsInChildren<CreepController>();
            CreepController creep = creeps[0];
            // The other creeps of this spot are killed so only one is left to watch.
            foreach (CreepController other in creeps.Skip(1)) Hit(other, 1000);
            CreepController stranger = Find("CreepSpot2").GetComponentInChildren<CreepController>();
            // A creep from another spot, placed 2 m away, is taken as an enemy and hurt.
            stranger.transform.position = creep.transform.position + Vector3.right * 2f;
            Until(() => creep.enemy == stranger.transform, 2f);
            Until(() => stranger.Health.CurrentValue < stranger.Health.MaxValue, 3f);
            Hit(stranger, 1000);
            // Once the stranger is dead the creep clears its enemy.
            Until(() => creep.enemy == null, 2f);

            Player.transform.position = creep.transform.position + Vector3.right * 3f;
            Until(() => Player.Health.CurrentValue < 100f, 5f);
            // The attack coroutine is running when the creep is killed, and the player must take
            // no more damage afterwards.
            Until(() => creep.attackCor != null, 2f);
            float health = Player.Health.CurrentValue;
            Hit(creep, 1000);
            // A dead creep is taken off its spot and disabled.
            Assert.True(creep.creepState == CreepController.State.death && creep.transform.parent == null && !creep.enabled);
            Engine.Wait(2f);
            Assert.Equal(health, Player.Health.CurrentValue);
            // back after 480 s
            LongWait(480f);
            // On coming back it is a child of its spot again, idle and at full health.
            Assert.Same(spot, creep.transform.parent);
            Assert.True(creep.enabled && creep.creepState == CreepController.State.idle && creep.Health.CurrentValue == creep.Health.MaxValue);
            NoExceptions();
        }

        [Fact]
        public void OldCreepWakesBitesFleesAndDies()
        {
            Game();
            var lion = Find<AnimatorCreeps>("Lion");
            // The lion stays disabled until the player comes near.
            Assert.False(lion.enabled);
            // Four named clips give the attack animation something to pick from.
            lion.animationsAttack = new[] { "bite", "claw", "maul", "swipe" }.Select(n => new AnimationClip { name = n }).ToArray();
            Player.transform.position = lion.transform.position + Vector3.right * 10f;
            Until(() => lion.enabled && lion.target == Player.transform, 1f);
            Until(() => lion._creepState == AnimatorCreeps.CreepState.Attack, 5f);
            // The first bite takes exactly one damage score from 100.
            Until(() => Player.Health.CurrentValue == 100f - lion.damageScore, 2f);
            // one bite each 0.9 s, however often the next clip is played
            Engine.Wait(4.5f);
            // 4.5 s at one bite each 0.9 s allows 5 more bites, so no more than 6 in all.
            Assert.True(Player.Health.CurrentValue >= 100f - 6 * lion.damageScore);
            // Without the ability to attack the lion runs away within one frame.
            lion.isCanAttack = false;
            Engine.Frame();
            Assert.Equal(AnimatorCreeps.CreepState.RunAway, lion._creepState);
            lion.isCanAttack = true;

            Until(() => lion._creepState == AnimatorCreeps.CreepState.Attack, 2f);
            lion.GetDamage(1000f, DamageType.Animal, Player.transform);
            // Lethal damage puts it in death at once, and it does no more damage after that.
            Assert.Equal(AnimatorCreeps.CreepState.Death, lion._creepState);
            float health = Player.Health.CurrentValue;
            Engine.Wait(2f);
            Assert.Equal(health, Player.Health.CurrentValue);
            // Its meat drops into the scene.
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<DB_Core>(), d => d.name == "RawMeet");
            LongWait(121f);
            // 121 s after death the body is gone.
            Assert.False(lion.gameObject.activeInHierarchy);
            NoExceptions();
        }

        [Fact]
        public void RexMovesOnTheKeysOnTheGroundAndSlowerInWater()
        {
            Game();
            var rex = Find<rex_cs>("TRex");
            var animator = rex.GetComponent<Animator>();
            // Straight-line distance covered over a given wait.
            Func<float, float> moved = seconds => { Vector3 from = rex.transform.position; Engine.Wait(seconds); return Vector3.Distance(from, rex.transform.position); };
            // The console command starts the walk; one second moves the rex between 1 and 6 m.
            new Commands().Run("key W");
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Rex|Walk"));
            Assert.InRange(moved(1f), 1f, 6f);

            // Walking with W held gives the baseline for the speed checks.
            Feed.KeyDown("W");
            float walk = moved(2f);
            Feed.KeyDown("LeftShift");
            // The first second after each key change is let pass so speed has settled.
            moved(1f);
            Assert.True(moved(2f) > 1.3f * walk);
            Feed.KeyUp("LeftShift");
            moved(1f);

            // A trigger named Water, 200 m wide, put around the rex slows its animator to 0.75 and
            // its walk to 70 to 80%.
            var lake = new GameObject("Water", typeof(BoxCollider));
            lake.GetComponent<BoxCollider>().isTrigger = true;
            lake.transform.position = rex.transform.position;
            lake.transform.localScale = new Vector3(200f, 10f, 200f);
            Engine.Wait(0.1f);
            Assert.Equal(0.75f, animator.speed);
            Assert.InRange(moved(2f), 0.7f * walk, 0.8f * walk);

            // Lifted 3 m, the rex is back on the ground at height 10 after one frame.
            rex.transform.position += Vector3.up * 3f;
            Engine.Frame();
            Assert.Equal(10f, rex.transform.position.y, 3);
            NoExceptions();
        }
    }
}
