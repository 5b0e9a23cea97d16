// The Menu scene's jobs, played through the player: entry, item shop, start, not enough coins,
// the coin video, options, login bonus, resume prompt, review prompt and the back key.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using QuavoNor;
using Xunit;

/// <summary>
/// Each test builds its own Harness inside a using block, so the engine, GlobalData and the
/// singletons start afresh. Tests that pass a dir share one save folder across two or three Harness
/// runs, and each run reads what the one before it left on disk.
/// </summary>
public class MenuTests
{
    /// <summary>
    /// Every asserted message and image name is the English text, so each Harness run gets these
    /// options.
    /// </summary>
    static readonly string[] English = { "--language", "English" };

    /// <summary>The player opened on the Menu scene (a fresh --data folder unless dataDir is given).</summary>
    static Harness Menu(string dataDir = null)
    {
        // Opens the Menu scene directly and skips Logo and Title. With dataDir null the Harness
        // makes and later deletes its own folder.
        return new Harness("Menu", dataDir, English);
    }

    /// <summary>Waits out the fade and the intro; the menu then takes input.</summary>
    static void WaitMenu(Harness h)
    {
        // The combined Run returns the lines of both commands. StartButton appearing in the "show"
        // output is the sign that the two seconds were enough for the menu to take input.
        Assert.Contains("button StartButton", h.Run("wait 2", "show"));
    }

    [Fact]
    public void EntryFromTitleShowsCoinsScoresAndLoadsTheInterstitial()
    {
        // Starts from Logo so that the menu is entered the way a player reaches it, through the
        // title screen.
        using (var h = new Harness("Logo", null, English))
        {
            // Five seconds carries the run past the logo. The title image name ends in the chosen
            // language.
            Assert.Contains("image TitleImage: TitleLogo_English", h.Run("wait 5", "show"));
            h.Run("click TapStartButton", "wait 4");
            // The load line is checked in h.Lines rather than in the Run result, because it may be
            // printed during any of the earlier commands.
            Assert.Contains("scene loaded: Menu", h.Lines);
            var screen = h.Run("show");
            // A fresh folder holds no save, so the menu shows the starting coins (100) and zero
            // records.
            Assert.Contains("text CoinText: 100", screen);
            Assert.Contains("text HighScoreText: 0", screen);
            Assert.Contains("text HighComboText: 0", screen);
            Assert.Contains("button StartButton", screen);
            // The first entry finds no interstitial loaded: it is requested, and shown on the next entry.
            Assert.True(AdManager.Instance.IsLoadedInersititial());
            Assert.DoesNotContain("ad: interstitial shown", h.Lines);
        }
    }

    [Fact]
    public void ItemShopTogglesChangeTheShownCoinsAndInfo()
    {
        using (var h = Menu())
        {
            WaitMenu(h);
            // Toggling an item on lowers only the shown coins, by its price; nothing is spent yet.
            h.Run("click Item2", "wait 0.5");
            var screen = h.Run("show");
            Assert.Contains("text CoinText: 85", screen);    // 100 - 15
            Assert.Contains("text ItemInfo: More balls in your next game.", screen);
            h.Run("click Item4", "wait 0.5");
            screen = h.Run("show");
            Assert.Contains("text CoinText: 65", screen);    // 100 - 15 - 20
            Assert.Contains("text ItemInfo: A roller to use in your next game.", screen);
            // Clicking both items again toggles them off in the opposite order, and the shown
            // coins and info text go back to their defaults.
            h.Run("click Item4", "click Item2", "wait 0.5");
            screen = h.Run("show");
            Assert.Contains("text CoinText: 100", screen);
            // The doubled backslash makes C# keep a literal backslash followed by n, so the
            // expected line holds those two characters rather than a line break.
            Assert.Contains("text ItemInfo: Buy items with coins\\nfor your next game.", screen);
            // The save still holds 100, because the price is taken only when the game starts (see
            // the next test).
            Assert.Equal(100, Harness.SaveData.Coin);
        }
    }

