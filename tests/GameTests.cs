using Xunit;

public class GameTests
{
    [Fact]
    public void OpeningShowsLogoTitleThenClickStartsTutorial()
    {
        Play.Start();
        Assert.Contains("title: logo", Play.Do("run 60", "look"));
        Assert.Contains("title: title", Play.Do("run 200", "look"));
        Assert.Contains("help: Click", Play.Do("run 400", "look"));
        Assert.Contains("tutorial: black", Play.Do("click", "run 100", "look"));
        Assert.Contains("title: title", Play.Do("key R", "run 200", "look"));
        Assert.Contains("title: - | tutorial: - |", Play.Do("click", "run 120", "look"));
    }
}
