// The scenes a developer opens directly (AdTest, FadeTest, TestModel, DebugMenu), driven with the
// player's commands. The SaveTest scene's round trip is in SaveTests.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using QuavoNor;
using StandInAds;
using Xunit;

/// <summary>
/// Loads one developer scene per test into a Harness and drives it with the player's command
/// strings. It then inspects either the harness output lines or live Unity objects. The ad tests
/// read the "ad: " lines and the buttons drawn in the last GUI pass. The fade, model and debug-menu
/// tests look up components by name or type after a short wait, so the scene has started first.
/// Swipe builds the touch sequence the DebugMenu test sends.
/// </summary>
public class TestSceneTests
{
    [Fact]
    public void AdTest_EachButtonReachesItsAd()
    {
        using (var h = new Harness("AdTest"))
        {
            // The gui command presses an immediate-mode button by its label; labels with spaces
            // are quoted. The waits give each ad time to show before the next press.
            var lines = h.Run(
                "gui Banner", "wait 1",
                "gui Interstitial", "wait 1",
                "gui \"Admob Video\"", "wait 2",
                "gui \"AppLovin Video\"", "wait 2",
                "gui \"UnityAds Video\"", "wait 0.5");
            // Keeping only ad lines makes the order check ignore other output; the expected list
            // has one ad per button, in press order.
            var ads = lines.Where(l => l.StartsWith("ad: ")).ToList();
            Assert.Equal(new[] { "ad: banner shown", "ad: interstitial shown", "ad: rewarded video shown",
                "ad: applovin video shown", "ad: unity ads video shown" }, ads);
        }
    }

    [Fact]
    public void AdTest_FailedLoadEndsTheLoadingLabel()
    {
        using (var h = new Harness("AdTest"))
        {
            // Set before the presses so both video loads fail.
            AdNetwork.LoadsFail = true;
            h.Run("gui \"Admob Video\"", "gui \"AppLovin Video\"", "wait 0.1");
            // Right after the presses, both buttons show the loading label in place of their
            // names.
            Assert.Contains("Loading...", GUI.LastPassButtons);
            Assert.DoesNotContain("Admob Video", GUI.LastPassButtons);
            Assert.DoesNotContain("AppLovin Video", GUI.LastPassButtons);

            // Within three seconds both labels return. A failed load ends the loading state this
            // way: the manager reports a reward video timeout, and no ad line is ever written.
            Assert.True(h.WaitUntil(() => GUI.LastPassButtons.Contains("Admob Video")
                && GUI.LastPassButtons.Contains("AppLovin Video"), 3f));
            Assert.True(QuavoNor.AdManager.Instance.IsTimeOutRewardBasedVideo());
            Assert.DoesNotContain(h.Lines, l => l.StartsWith("ad: "));
        }
    }

    [Fact]
    public void FadeTest_ClickFadesInSwapsTheColourFadesOutAndBlocksRaycastsAgain()
    {
        using (var h = new Harness("FadeTest"))
        {
            // A short wait lets the scene start before its objects are looked up.
            h.Run("wait 0.1");
            var image = GameObject.Find("Image").GetComponent<Image>();
            var group = UnityEngine.Object.FindObjectOfType<CanvasGroup>();
            var fadeUI = UnityEngine.Object.FindObjectOfType<FadeUI>();
            Assert.Equal(Color.white, image.color);
            Assert.Equal(0f, fadeUI.Range);

            h.Run("click FadeButton");
            // While the fade runs, the group stops blocking raycasts. Half a second in, the button
            // is no longer clickable and the harness reports it missing.
            Assert.False(group.blocksRaycasts);
            Assert.Contains("nothing clickable named FadeButton", h.Run("wait 0.5", "click FadeButton"));
            // Half a second into the fade, Range is part way, between 0.3 and 0.8.
            Assert.InRange(fadeUI.Range, 0.3f, 0.8f);

            // Covered: the colour swaps, then the fade goes back out.
            Assert.True(h.WaitUntil(() => image.color == Color.red, 1f));
            Assert.Equal(1f, fadeUI.Range);
            Assert.False(group.blocksRaycasts);

            // Once the fade out is back at 0, raycasts are blocked again and the red colour stays.
            Assert.True(h.WaitUntil(() => group.blocksRaycasts, 1.2f));
            Assert.Equal(0f, fadeUI.Range);
            Assert.Equal(Color.red, image.color);
        }
    }