    [Fact]
    public void StartTakesThePriceCountsTheGameAndLoadsGame()
    {
        using (var h = Menu())
        {
            WaitMenu(h);
            // Items 3 and 4 are chosen so that the price can be traced: 25 + 20 = 45.
            h.Run("click Item3", "click Item4", "wait 0.5", "click StartButton");
            Assert.Contains("sound: menu_start", h.Lines);
            // Loading the scene takes frames, so the test waits for the line instead of checking
            // once.
            Assert.True(h.WaitFor("scene loaded: Game"));
            Assert.Equal(55, Harness.SaveData.Coin);                     // 100 - 25 - 20
            Assert.Equal(1, Harness.SaveData.GameCount);
            // The bought items reach the Game scene through GlobalData, which ResetGameStatics
            // sets back to 0 before each Harness.
            Assert.Equal(10, GlobalData.AddBallCount);
        }
    }

    [Fact]
    public void TooFewCoinsOpenTheNoCoinPopupAndYesPlaysTheVideo()
    {
        using (var h = Menu())
        {
            // The coins are set before the menu draws them, so it reads 5. Item1 then shows 5 − 10
            // = −5, which implies a price of 10.
            Harness.SaveData.Coin = 5;
            WaitMenu(h);
            h.Run("click Item1", "wait 0.5");
            Assert.Contains("text CoinText: -5", h.Run("show"));
            // A start with the shown coins below zero is refused with the error sound and the
            // popup.
            h.Run("click StartButton", "wait 1");
            Assert.Contains("sound: sys_error", h.Lines);
            Assert.Contains("text Message: Not enough coins.\\nWatch a video to get coins?", h.Run("show"));
            h.Run("click BtnYes", "wait 3");
            Assert.Contains("ad: rewarded video shown", h.Lines);
            Assert.DoesNotContain("scene loaded: Game", h.Lines);
            // 5 + 30 = 35: the video's reward is added, no item price is taken and no game starts.
            Assert.Equal(35, Harness.SaveData.Coin);
        }
    }

    [Fact]
    public void MovieAddsCoinsWithThePopupSavedForTheNextRun()
    {
        // The test owns this folder so that it outlives both runs. A Harness deletes only a folder
        // it made itself.
        using (var data = new TempDir())
        {
            string dir = data.Path;
            using (var h = Menu(dir))
            {
                WaitMenu(h);
                h.Run("click MovieButton", "wait 1");
                Assert.Contains("text Message: Watch a video to get coins?", h.Run("show"));
                // The callbacks are registered after the popup is up and before Yes, so the list
                // records the order in which the ad reports its stages.
                var calls = new List<string>();
                var video = AdManager.AdType.RewardBasedVideo;
                AdManager.Instance.AddCallBackStarted(video, () => calls.Add("started"));
                AdManager.Instance.AddCallBackRewarded(video, () => calls.Add("rewarded"));
                AdManager.Instance.AddCallBackClosed(video, () => calls.Add("closed"));
                h.Run("click BtnYes", "wait 3");
                Assert.Contains("ad: rewarded video shown", h.Lines);
                Assert.Equal(new[] { "started", "rewarded", "closed" }, calls);
                var screen = h.Run("show");
                Assert.Contains("text Message: Thanks for watching!\\nYou got 30 coins.", screen);
                // 100 + 30: the reward is already on the shown coins while the thanks popup is
                // open.
                Assert.Contains("text CoinText: 130", screen);
                h.Run("click BtnOk", "wait 1");
                // The movie button spends the interstitial of the next entry to the menu.
                Assert.DoesNotContain("ad: interstitial shown", h.Lines);
            }
            using (var h = Menu(dir))
            {
                WaitMenu(h);
                // The second run reads 130 from the folder, so the reward was saved and not only
                // held in memory.
                Assert.Contains("text CoinText: 130", h.Run("show"));
            }
        }
    }

