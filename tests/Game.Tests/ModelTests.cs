/*
 * Checks rules of shared game services that need little or no scene: balance data lookups, the
 * bounded RangedFloatValue, the static Wallet, one-time analytics events, name clean-up, vector
 * flooring, and the server settings loaded from JSON. Only the balance and settings tests call
 * Start; the others work on static members or freshly built objects. Static state such as the
 * Wallet handler and the analytics event list is unsubscribed or cleared where a count is
 * asserted.
 */
using System.Collections.Generic;
using GALMEZA;
using DevToDev;
using GALMEZA.Reusable;
using GameItems;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The rules of the game's shared model and services that the jobs rest on.</summary>
    public class ModelTests : GameTest
    {
        [Fact]
        public void BalanceDataAnswersByIdNameAndSource()
        {
            Start();
            int axe = (int)AllItems.Axe1;
            Assert.Equal("Axe1", BalanceManager.IdToName(axe));
            Assert.Equal(axe, BalanceManager.NameToId("Axe1"));
            // Axe1's item data must carry the Weapon type, which links the enum value to the
            // balance table's typing.
            Assert.True(BalanceManager.GetItemData(axe).CompareItemType(ItemTypes.Weapon));
            Assert.Equal("Tree", BalanceManager.GetItemRes("Pine").Type);
            // An unknown source name and an unknown id (9999) both give null rather than throwing.
            Assert.Null(BalanceManager.GetItemRes("Castle"));
            Assert.Null(BalanceManager.GetItemData(9999));
        }

        [Fact]
        public void RangedValueStaysInItsRangeAndTellsEachChange()
        {
            // The arguments are minimum 0, maximum 100 and current 100.
            var health = new RangedFloatValue(0, 100, 100);
            var seen = new List<float>();
            health.OnValueChange += seen.Add;
            // Worked through: 100 + 20 clamps back to 100, so nothing changes and nothing is
            // reported. 100 - 130 clamps to 0 and reports 0 once. Setting 0 again changes nothing.
            // Hence seen holds a single 0.
            health.CurrentValue += 20;
            health.CurrentValue -= 130;
            health.CurrentValue = 0;
            Assert.Equal(0f, health.CurrentValue);
            Assert.Equal(new List<float> { 0f }, seen);
            // Lowering the maximum to 50 and then filling gives 50 of 50, so Percents is the
            // fraction 1 rather than a value out of 100.
            health.MaxValue = 50;
            health.SetCurrentToMax();
            Assert.Equal(1f, health.Percents);
        }

        [Fact]
        public void WalletSpendsOnlyWhatItHolds()
        {
            int told = 0;
            System.Action onGold = () => told++;
            Wallet.OnGoldChanged += onGold;
            Wallet.AddCurrency(Wallet.GOLD, 30);
            // CanBuy is true at exactly the balance and false one above it.
            Assert.True(Wallet.CanBuy(30));
            Assert.False(Wallet.CanBuy(31));
            Wallet.Buy(25);
            Wallet.OnGoldChanged -= onGold;
            Assert.Equal(5, Wallet.Gold);
            // One notification comes from the add and one from the buy. The handler is removed
            // before the asserts, so later tests do not count into told.
            Assert.Equal(2, told);
        }

        [Fact]
        public void OneTimeEventIsSentOnlyOnceOnADevice()
        {
            StandIn.Analytics.Events.Clear();
            // A second instance with the same id returns false and sends nothing, so the once-only
            // record lives beyond the object that sent the event.
            Assert.True(new DevToDevOneTimeEvent("first_fight", "First fight").Send());
            Assert.False(new DevToDevOneTimeEvent("first_fight", "First fight").Send());
            Assert.Single(StandIn.Analytics.Events);
        }

        [Fact]
        public void SourceNamesLoseTheirCopyNumbers()
        {
            // Both the spaced form "(3)" and the unspaced "(Clone)" are stripped, whether called
            // as a static method or as a string extension.
            Assert.Equal("Pine", GALMEZA.Utils.RemoveBracketsInText("Pine (3)"));
            Assert.Equal("Wolf", "Wolf(Clone)".RemoveBracketsInText());
        }

        [Fact]
        public void FloorRoundsDownBelowZeroToo()
        {
            // Flooring goes toward negative infinity, not toward zero: -1.5 becomes -2 and -3.5
            // becomes -4, while 1.5 becomes 1.
            Assert.Equal(new Vector3(-2f, 1f, -4f), GALMEZA.Patterns.Base.Floor(new Vector3(-1.5f, 1.5f, -3.5f)));
        }

        [Fact]
        public void SettingsPointEveryServerAtThisMachine()
        {
            Start();
            // The settings arrive asynchronously, so frames run until JsonLoaded is set before any
            // server is read.
            FramesUntil(() => Verify.Instance.JsonLoaded);
            var verify = Verify.Instance;
            Assert.True(verify.JsonLoaded);
            // All six server entries must carry the same local address.
            foreach (var server in new[] { verify.PrimaryBundleServer, verify.PrimaryRatingServer, verify.SecondaryRatingServer, verify.PrimaryMultiplayerServer, verify.SecondaryMultiplayerServer, verify.PrimaryCrossPromoServer })
                Assert.Equal("127.0.0.1", server.IPAdress);
        }
    }
}
