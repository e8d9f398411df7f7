/*
 * Runs the game end to end through the text host: the opening from logo to tutorial, back to the
 * title and into free play. It also checks that a bad command does not stop the loop.
 */
using System;
using System.IO;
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

    [Fact]
    public void AMistypedCommandIsReportedAndPlayGoesOn()
    {
        TextWriter stdout = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        // The malformed click must not stop later commands. Its error line begins with the command
        // text.
        Console.SetIn(new StringReader("run\nclick 10-10\nrun 60\nlook\n"));
        Program.Main(new string[0]);
        Console.SetOut(stdout);
        Assert.Contains("click 10-10: ", output.ToString());
        Assert.Contains("title: logo", output.ToString());
    }
}