    [Fact]
    public void OptionsMuteAndLowerGraphicsSavedOnlyWhenChangedAndBackNextRun()
    {
        using (var data = new TempDir())
        {
            string dir = data.Path;
            string file = Path.Combine(dir, "system.sav");
            using (var h = Menu(dir))
            {
                WaitMenu(h);
                h.Run("click OptionButton", "wait 1");
                var screen = h.Run("show");
                Assert.Contains("toggle SoundToggle: on", screen);
                Assert.Contains("toggle GraphicsToggle: on", screen);
                h.Run("click OptionBack", "wait 1");
                // Opening and closing options without a change writes nothing, and the fresh
                // folder has no file yet.
                Assert.False(File.Exists(file));

                // Both toggles are flipped in one visit; closing options is what writes the file.
                h.Run("click OptionButton", "wait 1", "click SoundToggle", "click GraphicsToggle", "click OptionBack", "wait 1");
                Assert.True(File.Exists(file));
                Assert.True(Sound.Instance.Param.Mute);
                Assert.False(GlobalData.BloodPaintEnable);
                Assert.Equal("Low", QualitySettings.names[QualitySettings.GetQualityLevel()]);
                // After OptionBack the toggles are gone from the screen, so the options panel is
                // closed.
                Assert.DoesNotContain(h.Run("show"), l => l.StartsWith("toggle SoundToggle"));
            }
            using (var h = Menu(dir))
            {
                WaitMenu(h);
                // ResetGameStatics sets BloodPaintEnable back to true before this run, so a false
                // here can only come from the saved file.
                Assert.True(Sound.Instance.Param.Mute);
                Assert.False(GlobalData.BloodPaintEnable);
                Assert.Equal("Low", QualitySettings.names[QualitySettings.GetQualityLevel()]);
                h.Run("click OptionButton", "wait 1");
                var screen = h.Run("show");
                Assert.Contains("toggle SoundToggle: off", screen);
                Assert.Contains("toggle GraphicsToggle: off", screen);
            }
        }
    }

    [Fact]
    public void LoginBonusOncePerDayForANoAdsPlayer()
    {
        using (var data = new TempDir())
        {
            string dir = data.Path;
            // The no-ads purchase, made through the billing stand-in (the test's own call).
            using (var h = new Harness("Main", dir, English))
            {
                // The purchase is made only once the store reports that it is initialized.
                Assert.True(h.WaitUntil(() => StandInStore.IsInitialized));
                StandInStore.NextPurchaseSucceeds = true;
                StoreSystem.Instance.Buy();
                // The purchase result arrives on later frames, so the test runs frames until the
                // result is Success.
                Assert.True(h.WaitUntil(() => StoreSystem.Instance.GetBuyResult() == StoreSystem.BuyResult.Success));
                // The next Harness on dir learns of the purchase only from disk, so the reserved
                // save must succeed before this run ends.
                Assert.True(StoreSystem.Instance.ReserveSave());
            }
            using (var h = Menu(dir))
            {
                // The first menu entry after the purchase gives the bonus: 100 + 50 = 150.
                Assert.Contains("text Message: Login bonus!\\nYou got 50 coins.", h.Run("wait 3", "show"));
                h.Run("click BtnOk", "wait 1");
                Assert.Contains("text CoinText: 150", h.Run("show"));
                // BeforeDate is stored as ticks (the DateTime(long) constructor), and it holds
                // today after the bonus.
                Assert.Equal(DateTime.Now.Date, new DateTime(Harness.SaveData.BeforeDate).Date);
                Assert.DoesNotContain("ad: interstitial shown", h.Lines);
            }
            // A third run on the same day finds BeforeDate equal to today: no popup, and the coins
            // stay at 150.
            using (var h = Menu(dir))
            {
                WaitMenu(h);
                Assert.DoesNotContain(h.Run("show"), l => l.StartsWith("text Message:"));
                Assert.Equal(150, Harness.SaveData.Coin);
            }
        }
    }

