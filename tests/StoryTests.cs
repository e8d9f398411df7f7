/*
 * Runs the whole game with seed 5 through its story: the tutorial, queued narration, the Weird
 * Folk, resident organising and the three endings. It also covers the restart and quit keys, view
 * drag, window size and the title's help icon. With cheats on, arrow-key commands reach late
 * states without hundreds of turns.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoryTests
{
    static Image Icon { get { return GameObject.Find("helpIcon").GetComponent<Image>(); } }

    [Fact]
    public void TutorialTeachesDragBuyWaitAndSellThenFreePlay()
    {
        Play.Start(5);
        Assert.Contains("tutorial: black", Play.Do("run 400", "click", "run 200", "look"));
        // The cube lines up with 5-5 in z first; x is checked once the building prompt shows.
        Assert.Equal(Play.Block("5-5").transform.position.z, GameObject.Find("cube(Clone)").transform.position.z, 2);
        Assert.Contains("help: Click and drag to rotate view", Play.Do("run 1300", "look"));
        Assert.Equal("iconMouseDown", Icon.sprite.name);
        float angle = Play.Main.cameraCode.angle;
        Assert.Contains("tutorial: agentPlaying", Play.Do("move 640 360", "drag 300", "run 10", "look"));
        // A 300-pixel drag turns the camera angle by −30 and moves the tutorial on.
        Assert.Equal(angle - 30f, Play.Main.cameraCode.angle, 2);
        Assert.Contains("help: Click on the building to buy it", Play.Do("run 400", "look"));
        Assert.Equal("iconBuilding", Icon.sprite.name);
        // Other blocks stay disabled during the tutorial and are enabled once it ends.
        Assert.False(Play.Block("0-0").enabled);
        Vector3 cube = GameObject.Find("cube(Clone)").transform.position;
        Assert.Equal(Play.Block("5-5").transform.position.x, cube.x, 2);
        Assert.Contains("help: Click to wait", Play.Do("click 5-5", "run 400", "look"));
        Assert.True(Play.Block("5-5").owned);
        Assert.Contains("help: Click on the building to sell it", Play.Do("wait", "run 400", "look"));
        Assert.Contains("profit: ", Play.Do("click 5-5", "run 60", "look"));
        Assert.False(Play.Block("5-5").owned);
        Assert.Contains("title: - | tutorial: - |", Play.Do("run 400", "look"));
        Assert.False(Play.Main.TUTORIAL);
        Assert.True(Play.Block("0-0").enabled);
    }

    [Fact]
    public void NarrationTypesVoicesAndQueuesLinesWhileAVoicePlays()
    {
        Play.FreePlay(5);
        AudioSource voice = GameObject.Find("voiceAudio").GetComponent<AudioSource>();
        // Forty frames type the line up to "Nova A". \r is removed so the check holds on any
        // platform.
        Assert.Contains("text: For its dwellers, Nova A\n", Play.Do("run 40", "look").Replace("\r", ""));
        Assert.True(voice.isPlaying);
        Assert.Equal("intro0", voice.clip.name);
        // The next line waits while intro0 plays, then shows in full as story intro1.
        string queued = Play.Do("wait", "run 61", "look");
        Assert.Contains("story: intro1", queued);
        Assert.Contains("text: For its dwellers, Nova Alea was a mixture of shelters, connections, memories, longings.", queued);
        Assert.Contains("text: For its masters, the city", Play.Do("run 150", "look"));
        Assert.Equal("intro1", voice.clip.name);
        Assert.Equal(2, Play.Main.turns);
    }

    [Fact]
    public void WeirdFolkSettleOnAPoorBlockAreBoughtSoldAndComeBack()
    {
        Play.FreePlay(5);
        // With seed 5, 27 turns bring a spark to a block of prestige 3 or less, marked * on the
        // board.
        for (int i = 0; i < 27; i++) Play.Do("wait", "run 200");
        Block spark = Play.Main.sparkBlock;
        Assert.NotNull(spark);
        Assert.True(spark.prestige <= 3f);
        Assert.Contains("*", Play.Do("look"));
        Play.Do("click " + spark.name, "run 70");
        // Buying it makes the block cool, removes the spark and adds blendShape, marked W.
        Assert.True(spark.cool);
        Assert.Null(Play.Main.sparkBlock);
        Assert.Null(GameObject.Find("spark(Clone)"));
        Assert.NotNull(spark.building.GetComponent<blendShape>());
        Assert.Contains("W", Play.Do("look"));
        Assert.Contains("The masters began to nurture the Weird Folk", Play.Do("run 200", "look"));
        // Selling it back ends the cool state. A new spark block appears within eight turns.
        Assert.Contains("displaced by the revitalization", Play.Do("wait", "run 200", "click " + spark.name, "run 200", "look"));
        Assert.False(spark.cool);
        Assert.Null(spark.building.GetComponent<blendShape>());
        for (int i = 0; i < 8; i++) Play.Do("wait", "run 70");
        Assert.NotNull(Play.Main.sparkBlock);
    }

    static void Turns(int n)
    {
        for (int i = 0; i < n; i++) Play.Do("wait", "run 200");
    }

    [Fact]
    public void ResidentsOrganiseLockRentControlAndShelterBlocks()
    {
        Play.FreePlay(5, true);
        Turns(26);
        Play.Do("key UpArrow 50");
        Turns(3);
        Assert.True(Play.Main.conflictBar.GetComponent<Image>().enabled);
        Assert.Equal(10f, Play.Main.conflict);
        Assert.Contains("forced them to slow down", Play.Do("click 0-3", "run 250", "look"));
        Block locked = Play.Block("0-3");
        Assert.True(locked.antiSpeculationTurns > 0);
        // 0-3 is locked for anti-speculation turns, so a sell click keeps it owned.
        Assert.Contains("The masters had to wait before selling their assets.", Play.Do("click 0-3", "run 60", "look"));
        Assert.True(locked.owned);
        Play.Do("key UpArrow 40");
        Turns(6);
        Block rent = Play.Block("5-8");
        Assert.Equal(6f, rent.rentControlPrice);
        Assert.True(rent.price <= rent.rentControlPrice);
        Assert.Equal(12.5f, Play.Main.conflict);
        // findBlockBelow refreshes hotSpotDistance to the plain distance from the hot spot.
        Play.Main.findBlockBelow(6f, true);
        Assert.Equal(Vector3.Distance(Play.Main.hotSpot.transform.position, rent.transform.position), rent.hotSpotDistance, 3);
        Assert.Contains("Price-controlled properties", Play.Do("click 5-8", "run 250", "look"));
        Play.Do("key UpArrow 30");
        Turns(6);
        Block shelter = Play.Block("3-3");
        Assert.True(shelter.publicHousing);
        Assert.True(Play.Main.conflict > 12.5f + 3.5f);
        Assert.Contains("Collective blocks belonged to the occupants", Play.Do("move 640 700", "drag 300", "click 3-3", "run 250", "look"));
        Assert.False(shelter.owned);
        // Removing the base size leaves unequal x and y offsets, so the marker is scaled unevenly.
        Vector3 wobble = shelter.protectedHousing.transform.localScale - new Vector3(1.2f, shelter.renderer.bounds.size.y + 0.1f, 0f);
        Assert.NotEqual(wobble.x, wobble.y, 3);
    }

    [Fact]
    public void CashAtTheTopLiftsTheCubeThenRestartsAtTheTitle()
    {
        Play.FreePlay(5, true);
        Assert.Contains("tutorial: center | story: win0", Play.Do("key UpArrow 140", "run 5", "look"));
        Assert.Contains("text: And that's how Nova Alea became what it is now: a city against its inhabitants.", Play.Do("run 150", "look"));
        Assert.Contains("text: A place made and unmade by money", Play.Do("run 200", "look"));
        Play.Do("run 600");
        // The cube has risen above 30. Later the game is back at the title with cash 20 and no
        // tutorial.
        Assert.True(GameObject.Find("cube(Clone)").transform.position.y > 30f);
        string restarted = Play.Do("run 600", "look");
        Assert.Contains("title: title | tutorial: - | story: intro0", restarted);
        Assert.Contains("cash: 20 |", restarted);
        Assert.False(Play.Main.TUTORIAL);
    }

    [Fact]
    public void ConflictAtTheTopJoinsCollectiveBlocksUnderTheEndSkyThenRestarts()
    {
        Play.FreePlay(5, true);
        // The conflict ending later shows C cells and a trail of more than ten points.
        Assert.Contains("story: lose0", Play.Do("key RightArrow 100", "run 5", "look"));
        Assert.Contains("text: And that's how Nova Alea became what it is now: a city of the people", Play.Do("run 300", "look"));
        Assert.Equal("loseConflict", Play.Main.tutorialString);
        Assert.NotNull(Play.Main.endSky);
        Assert.Contains("C", Play.Do("run 300", "look").Substring(100));
        Assert.True(GameObject.Find("trail(Clone)").GetComponent<LineRenderer>().positionCount > 10);
        Assert.Contains("title: title", Play.Do("run 1300", "look"));
    }

    [Fact]
    public void BankruptcyNarratesThenRestarts()
    {
        Play.FreePlay(5, true);
        Assert.Contains("tutorial: noCashShrink | story: noCash1", Play.Do("key DownArrow 10", "run 5", "look"));
        Assert.Contains("text: Many inept masters squandered their wealth", Play.Do("run 100", "look"));
        Assert.Contains("title: title", Play.Do("run 600", "look"));
    }

    [Fact]
    public void KeysToggleFpsRestartQuitAndIdleExhibitionRestarts()
    {
        Play.Start(5, false, true);
        Assert.Contains("fps: ", Play.Do("run 10", "key F", "run 30", "look"));
        Assert.DoesNotContain("fps: ", Play.Do("key F", "look"));
        main first = Play.Main;
        // In exhibition mode an idle game restarts by itself, after 3500 frames but by 3700,
        // giving a new main.
        Play.Do("run 3500");
        Assert.Same(first, Play.Main);
        Play.Do("run 200");
        Assert.NotSame(first, Play.Main);
        main second = Play.Main;
        Play.Do("key R");
        Assert.NotSame(second, Play.Main);
        // Escape sets Application.quitRequested, which ends the loop in Program.Main.
        Play.Do("key escape");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void DragTurnsTheViewAndWindowSizeSetsFontAndZoom()
    {
        Play.FreePlay(5);
        Camera cam = Camera.main;
        Vector3 before = cam.transform.position;
        Play.Do("move 600 300", "drag 200");
        Assert.Equal(25f, Play.Main.cameraCode.angle, 2);
        Assert.True(Vector3.Distance(before, cam.transform.position) > 5f);
        Assert.Equal(32, Play.Main.storyText.fontSize);
        // An 800 by 800 window gives font size 20 and orthographic size 12 after four frames,
        // against 32 at the start.
        Play.Do("resize 800 800", "run 4");
        Assert.Equal(20, Play.Main.storyText.fontSize);
        Assert.Equal(12f, cam.orthographicSize, 2);
    }

    [Fact]
    public void HelpIconAlternatesTheMouseAtTheTitleAndHidesOnClick()
    {
        Play.Start(5);
        Play.Do("run 600");
        Assert.True(Icon.enabled);
        Assert.Equal("iconMouseUp", Icon.sprite.name);
        // The icon switches from mouse up to mouse down within 30 frames, and a click hides it.
        Play.Do("run 30");
        Assert.Equal("iconMouseDown", Icon.sprite.name);
        Play.Do("click");
        Assert.False(Icon.enabled);
    }
}