    [Fact]
    public void TestModel_AddAndSubPlaceZombiesOnTheGridAndCount()
    {
        using (var h = new Harness("TestModel"))
        {
            // The wait lets the opening transition finish, which is checked next, before any
            // clicks.
            h.Run("wait 0.6");
            Assert.False(Main.Instance.Transition.IsFade);
            var count = GameObject.Find("CountText").GetComponent<Text>();

            // Nine adds give a count of 9. Zombie 000 lands at grid (0,1) and zombie 008 at (0,2):
            // same x, with z exactly one GridSize apart.
            for (int i = 0; i < 9; i++) h.Run("click AddNormal");
            Assert.Equal("9", count.text);
            var first = GameObject.Find("NormalZombie(000)").GetComponent<EnemyBase>();
            var ninth = GameObject.Find("NormalZombie(008)").GetComponent<EnemyBase>();
            Assert.Equal((0, 1), (first.gridX, first.gridZ));
            Assert.Equal((0, 2), (ninth.gridX, ninth.gridZ));
            Assert.Equal(ninth.transform.localPosition.x, first.transform.localPosition.x);
            Assert.Equal(GameConfig.GridSize, ninth.transform.localPosition.z - first.transform.localPosition.z, 3);

            // SubNormal takes away the latest zombie. The count drops to 8 and the ninth object is
            // deactivated rather than gone, while the first stays active.
            h.Run("click SubNormal");
            Assert.Equal("8", count.text);
            Assert.False(ninth.gameObject.activeSelf);
            Assert.True(first.gameObject.activeSelf);
        }
    }

    [Fact]
    public void DebugMenu_TopSwipeOpensItemsSetSpeedAndPauseCloseHides()
    {
        using (var h = new Harness("DebugMenu"))
        {
            h.Run("wait 0.1");
            var menu = DebugMenu.Instance;
            Assert.False(menu.IsOpen());

            // A swipe lower on the screen, or leftward, does not open it.
            h.Run(Swipe(600, 40, 40));
            h.Run(Swipe(1100, 440, -40));
            Assert.False(menu.IsOpen());

            // Only the rightward swipe along row 1100 opens the menu; "show" is appended so the
            // dump is taken in the same run.
            var shown = h.Run(Swipe(1100, 40, 40).Concat(new[] { "show" }).ToArray());
            Assert.True(menu.IsOpen());
            Assert.Contains(shown, l => l.EndsWith("ItemName: Build: local build"));
            Assert.Contains("text SliderText: x1.0", shown);
            Assert.Contains("text ToggleText: OFF", shown);

            // A slider value of 20 gives GameSpeed 2.0, shown as x2.0.
            h.Run("slide ItemSlider 20");
            Assert.Equal(2.0f, GlobalData.GameSpeed, 3);
            // Turning on pause makes Util.DeltaTime 0.
            h.Run("click ItemToggle");
            Assert.True(GlobalData.Pause);
            Assert.Equal(0f, Util.DeltaTime);
            Assert.Contains("text SliderText: x2.0", h.Run("show"));

            // Closing hides the menu but keeps pause and speed as set.
            h.Run("click CloseButton");
            Assert.False(menu.IsOpen());
            Assert.True(GlobalData.Pause);
            Assert.Equal(2.0f, GlobalData.GameSpeed, 3);
        }
    }

    /// <summary>touch, ten drags stepping x by dx along screen row y, release.</summary>
    static string[] Swipe(int y, int x0, int dx)
    {
        // For Swipe(1100, 40, 40): touch at 40 1100, then drags at x 80, 120, up to 440 on the
        // same row, then release.
        var c = new List<string> { "touch " + x0 + " " + y };
        for (int i = 1; i <= 10; i++) c.Add("drag " + (x0 + i * dx) + " " + y);
        c.Add("release");
        return c.ToArray();
    }
}
