/*
 * Covers the main menu's save slots: how a played session fills slot 0 and its screenshot on quit,
 * how the load panel shows, continues and deletes slots, and the XML and file helpers the slots
 * are written with. Tests mix real play (NewGame, Play, Relaunch) with direct calls on
 * SaveController and Base, then check the files under DataPath. A slot with no save file stays
 * hidden in the load panel and cannot be tapped.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using GALMEZA.Patterns;
using Host;
using SmartLocalization;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MenuTests : GameTest
    {
        /// <summary>
        /// Slot id 0 gives Save0.xml in DataPath. The slot's screenshot sits beside it as
        /// SaveSlotImage0.png.
        /// </summary>
        string SlotFile(int id) { return Path.Combine(DataPath, "Save" + id + ".xml"); }

        /// <summary>A game played in slot 0 and closed (it saves on quit), then the game started again with the load panel open.</summary>
        void PlayQuitAndOpenLoad()
        {
            NewGame();
            Play(5);
            Relaunch();
            Tap("Menu/Load");
        }

        [Fact]
        public void SavedSlotShowsItsTimeTitleAndScreenshot()
        {
            PlayQuitAndOpenLoad();
            Assert.True(Find("LoadPanel/Slot0").activeSelf);
            Assert.Equal("SLOT 0", Find<Text>("LoadPanel/Slot0/Title").text);
            // The time text must be exactly two digits, dot, two digits, dot, four digits, a
            // single space, two digits, colon, two digits.
            Assert.Matches(new Regex(@"^\d\d\.\d\d\.\d{4} \d\d:\d\d$"), Find<Text>("LoadPanel/Slot0/Time").text);
            Sprite shot = Find<Image>("LoadPanel/Slot0").sprite;
            // The screenshot is stored at a fixed 384 by 300 pixels, whatever the screen size.
            Assert.Equal(384, shot.texture.width);
            Assert.Equal(300, shot.texture.height);
            // Only slot 0 was saved, so the other two slots stay hidden.
            Assert.False(Find("LoadPanel/Slot1").activeSelf || Find("LoadPanel/Slot2").activeSelf);
            NoExceptions();
        }

        [Fact]
        public void QuittingTheGameWritesTheSlotAndItsScreenshot()
        {
            NewGame();
            // Quitting alone must write the slot, with no explicit Save call.
            Engine.Quit();
            NoExceptions();
            Assert.True(File.Exists(SlotFile(0)));
            byte[] png = File.ReadAllBytes(Path.Combine(DataPath, "SaveSlotImage0.png"));
            // Every PNG file starts with the byte 0x89 followed by the ASCII letters PNG. png[..4]
            // is a range slice of those first four bytes.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
            // The PNG IHDR chunk holds the width in bytes 16 to 19 and the height in bytes 20 to
            // 23 as big-endian integers. Shifting and OR-ing them gives 384 and 300 without
            // decoding the image.
            Assert.Equal(384, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
            Assert.Equal(300, png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
        }

        [Fact]
        public void ContinuingASlotLoadsTheGameFromIt()
        {
            NewGame();
            // Saves straight to slot 2 instead of through quitting, so the slot id is checked end
            // to end.
            SaveController.instance.Save(2);
            Relaunch();
            Tap("Menu/Load");
            // Tapping a slot records its id and marks the run as not new before the loading scene
            // runs. After Play(5), the game scene has replaced both the loading scene and the
            // menu.
            Tap("LoadPanel/Slot2");
            Assert.Equal(2, MySingleton.saveID);
            Assert.False(MySingleton.isNewGame);
            Assert.True(Loaded("loadingScene"));
            Play(5);
            Assert.True(Loaded("GameScene"));
            Assert.False(Loaded("loadingScene") || Loaded("MainMenu"));
            NoExceptions();
        }

        [Fact]
        public void GameSavesAndLoadsAgainWithWhatWasSaved()
        {
            NewGame();
            Play(5);
            // A new game already holds one taming rod, so adding two more must read back as 3
            // after loading.
            PlayerStats.instance.Health.CurrentValue = 42f;
            InventoryDB.inventoryDB.AddItem(TamingRod.TAMING_ROD_ID, 2);
            Relaunch();
            // Each listed key must have a value in slot 0. The key is passed as the assertion
            // message, so a failure names the missing key.
            foreach (string key in new[] { "PLAYER_STATS", "EQUIPED_ITEMS", "ENVIRONMENT_DATA", "fastSlots", "TELEPORTATION_UNLOCK_TIME", SaveController.SAVE_TIME_KEY })
                Assert.True(SaveController.GetKey<string>(key, 0) != null, key);
            Tap("Menu/Load");
            Tap("LoadPanel/Slot0");
            Play(5);
            Assert.Equal(42f, PlayerStats.instance.Health.CurrentValue);
            Assert.Equal(3, InventoryDB.inventoryDB.GetRecord(TamingRod.TAMING_ROD_ID).count);
            NoExceptions();
        }

        [Fact]
        public void SlotWithoutASaveIsHiddenAndCannotBeLoaded()
        {
            Start();
            Engine.Frame();
            Tap("Menu/Load");
            Assert.False(Find("LoadPanel/Slot1").activeSelf);
            // Tapping an inactive target returns this error text and does nothing, so the menu
            // stays loaded and no loading begins.
            Assert.Equal("no active object LoadPanel/Slot1", new Commands().Run("tap LoadPanel/Slot1"));
            Assert.True(Loaded("MainMenu"));
            Assert.False(Loaded("loadingScene"));
            // A language change does not reach the hidden slot.
            LanguageManager.Instance.ChangeLanguage("ru");
            // The hidden slot keeps its empty title.
            Assert.Equal("", Find<Text>("LoadPanel/Slot1/Title").text);
        }

        [Fact]
        public void DeletingASaveAsksFirst()
        {
            PlayQuitAndOpenLoad();
            // The first Delete is cancelled, which must leave the dialog closed and both the slot
            // and its file in place.
            Tap("LoadPanel/Slot0/Delete");
            Assert.True(Find("ErrorDialog/_panel").activeSelf);
            Assert.Equal("Are you sure, you want to delete this save?", Find<Text>("ErrorDialog/_panel/_message").text);
            Tap("ErrorDialog/_panel/_cancelButton");
            Assert.False(Find("ErrorDialog/_panel").activeSelf);
            Assert.True(Find("LoadPanel/Slot0").activeSelf);
            Assert.True(File.Exists(SlotFile(0)));

            Tap("LoadPanel/Slot0/Delete");
            Tap("ErrorDialog/_panel/_okButton");
            Assert.False(Find("ErrorDialog/_panel").activeSelf);
            Assert.False(Find("LoadPanel/Slot0").activeSelf);
            // A confirmed delete removes all three files: the slot XML, its screenshot, and the
            // inventory file named INVENTORY_DB_KEY followed by the slot id.
            Assert.False(File.Exists(SlotFile(0)) || File.Exists(Path.Combine(DataPath, "SaveSlotImage0.png")) || File.Exists(Path.Combine(DataPath, InventoryDB.INVENTORY_DB_KEY + 0)));
        }

        [Fact]
        public void XmlHelpersRoundTripAndAMissingFileGivesTheDefault()
        {
            Start();
            var keys = new List<SaveController.SaveKey> { new SaveController.SaveKey { Key = SaveController.SAVE_TIME_KEY, Value = "01.02.2024 10:30" } };
            Base.XmlSerial.WriteXml(SlotFile(2), keys);
            Assert.Equal("01.02.2024 10:30", Base.XmlSerial.ReadXml<List<SaveController.SaveKey>>(SlotFile(2))[0].Value);
            // GetXML and GetObjectFromXML round-trip a plain int as well as lists.
            Assert.Equal(7, Base.XmlSerial.GetObjectFromXML<int>(Base.XmlSerial.GetXML(7)));
            // Slot 1 was never written, and reading a missing file gives null instead of throwing.
            Assert.Null(Base.XmlSerial.ReadXml<List<SaveController.SaveKey>>(SlotFile(1)));
            Base.SaveFile(new byte[] { 1, 2 }, Path.Combine(DataPath, "blob"), Base.SaveMode.Rewrite);
            // Rewrite mode replaces the earlier two bytes completely rather than appending, so
            // only the single byte 3 remains.
            Base.SaveFile(new byte[] { 3 }, Path.Combine(DataPath, "blob"), Base.SaveMode.Rewrite);
            Assert.Equal(new byte[] { 3 }, File.ReadAllBytes(Path.Combine(DataPath, "blob")));

            // the menu reads the slot written this way
            Tap("Menu/Load");
            // The load panel shows the slot time from the SAVE_TIME_KEY entry written above, so
            // the helper's format is the one the menu reads.
            Assert.Equal("01.02.2024 10:30", Find<Text>("LoadPanel/Slot2/Time").text);
        }
    }
}
