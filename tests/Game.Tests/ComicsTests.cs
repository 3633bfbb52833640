/*
 * Tests for the comic shown at the start and the daily bonus window. The comic tests load the
 * comic's scene, advance time or tap the Next, Previous and Skip buttons and feed mouse swipes,
 * then read slide sprites, bubble text, page toggles and analytics lines. The daily bonus tests
 * store a past date and a day number in PlayerPrefs so a new day is due, then read CurrentDay or
 * load the window's scene over a game and check the days shown and Wallet.Gold. Each read of
 * CurrentDay on a due day pays that day's gold, so tests count reads.
 */
using System.Linq;
using GALMEZA.Services.DailyBonus;
using GameUI.Comics;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ComicsTests : GameTest
    {
        /// <summary>
        /// The first slide's top bubble text, used to tell partly typed text from full text.
        /// </summary>
        const string Slide1 = "A storm. The ship goes down.";

        /// <summary>Loads the comic's scene and hands the view the shipped comic before the scene's first frame, as the host does when the scene is started on its own.</summary>
        static ComicsUIView ShowComic()
        {
            Engine.Start("Comics");
            var view = Object.FindObjectOfType<ComicsUIView>();
            view.Show(null);
            Scenes.ShowComic();
            return view;
        }

        static string Text(string path) { return Find<Text>(path).text; }
        static bool Active(string path) { return Find(path).activeInHierarchy; }
        static bool Event(string line) { return StandIn.Analytics.Events.Contains(line); }

        /// <summary>
        /// Presses at fromX, drags to toX, goes on by the same amount, then releases, a frame each:
        /// 400 → 300 ends at 200, a leftward swipe.
        /// </summary>
        static void Swipe(float fromX, float toX)
        {
            Feed.Mouse(new Vector3(fromX, 300f, 0f));
            Feed.KeyDown("Mouse0");
            Engine.Frame();
            Feed.Mouse(new Vector3(toX, 300f, 0f));
            Engine.Frame();
            Feed.Mouse(new Vector3(2f * toX - fromX, 300f, 0f));
            Engine.Frame();
            Feed.KeyUp("Mouse0");
            Engine.Frame();
        }

        [Fact]
        public void ComicPlaysItsSlidesWithTypedBubblesAndCompletes()
        {
            var view = ShowComic();
            int completed = 0;
            view.OnComplete += () => completed++;

            // The slide image stays empty for the first 0.9 s and is set by 2 s.
            Engine.Wait(0.9f);
            Assert.Null(Find<Image>("Comics/Slide").sprite);
            Engine.Wait(1.1f);
            Assert.Equal("Slide1", Find<Image>("Comics/Slide").sprite.name);
            Assert.True(Active("Comics/TopBubble/Text"));
            // At 2 s the bubble is still typing: a strict prefix of the full text.
            Assert.InRange(Text("Comics/TopBubble/Text").Length, 1, Slide1.Length - 1);
            Assert.StartsWith(Text("Comics/TopBubble/Text"), Slide1);
            Engine.Wait(1.5f);
            // By 3.5 s the text is complete and the bubble fully shown.
            Assert.Equal(Slide1, Text("Comics/TopBubble/Text"));
            Assert.Equal(1f, Find<CanvasGroup>("Comics/TopBubble").alpha);
            Assert.Equal(0, view.CurrentSlideID);

            // At 5 s the second slide is up and the first bubble has faded out.
            Engine.Wait(3f);
            Assert.Equal(1, view.CurrentSlideID);
            Assert.Equal(0f, Find<CanvasGroup>("Comics/TopBubble").alpha);
            Engine.Wait(4f);
            Assert.Equal(2, view.CurrentSlideID);
            Assert.Equal("Slide3", Find<Image>("Comics/Slide").sprite.name);
            Engine.Wait(4f);
            Assert.Equal("I wake up on an unknown shore. I must find water, food and a shelter.", Text("Comics/BottomBubble/Text"));
            // The last slide's bubble is shown, but completion comes only 4 s later.
            Assert.Equal(0, completed);

            Engine.Wait(4f);
            Assert.Equal(1, completed);
            Assert.False(Active("Comics/BottomBubble/Text"));
            // After completion, every navigation control and the page dots are hidden.
            Assert.False(Active("Comics/Next") || Active("Comics/Previous") || Active("Comics/Skip") || Active("Comics/Pages"));
            Assert.True(Event("CustomEvent Comics complete"));
            NoExceptions();
        }

        [Fact]
        public void ButtonsAndSwipesPageTheComicAndSkipEndsIt()
        {
            var view = ShowComic();
            Engine.Wait(2f);
            // At 2 s the bubble is still typing, so Next cuts that short.
            Assert.NotEqual(Slide1, Text("Comics/TopBubble/Text"));

            Tap("Comics/Next");
            Assert.Equal(1, view.CurrentSlideID);
            // After Next the first slide's bubble shows its full text; the event names the slide
            // left.
            Assert.Equal(Slide1, Text("Comics/TopBubble/Text"));
            Assert.True(Event("CustomEvent Comics slide changed {navigation=Next, slide=0}"));
            Tap("Comics/Previous");
            // A second Previous at the first slide leaves the comic there.
            Tap("Comics/Previous");
            Assert.Equal(0, view.CurrentSlideID);

            Swipe(400f, 300f);
            Assert.Equal(1, view.CurrentSlideID);
            Swipe(300f, 400f);
            Assert.Equal(0, view.CurrentSlideID);
            // A 20 px drag is too short to turn a page.
            Swipe(300f, 320f);
            Assert.Equal(0, view.CurrentSlideID);

            int completed = 0;
            view.OnComplete += () => completed++;
            Tap("Comics/Skip");
            Assert.True(Event("CustomEvent Comics skip {slide=0}"));
            Assert.False(Active("Comics/Next"));
            // Skip hides the buttons at once; completion follows within a second.
            Engine.Wait(1f);
            Assert.Equal(1, completed);
            view.Btn_next();
            Engine.Wait(1f);
            // Next after skipping does not complete the comic a second time.
            Assert.Equal(1, completed);
            NoExceptions();
        }

        [Fact]
        public void PageDotsShowOneToggleOnPerSlide()
        {
            var view = ShowComic();
            Engine.Frame();
            Toggle[] dots = Find("Comics/Pages").GetComponentsInChildren<Toggle>().ToArray();
            Assert.Equal(3, dots.Length);
            Assert.Equal(new[] { true, false, false }, dots.Select(d => d.isOn));
            view.Btn_next();
            Assert.Equal(new[] { false, true, false }, dots.Select(d => d.isOn));
            // Disabling and enabling the page dots keeps them in step with the slide.
            Find("Comics/Pages").SetActive(false);
            Find("Comics/Pages").SetActive(true);
            view.Btn_next();
            Assert.Equal(new[] { false, false, true }, dots.Select(d => d.isOn));
            NoExceptions();
        }

        [Fact]
        public void DailyBonusWindowShowsTheDaysTheirGoldAndWhatIsReceived()
        {
            NewGame();
            // A past date makes a new day due; with day 2 stored, day 3 is shown and paid.
            PlayerPrefs.SetString("DailyBonusDate", "2000-01-01");
            PlayerPrefs.SetInt("DailyBonusDay", 2);
            SceneManager.LoadScene("Daily Bonus", LoadSceneMode.Additive);
            // Two frames let the window's scene start and fill in its days.
            Engine.Frames(2);

            Assert.Equal(new[] { "Day 1", "Day 2", "Day 3", "Day 4", "Day 5", "Day 6", "Day 7" }, Enumerable.Range(1, 7).Select(d => Text("DailyBonus/Day" + d + "/Title")));
            Assert.Equal(new[] { "50", "100", "150", "200", "250", "300", "500" }, Enumerable.Range(1, 7).Select(d => Text("DailyBonus/Day" + d + "/Cost")));
            Assert.Equal(new[] { true, true, true, false, false, false, false }, Enumerable.Range(1, 7).Select(d => Active("DailyBonus/Day" + d + "/Received")));
            Assert.Equal(new[] { true, true, true, false, false, false, false }, Enumerable.Range(1, 7).Select(d => Active("DailyBonus/Day" + d + "/Check")));
            // Day 3 is worth 150.
            Assert.Equal("150", Text("DailyBonus/Coins"));
            Assert.True(Event("CustomEvent Daily bonus display {day=3}"));
            NoExceptions();
        }

        [Fact]
        public void DailyBonusClosesReceivesAndOpensTheStoreOverTheGame()
        {
            NewGame();
            foreach (string button in new[] { "Close", "Receive", "Store" })
            {
                SceneManager.LoadScene("Daily Bonus", LoadSceneMode.Additive);
                Engine.Frames(2);
                // The window sets DailyBonusShow to 1 while it is open; each button clears it, so
                // it is set again for the next pass.
                Assert.Equal(1, PlayerPrefs.GetInt("DailyBonusShow"));
                Assert.False(Active("GameUI/PlayerCanvas/MarketTab"));
                Tap("DailyBonus/" + button);
                Assert.False(Loaded("Daily Bonus"));
                Assert.Equal(0, PlayerPrefs.GetInt("DailyBonusShow"));
                PlayerPrefs.SetInt("DailyBonusShow", 1);
            }
            // The Store button opened the market tab over the game, not the inventory.
            Assert.True(Active("GameUI/PlayerCanvas/MarketTab"));
            Assert.False(Active("GameUI/PlayerCanvas/InventoryTab"));
            // Opening the window three times on the same day paid only once: day 1, 50 gold.
            Assert.Equal(1, DailyBonusData.CurrentDay);
            Assert.Equal(50, Wallet.Gold);
            NoExceptions();
        }

        [Fact]
        public void DailyBonusPaysOnceADayAndStartsAgainAfterTheSeventh()
        {
            Assert.Equal(1, DailyBonusData.CurrentDay);
            // A second read on the same day pays nothing more.
            Assert.Equal(1, DailyBonusData.CurrentDay);
            Assert.Equal(50, Wallet.Gold);

            PlayerPrefs.SetString("DailyBonusDate", "2000-01-01");
            Assert.Equal(2, DailyBonusData.CurrentDay);
            Assert.Equal(150, Wallet.Gold);

            PlayerPrefs.SetInt("DailyBonusDay", 7);
            PlayerPrefs.SetString("DailyBonusDate", "2000-01-01");
            // After day 7 comes 8, paying 500 again: 150 + 500 = 650.
            Assert.Equal(8, DailyBonusData.CurrentDay);
            Assert.Equal(650, Wallet.Gold);

            // the window closed after the seventh day starts a new run; without a shop the store button only closes it
            PlayerPrefs.SetInt("DailyBonusDay", 6);
            PlayerPrefs.SetString("DailyBonusDate", "2000-01-01");
            Start("Daily Bonus");
            Assert.True(Active("DailyBonus/Day7/Received"));
            Tap("DailyBonus/Store");
            Assert.False(Loaded("Daily Bonus"));
            // The window shown for day 7 pays 500, and closing it resets the day to 0; the next
            // due day starts a new run at day 1, so 650 + 500 + 50 = 1200.
            Assert.Equal(0, DailyBonusData.CurrentDay);
            PlayerPrefs.SetString("DailyBonusDate", "2000-01-01");
            Assert.Equal(1, DailyBonusData.CurrentDay);
            Assert.Equal(1200, Wallet.Gold);
            NoExceptions();
        }
    }
}
