// The store window in the Menu: the no-ads purchase (unpaid by the billing stand-in, or paid by a
// test's own call to it) and the restore on iOS.
using System.Linq;
using UnityEngine.Purchasing;
using QuavoNor;
using Xunit;

/// <summary>
/// Opens the Menu scene in a Harness with English texts, enters the store, and checks three things:
/// the screen dump, the save data's no-ads flag and the coin count. It covers a declined buy, an
/// empty restore on iPhone and a paid buy. Each test gets its own Harness from OpenStore and
/// disposes it when its using block ends. The paid path needs StandInStore.NextPurchaseSucceeds set
/// before StoreYes is clicked.
/// </summary>
public class StoreTests
{
    /// <summary>
    /// Extra options go after the English language pair, so a test can add a platform switch; the
    /// caller owns and disposes the returned harness.
    /// </summary>
    static Harness OpenStore(params string[] options)
    {
        var h = new Harness("Menu", null, new[] { "--language", "English" }.Concat(options).ToArray());
        // By the time this returns, the store window is already showing.
        h.Run("wait 2", "click StoreButton", "wait 1");
        return h;
    }

    [Fact]
    public void UnpaidBuyShowsBuyErrorWithItsCode()
    {
        using (var h = OpenStore())
        {
            var screen = h.Run("show");
            Assert.Contains("text StoreInfo: Remove the ads.\\nYou get 300 coins now,\\nand 50 coins every day you log in.", screen);
            Assert.Contains("text PriceText: $0.99", screen);
            Assert.Contains("button StoreYes", screen);
            Assert.Contains("button StoreNo", screen);
            Assert.DoesNotContain("button StoreRestore", screen);   // Android: no restore

            h.Run("click StoreYes", "wait 1");
            Assert.Contains("text Message: The purchase failed.\\n(Error 115)", h.Run("show"));   // PaymentDeclined
            h.Run("click BtnOk", "wait 1");
            Assert.Contains("button StoreYes", h.Run("show"));
            Assert.False(Singleton<SaveSystem>.Instance.GetData_NoAd());
            // The declined buy leaves the balance at 100, the same value the other store tests
            // start from.
            Assert.Equal(100, Harness.SaveData.Coin);
        }
    }

    [Fact]
    public void RestoreOnIPhoneFindsNothing()
    {
        // The appended platform option is what makes the restore button appear, unlike the default
        // run.
        using (var h = OpenStore("--platform", "IPhonePlayer"))
        {
            h.Run("click StoreRestore", "wait 1");
            Assert.Contains("text Message: There is no purchase to restore.", h.Run("show"));
            Assert.False(Singleton<SaveSystem>.Instance.GetData_NoAd());
            Assert.Equal(100, Harness.SaveData.Coin);
        }
    }

    [Fact]
    public void PaidPurchaseShowsSoldOutAndGivesTheBonusCoins()
    {
        using (var h = OpenStore())
        {
            // Set before StoreYes is clicked, so the purchase that click starts is reported as
            // successful.
            StandInStore.NextPurchaseSucceeds = true;   // the test's own call: this purchase succeeds
            h.Run("click StoreYes", "wait 1");
            Assert.Contains("text Message: Thank you for your purchase!\\nYou got 300 coins.", h.Run("show"));
            Assert.DoesNotContain("sound: sys_error", h.Lines);   // the success popup is no error window
            h.Run("click BtnOk", "wait 1");
            var screen = h.Run("show");
            Assert.Contains("text StoreInfo: The ads are removed.\\nYou get 50 coins every day you log in.", screen);
            Assert.Contains("button StoreBack", screen);
            // In the bought state only the back button remains; neither choice nor the price is
            // listed.
            Assert.DoesNotContain(screen, l => l.StartsWith("button StoreYes") || l.StartsWith("button StoreNo"));
            Assert.DoesNotContain(screen, l => l.StartsWith("text PriceText"));
            Assert.True(Singleton<SaveSystem>.Instance.GetData_NoAd());
            // 100 starting coins plus the 300-coin bonus named in the message give 400.
            Assert.Equal(400, Harness.SaveData.Coin);
            // The file check shows the result was written to the harness's data directory.
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(h.DataDir, "system.sav")));
        }
    }
}