    /// <summary>An interrupted game, written as Game.saveReboot writes it.</summary>
    static void WriteRebootData(string dir)
    {
        // The Main scene is used only to get a SaveSystem that writes into dir.
        using (var h = new Harness("Main", dir, English))
        {
            SaveSystem save = Singleton<SaveSystem>.Instance;
            // The flag and date go in the system data and the turn counts in the reboot data. Both
            // files are then written, because the menu reads both.
            save.GetData().Reboot = true;
            save.SetData_RebootDate();
            RebootSaveData reboot = save.GetRebootData();
            reboot.TotalTurn = 3;
            reboot.Turn = 3;
            reboot.BallCount = 5;
            save.Save();
            save.SaveReboot();
        }
    }

    [Fact]
    public void ResumePromptYesResumesAndNoClears()
    {
        using (var data = new TempDir())
        {
            string dir = data.Path;
            WriteRebootData(dir);
            using (var h = Menu(dir))
            {
                Assert.Contains("text Message: Resume the interrupted game?", h.Run("wait 3", "show"));
                h.Run("click BtnYes");
                Assert.True(h.WaitFor("scene loaded: Game"));
                // Resuming takes no item price and counts no new game; a normal start raises
                // GameCount to 1.
                Assert.Equal(100, Harness.SaveData.Coin);
                Assert.Equal(0, Harness.SaveData.GameCount);
            }
            // Rewritten because the first run resumed from the saved data; the second run starts
            // again from an interrupted game.
            WriteRebootData(dir);
            using (var h = Menu(dir))
            {
                Assert.Contains("text Message: Resume the interrupted game?", h.Run("wait 3", "show"));
                h.Run("click BtnNo", "wait 1");
                Assert.Contains("button StartButton", h.Run("show"));
                Assert.False(Harness.SaveData.Reboot);
            }
            // Answering No cleared the reboot data on disk, so a third run shows no prompt.
            using (var h = Menu(dir))
            {
                WaitMenu(h);
                Assert.True(Singleton<SaveSystem>.Instance.GetRebootData().IsNoReboot());
                Assert.DoesNotContain(h.Run("show"), l => l.StartsWith("text Message:"));
            }
        }
    }

    [Fact]
    public void ReviewPopupsAfterANewBestOpenTheStore()
    {
        using (var h = Menu())
        {
            GlobalData.CallReviewPopup = true;   // as Game's result sets it after a new best
            Assert.Contains("text Message: Are you enjoying the game?", h.Run("wait 3", "show"));
            // ReviewCount is already 1 while the first review question is on screen.
            Assert.Equal(1, Harness.SaveData.ReviewCount);
            h.Run("click BtnYes", "wait 1");
            Assert.Contains("text Message: Would you write a review in the store?", h.Run("show"));
            h.Run("click BtnYes", "wait 1");
            // Only the URL prefix is checked. The app id that follows is not part of the
            // assertion.
            Assert.Contains(h.Lines, l => l.StartsWith("url: https://play.google.com/store/apps/details?id="));
            Assert.True(Harness.SaveData.ReviewFlag);
            // The request flag is cleared once the popup chain has been handled.
            Assert.False(GlobalData.CallReviewPopup);
        }
    }

    [Fact]
    public void BackKeyClosesOptionsAndStoreThenGoesToTitle()
    {
        using (var h = Menu())
        {
            WaitMenu(h);
            h.Run("click OptionButton", "wait 1", "key back", "wait 1");
            var screen = h.Run("show");
            Assert.DoesNotContain("button OptionBack", screen);
            Assert.Contains("button StartButton", screen);
            // Back in the menu's main phase: the interstitial loaded on entry is shown now.
            Assert.Contains("ad: interstitial shown", h.Lines);

            // The back key closes the store popup too and returns to the main menu.
            h.Run("click StoreButton", "wait 1", "key back", "wait 1");
            screen = h.Run("show");
            Assert.DoesNotContain("button StoreNo", screen);
            Assert.Contains("button StartButton", screen);

            // From the main phase, back leaves the menu: Title loads and Menu is unloaded.
            h.Run("key back");
            Assert.True(h.WaitFor("scene loaded: Title"));
            Assert.Contains("scene unloaded: Menu", h.Lines);
        }
    }
}
