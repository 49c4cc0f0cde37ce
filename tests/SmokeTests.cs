using Xunit;

public class SmokeTests
{
    [Fact]
    public void BootsToHome()
    {
        using (var run = GameRun.AtHome())
        {
            Assert.Contains("> Play", run.Run("screen"));
        }
    }
}
