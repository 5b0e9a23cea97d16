// The start and the Logo and Title jobs, played through the player: the first scene with the
// resident scene beside it, the logo (sound, fade, its time, a touch skips it), the tap to start,
// the share button, and the back key's quit popup. (English texts: MenuTests, StoreTests.)
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class TitleTests
{
    static float FadeRange { get { return Object.FindObjectOfType<FadeImage>().Range; } }

    [Fact]
    public void LogoLoadsWithTheResidentSceneFadesAndGoesToTitleAfterItsTimeWhereTheTapLoadsMenu()
    {
        using (var h = new Harness("Logo"))
        {
            Assert.Contains("sound: sys_ci", h.Run("wait 0.25"));
            Assert.Contains("scene loaded: Logo", h.Lines);
            Assert.Contains("scene loaded: Main", h.Lines);
            Assert.Contains(h.Run("show"), l => l.StartsWith("scenes: ") && l.Contains("Logo") && l.Contains("Main"));
            Assert.InRange(FadeRange, 0.1f, 0.9f);                // the fade is uncovering the logo
            h.Run("wait 3.5");                                    // fade 0.5 + min 1 + wait 2, then fade 0.5
            Assert.DoesNotContain("scene loaded: Title", h.Lines);
            Assert.True(FadeRange > 0f);                          // covering again before the change
            Assert.True(h.WaitFor("scene loaded: Title", 0.5f));
            Assert.Contains("scene unloaded: Logo", h.Lines);

            Assert.Contains("sound: title_tap", h.Run("wait 1", "click TapStartButton"));
            Assert.True(h.WaitFor("scene loaded: Menu", 3f));
        }
    }

    [Fact]
    public void TouchSkipsTheLogoTime()
    {
        using (var h = new Harness("Logo"))
        {
            h.Run("wait 2", "touch 320 568", "release");
            Assert.True(h.WaitFor("scene loaded: Title", 1.2f)); // 3.2 s, not 4
        }
    }

    [Fact]
    public void ShareButtonWritesAPngAndSharesIt()
    {
        using (var h = new Harness("Title"))
        {
            h.Run("wait 1", "click ShareButton");
            Assert.True(h.WaitUntil(() => h.Lines.Any(l => l.StartsWith("share: "))));
            string path = h.Lines.First(l => l.StartsWith("share: ")).Substring(7);
            byte[] png = File.ReadAllBytes(path);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, png.Take(8).ToArray());
            Assert.Equal("IHDR", System.Text.Encoding.ASCII.GetString(png, 12, 4));
            // The capture keeps its texture for the caller.
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<QuavoNor.ScreenCapture>().GetTexture());
        }
    }

    [Fact]
    public void BackKeyAsksToQuitNoReturnsYesQuits()
    {
        using (var h = new Harness("Title"))
        {
            var screen = h.Run("wait 1", "key back", "wait 0.5", "show");
            Assert.Contains("text Message: ゲームを終了しますか？", screen);
            Assert.Contains("button BtnNo", screen);
            Assert.DoesNotContain("button ShareButton", screen);

            // The window stays until its Out animation ends; the animator's callback then hides it.
            Assert.Contains("text Message: ゲームを終了しますか？", h.Run("click BtnNo", "show"));
            screen = h.Run("wait 0.5", "show");
            Assert.DoesNotContain(screen, l => l.StartsWith("text Message"));
            Assert.Contains("button ShareButton", screen);
            Assert.Contains("button TapStartButton", screen);
            Assert.Contains("image TitleImage: TitleLogo_Japanese", screen);

            Assert.Contains("quit", h.Run("key back", "wait 0.5", "click BtnYes", "wait 1"));
        }
    }
}
