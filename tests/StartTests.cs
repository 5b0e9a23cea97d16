// The start: the player loads the first scene, and the Logo brings in the resident scene.
using Xunit;

public class StartTests
{
    [Fact]
    public void LogoLoadsWithTheResidentScene()
    {
        using (var h = new Harness("Logo"))
        {
            h.Run("wait 0.1");
            Assert.Contains("scene loaded: Logo", h.Lines);
            Assert.Contains("scene loaded: Main", h.Lines);
            Assert.Contains(h.Run("show"), l => l.StartsWith("scenes: ") && l.Contains("Logo") && l.Contains("Main"));
        }
    }
}
