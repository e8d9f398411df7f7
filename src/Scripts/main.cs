/*
 * Runs a grid-based property trading game, including its title sequence, tutorial and three ending
 * cutscenes. Awake wires up scene objects, story lines and voice clips. Start builds the plane, a
 * ROWS by COLS grid of blocks named "col-row", the moving hot-spot agent and the cash cube. Update
 * acts as a per-frame state machine: the TITLE steps come first, then the tutorialString steps,
 * then hover raycasts, buy and sell on mouse release, the turn countdown, UI bars and the end
 * checks. A buy, sell or wait sets turnCounter to TURN_FRAMES. While it counts down, moveAgent
 * pushes block prestige through updatePrestige and calculatePrice. When it reaches zero, turn()
 * revalues assets, unlocks conflict mechanics and calls narration, which removes each line it
 * shows from story, so story.Contains also means "not yet told".
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// Every grid method finds blocks by the name "col-row" that Start assigns, so renaming blocks
/// breaks turn, moveAgent, findBlockBelow, createSpark and getNeighbors together.
/// </summary>
public class main : MonoBehaviour
{
    #region fields
    public GameObject planePrefab;
    public Block blockPrefab;
    public Spark sparkPrefab;
    public Coin coinPrefab;
    public SparkPixel pixelPrefab;
    public GameObject laserPrefab;
    public Agent agentPrefab;
    public GameObject trailPrefab;
    public float screenWidth;
    public float screenHeight;
    public Camera cameraComponent;
    public CameraController cameraCode;
    /// <summary>
    /// Copied from G in Awake; row indexes run 0..ROWS-1 and column indexes 0..COLS-1 throughout
    /// the grid loops.
    /// </summary>
    public int ROWS;
    public int COLS;
    public float blockSize;
    public float blockDistance;
    int targetRow;
    int targetCol;
    GameObject camera;
    public Spark spark;
    /// <summary>
    /// Set to 4 when a cool block is sold and decremented at each turn end; conflictTurn spawns a
    /// new spark only once it is zero or below, so a resale delays the next spark by four turns.
    /// </summary>
    public int weirdRespawn;
    GameObject cube;
    public GameObject cubePrefab;
    GameObject cashCube;
    Component cubeHalo;

    float cubeHeight;
    float cubeRotation;
    Vector3 cubePosition;
    public GameObject plane;
    /// <summary>
    /// Set to 10 in Start; the cube's resting height, raised by half its face diagonal so that
    /// larger cubes still hover clear of the buildings.
    /// </summary>
    public float CUBE_HEIGHT;

    public Agent hotSpot;

    int inputCount;
    public bool EXHIBITION_MODE;
    public bool CHEATS;

    /// <summary>
    /// Time.time of the last horizontal mouse movement or click; in EXHIBITION_MODE the scene
    /// reloads once RESTART_TIME seconds pass without input.
    /// </summary>
    public float noInput;

    public bool TUTORIAL;
    public bool CUTSCENE;
    public string TITLE;
    public GameObject permaVars;

    /// <summary>
    /// Frames left in the current turn. Buy, sell and wait set it to TURN_FRAMES; above zero it
    /// freezes the cube size, suppresses hover highlights and makes the cube follow lastActedBlock.
    /// </summary>
    public int turnCounter;
    /// <summary>
    /// Count of finished turns, incremented when turnCounter reaches zero; conflictTurn uses turns
    /// % 3 to rotate between rent control, collective blocks and sparks.
    /// </summary>
    public int turns;
    int INPUT_DELAY = 10;
    public float RESTART_TIME = 60f;
    /// <summary>
    /// When false, blocks can be traded while the agent is moving and the preview bars update
    /// during turns as well.
    /// </summary>
    bool TURN_BASED = true;
    /// <summary>
    /// With the 60 fps target set in Awake, one turn lasts about a second, and moveAgent runs once
    /// per frame of it.
    /// </summary>
    int TURN_FRAMES = 60;
    public float SELECTION_HEIGHT = 10f;
    /// <summary>
    /// Set in Start to the plane's extent; MARGIN_BOTTOM and MARGIN_TOP bound x, while MARGIN_LEFT
    /// and MARGIN_RIGHT bound z, as moveAgent checks them.
    /// </summary>
    float MARGIN_TOP;
    float MARGIN_BOTTOM;
    float MARGIN_LEFT;
    float MARGIN_RIGHT;
    /// <summary>
    /// In moveAgent, an agent within MARGIN_DISTANCE of an edge turns away by up to MARGIN_STEERING
    /// degrees per frame.
    /// </summary>
    float MARGIN_STEERING = 1f;
    float MARGIN_DISTANCE = 2f;
    /// <summary>
    /// Lower bound of calculatePrice; any prestige below 2.1 × √3 ≈ 3.64 prices at exactly 3 while
    /// the divider is 2.1.
    /// </summary>
    float BASE_PRICE = 3f;
    /// <summary>
    /// Start draws initial prestige from [MIN_PRESTIGE, MAX_PRESTIGE × 0.8), that is [1, 7.2), and
    /// a burst resets a block to MIN_PRESTIGE.
    /// </summary>
    float MIN_PRESTIGE = 1f;
    float MAX_PRESTIGE = 9f;
    /// <summary>
    /// Wealth thresholds computed in Awake from START_CASH and MAX_CASH; turn() compares cash plus
    /// assetsValue against them to unlock each conflict mechanic.
    /// </summary>
    float START_CASH;
    float CONFLICT_T;
    float RENT_CONTROL_T;
    float PUBLIC_T;
    float SPECULATION_T;
    /// <summary>
    /// Amounts added to conflict each time rent control or a collective block is imposed in
    /// conflictTurn.
    /// </summary>
    float CONFLICT_RENT = 2.5f;
    float CONFLICT_PUBLIC = 3.5f;
    /// <summary>
    /// Lock length minus one given to newly bought blocks once speculation is on; turn() raises it
    /// to 2 and then 3 as wealth passes the rent and public thresholds.
    /// </summary>
    int antiSpeculationTurns;
    /// <summary>
    /// Both the price cap applied to rent-controlled blocks and the price below which
    /// findBlockBelow picks targets for rent control and collective ownership.
    /// </summary>
    float RENT_CONTROL_PRICE;
    /// <summary>
    /// Price is (prestige / PRESTIGE_DIVIDER) ^ PRICE_EXP; for example prestige 9 gives (9 / 2.1)²
    /// ≈ 18.4. The win cutscene halves the divider, which multiplies every price by four.
    /// </summary>
    public float PRESTIGE_DIVIDER;
    public float PUBLIC_MALUS = 0.5f;
    public float PRICE_EXP;
    /// <summary>
    /// Prestige above which a non-cool block bursts; cool blocks are capped at two thirds of it,
    /// about 6.67, so they cannot burst.
    /// </summary>
    float BURST_PRESTIGE = 10f;
    /// <summary>
    /// Prestige at or below which a block counts as poor for spark placement in createSpark.
    /// </summary>
    float POOR = 3f;
    /// <summary>
    /// Frames a burst block ignores influence; moveAgent counts it down once per call, and the win
    /// cutscene rewrites it each frame.
    /// </summary>
    int RECOVERY_FRAMES = 200;
    /// <summary>
    /// Coins get a random start delay below this many frames, and rising coins live this many
    /// frames less than TURN_FRAMES.
    /// </summary>
    int COIN_CLUSTER = 30;
    /// <summary>
    /// Bit mask with only the "ground" layer's bit set, built in Start.
    /// </summary>
    int groundLayer;
    /// <summary>
    /// Subtracted from cash by wait(); Awake sets it to 0.
    /// </summary>
    public float WAIT_COST;
    public float cash;
    /// <summary>
    /// Win threshold: reaching it starts the win cutscene. It is also the full-height value for the
    /// cash, assets, sell and buy bars.
    /// </summary>
    float MAX_CASH = 150f;
    /// <summary>
    /// Lose threshold: reaching it starts the conflict ending. Update clamps conflict to the range
    /// 0..MAX_CONFLICT.
    /// </summary>
    float MAX_CONFLICT = 100f;
    /// <summary>
    /// If cash plus assetsValue falls below this outside a cutscene, the no-cash ending starts.
    /// </summary>
    float MIN_WEALTH = 15f;
    /// <summary>
    /// COOL_ATTRACTION is the starting attraction of a cool block and scales the prestige it adds
    /// per frame; COOL_RANGE is the distance within which that applies.
    /// </summary>
    float COOL_ATTRACTION;
    float COOL_RANGE;
    public float VOLUME_ONE_SHOT = 1f;
    int NARRATION_WAIT;
    /// <summary>
    /// Cached √2, used to lift the cube by half its face diagonal above CUBE_HEIGHT.
    /// </summary>
    float SQRT2;

    #region ui
    public RectTransform cashBar;
    public RectTransform sellBar;
    public RectTransform buyBar;
    public GameObject hourGlass;
    public GameObject profitBox;
    public Text profitText;
    public GameObject profitLabel;
    /// <summary>
    /// Frames left in the profit popup animation: 300 on a sale, hidden for the first 50, growing
    /// for the next 25, held, then shrinking over the last 25.
    /// </summary>
    int profitBoxCounter;
    Vector2 profitBoxScale;
    int PROFITBOX_DELAY = 50;
    int PROFITBOX_TWEEN = 25;
    int PROFITBOX_FRAMES = 300;

    public RectTransform assetsBar;
    public RectTransform barBg;
    public GameObject blackScreen;
    public GameObject waitButton;
    GameObject bar;
    GameObject bar2;

    public RectTransform conflictBar;

    GameObject helpIcon;
    public Sprite iconMouseDown;
    public Sprite iconMouseUp;
    public Sprite iconTapDown;
    public Sprite iconTapUp;
    public Sprite iconBuilding;
    #endregion
    public GameObject sky;
    public GameObject endSky;
    public Renderer skyRenderer;
    public float skySize;

    /// <summary>
    /// Level raised by conflictTurn and read by the lose check; the conflict bar eases toward
    /// conflict / MAX_CONFLICT.
    /// </summary>
    public float conflict;
    /// <summary>
    /// Sum of owned block prices, recomputed by turn() and recalculateAssets. Update trims it so
    /// that cash plus assets does not exceed MAX_CASH on the stacked bar.
    /// </summary>
    float assetsValue;
    /// <summary>
    /// currentBlock is the block under the cursor this frame; pressedBlock is the one under it at
    /// mouse-down. A trade needs both to match at release.
    /// </summary>
    public Block currentBlock;
    public Block pressedBlock;

    /// <summary>
    /// coolBlock is the owned block carrying the spark's effect and raising its neighbours'
    /// prestige; sparkBlock is the unowned block where the current spark sits.
    /// </summary>
    public Block coolBlock;
    public Block sparkBlock;
    bool waitButtonRoll;

    Canvas UICanvas;
    /// <summary>
    /// Block last bought, sold or made collective; the cube glides over it during turns, and the
    /// lose cutscene chains connections from it.
    /// </summary>
    Block lastActedBlock;

    public MovieTexture titleIn;
    public MovieTexture titleOut;
    public GameObject titleObj;
    public RawImage UIVideo;

    public GameObject logo;

    /// <summary>
    /// True while hovering may show the sell or buy preview bars; cleared right after a trade and
    /// set again when the hover changes or a turn ends.
    /// </summary>
    public bool previewBlock;
    /// <summary>
    /// Running total of rounded sale profits, minus 5 for each owned block that bursts; turn()
    /// reads it for the good and bad transaction lines, and some narrations reset it.
    /// </summary>
    public float profit;
    float barWidth;

    /// <summary>
    /// cycles counts Update frames and is used for modulo timing; gameCycles advances only between
    /// turns and drives the sky's pulsing scale.
    /// </summary>
    public int cycles;
    public int gameCycles;
    /// <summary>
    /// timer is seconds since the last reset and pTimer its value last frame, so "pTimer &lt; x
    /// &amp;&amp; timer &gt;= x" fires exactly once as x is crossed.
    /// </summary>
    public float timer;
    public float pTimer;
    /// <summary>
    /// Maps a story id to its line; narration removes each line it shows, so story.Contains(id)
    /// tells whether a line is still untold.
    /// </summary>
    public Hashtable story;
    /// <summary>
    /// storyState is the next line narration will show and, through its transition chain, the step
    /// that follows; lastStoryState stops the same state from being shown twice.
    /// </summary>
    public string storyState;
    public string lastStoryState;
    public Text storyText;
    public Text helpText;
    public Text FPS;

    /// <summary>
    /// Unlock flags for the conflict mechanics, set in order by turn() as wealth grows; sparkOn is
    /// set when the "spark3" line is narrated.
    /// </summary>
    public bool conflictOn;
    public bool rentOn;
    public bool publicOn;
    public bool speculationOn;
    public bool sparkOn;

    public Vector3 planePosition;
    /// <summary>
    /// True when the cursor ray hits neither a building nor the plane; between turns the cube then
    /// shrinks toward zero.
    /// </summary>
    public bool outOfPlane;

    public AudioSource audioSource;
    public AudioSource filteredAudio;
    public AudioSource cubeAudio;
    public AudioSource voiceAudio;
    private LineRenderer laser;
    /// <summary>
    /// Total horizontal mouse movement while dragging during the tutorial's drag step; reaching 20
    /// lets the tutorial advance.
    /// </summary>
    private float learnToDrag;

    /// <summary>
    /// Current step of the tutorial and ending state machine in Update; buy, sell and wait() also
    /// advance it from "waitToBuy", "waitToSell" and "waitToWait".
    /// </summary>
    public string tutorialString;
    public bool tutorialAdvance;
    /// <summary>
    /// One entry is added for each plain narration request made while a voice clip plays outside
    /// the tutorial. Update retries narration once per entry after each clip ends, using storyState
    /// at that time rather than the stored string.
    /// </summary>
    List<string> voiceQueue;
    bool voicePlaying;
    /// <summary>
    /// Start and end values for the ending tweens, stored by name when each ending's setup frame
    /// runs and read on the following frames.
    /// </summary>
    Hashtable lerpVars;

    /// <summary>
    /// FPSdelta is a smoothed frame time and FPSsmooth a smoothed rate derived from it; FPSActive
    /// is toggled with the F key.
    /// </summary>
    float FPSdelta;
    float FPSsmooth;
    bool FPSActive;
    #endregion

    /// <summary>
    /// Picks the phrase and colour to emphasise for certain story ids and passes them to highlight;
    /// any other id returns msg unchanged.
    /// </summary>
    public string checkHighlight(string msg, string textId)
    {
        if (textId == "intro4")
        {
            msg = highlight(msg, "fortunes", G.ColorToHexAlpha(G.CASH));
        }

        if (textId == "spark3")
        {
            msg = highlight(msg, "Weird Folk", G.ColorToHexAlpha(G.SPARK));
        }

        if (textId == "conflict1")
        {
            msg = highlight(msg, "organize", G.ColorToHexAlpha(G.CONFLICT));
        }

        if (textId == "conflict4")
        {
            msg = highlight(msg, "curb", G.ColorToHexAlpha(G.CONFLICT));
        }
        
        if (textId == "clickOnRent1")
        {
            msg = highlight(msg, "Price-controlled properties", G.ColorToHexAlpha(G.CONFLICT));
        }

        if (textId == "conflict5")
        {
            msg = highlight(msg, "sheltered", G.ColorToHexAlpha(G.CONFLICT));
        }

        if (textId == "conflict3")
        {
            msg = highlight(msg, "slow down", G.ColorToHexAlpha(G.CONFLICT));
        }

        return msg;
    }

    /// <summary>
    /// Splits msg around the first occurrence of term and wraps the text before and after it in
    /// white rich-text colour tags and the term itself in col. For example "to curb prices" with
    /// term "curb" gives pre "to ", word "curb" and post " prices". If term is absent, msg comes
    /// back unchanged.
    /// </summary>
    public string highlight(string msg, string term, string col)
    {
        int i = msg.IndexOf(term);
        if (i > -1)
        {
            string pre = msg.Substring(0, i);
            string word = msg.Substring(i, term.Length);
            string post = msg.Substring(i + term.Length, msg.Length - i - term.Length);
            Debug.Log(word + " --- " + term.Length);
            msg = "<color=#" + G.ColorToHexAlpha(G.WHITE) + ">" + pre + "</color><color=#" + col + ">" + word + "</color><color=#" + G.ColorToHexAlpha(G.WHITE) + ">" + post + "</color>";
        }

        return msg;

    }

    /// <summary>
    /// Reads the handoff flags from PermaVars, finds and resets scene objects, builds the story
    /// table and voice clips, and sets the economy constants and unlock thresholds. Start depends
    /// on ROWS, COLS and blockSize being copied here first.
    /// </summary>
    void Awake()
    {
        Application.targetFrameRate = 60;


        //permaVars init
        permaVars = GameObject.Find("PermaVars");
        // TITLE and TUTORIAL arrive from PermaVars, which survives scene loads. Overwriting them
        // afterwards means any reload of "game" starts at the short "logoPause" step and skips the
        // tutorial.
        TITLE = permaVars.GetComponent<PermaVars>().TITLE;
        TUTORIAL = permaVars.GetComponent<PermaVars>().TUTORIAL;
        CUTSCENE = false;
        VOLUME_ONE_SHOT = 1f;

        permaVars.GetComponent<PermaVars>().TUTORIAL = false;
        permaVars.GetComponent<PermaVars>().TITLE = "logoPause";

        DontDestroyOnLoad(permaVars);
        FPSdelta = 0f;

        //iniit game state
        learnToDrag = 0f;
        // Starts the idle clock at scene start, so exhibition mode waits RESTART_TIME from load
        // even if no input occurs.
        noInput = Time.time;

        lerpVars = new Hashtable();

        //game
        cameraComponent = GameObject.Find("Main Camera").GetComponent<Camera>();
        cameraCode = GameObject.Find("Main Camera").GetComponent<CameraController>();

        // The camera stays locked until the title sequence ends, either in the normal game setup
        // or in the tutorial's drag step.
        cameraCode.controllable = false;

        FPS.enabled = false;

        Debug.Log("Resolution " + Screen.currentResolution.width + " " + Screen.currentResolution.height);

        audioSource = GetComponent<AudioSource>();
        filteredAudio = GameObject.Find("filteredAudio").GetComponent<AudioSource>();
        filteredAudio.GetComponent<AudioLowPassFilter>().enabled = false;
        cubeAudio = GameObject.Find("cubeAudio").GetComponent<AudioSource>();
        voiceAudio = GameObject.Find("voiceAudio").GetComponent<AudioSource>();
        voiceAudio.volume = 0.25f;

        voiceQueue = new List<string>();
        voicePlaying = false;

        // In the tutorial the cube's hum is held back until the cube first appears; Start also
        // disables it afterwards, and it is re-enabled when play begins.
        if (TUTORIAL)
        {
            cubeAudio.enabled = false;
        }
        else
        {
            cubeAudio.enabled = true;
        }

        cubeAudio.loop = true;
        cubeAudio.volume = 0.25f;
        // Cutoff 0 keeps the looping hum muffled until Update starts mapping the cube's size to
        // the cutoff.
        cubeAudio.GetComponent<AudioLowPassFilter>().cutoffFrequency = 0f;
        cubeAudio.Play();

        NARRATION_WAIT = 60;

        tutorialString = string.Empty;

        // narration walks intro0 through intro4, one line per call while no voice clip is playing,
        // and then settles on "game".
        storyState = "intro0";

        // Keys sharing a prefix (intro, spark, conflict, noCash, win, lose and so on) form the
        // chains that narration steps through; the keys also name the voice clips.
        story = new Hashtable();
        story.Add("intro0", "For its dwellers, Nova Alea was a mixture of shelters, connections, memories, longings.");
        story.Add("intro1", "For its masters, the city was a matrix of financial abstractions.");
        story.Add("intro2", "Assets appreciating and depreciating according to invisible patterns.");
        story.Add("intro3", "They acquired properties while their value was still unrealized, trying to anticipate the swarm.");
        story.Add("intro4", "As the buildings grew so did their fortunes, so long as they sold before the bubble burst.");

        story.Add("spark1", "Impossible prices drove old residents away and drained the ones who couldn't leave.");
        story.Add("spark2", "Neighborhoods that made Nova Alea unique were replaced with dull repositories of wealth.");
        story.Add("spark3", "But in the craters left by the cyclical crisis, the Weird Folk settled.");
        story.Add("spark4", "The Weird Folk brought an organic life to the shiny metal city, stimulating dormant desires.");

        story.Add("sparkBuy", "The masters began to nurture the Weird Folk to attract the animal spirits of the market.");
        story.Add("sparkSell", "Eventually the Weird Folk had to move too, displaced by the revitalization they themselves started.");

        story.Add("badTransaction0", "From high above, some masters could recognize the vectors of desire.");
        story.Add("badTransaction1", "They acquired neglected lands just before they were engulfed by the bubble.");

        story.Add("goodTransaction0", "Capital congealed into matter, accrued and evaporated over and over.");
        story.Add("goodTransaction1", "Reshaping habitats and habits, making Nova Alea unrecognizable to its own residents.");

        story.Add("conflict1", "One day all the people forced to change their lives at the speed of finance began to organize.");
        story.Add("conflict2", "At first they raised their voices together, but the masters heard only noise.");
        story.Add("conflict3", "The masters traded properties feverishly, so the people of Nova Alea forced them to slow down.");
        story.Add("conflict4", "The people gathered their power and used it to curb the swelling prices of their homes.");
        story.Add("clickOnRent1", "Price-controlled properties offered lower profit margins, spoiling the masters' game.");
        story.Add("conflict5", "Spaces were collectively acquired and sheltered from the fury of the market.");
        story.Add("clickOnPublic1", "Collective blocks belonged to the occupants and couldn't be bought or sold.");
        story.Add("clickOnPublic2", "The masters were disturbed by dents and ridges appearing on their smooth plane.");
        story.Add("clickOnSpeculation1", "The masters had to wait before selling their assets.");
        story.Add("clickOnSpeculation2", "Buying to own and not to resell immediately made the masters anxious.");

        story.Add("noCash0", "Many inept masters squandered their wealth chasing the whims of Nova Alea.");
        story.Add("noCash1", "But new ones stepped in, trying to learn from the mistakes of their predecessors.");

        story.Add("lose0", "And that's how Nova Alea became what it is now: a city of the people growing within a city of capital.");
        story.Add("lose1", "Its dwellers never managed to completely slip the chains of their masters.");
        story.Add("lose2", "But their enduring resistance prevented the city from becoming their enemy.");

        story.Add("win0", "And that's how Nova Alea became what it is now: a city against its inhabitants.");
        story.Add("win1", "A place made and unmade by money, where the delusion of wealth turned everyone into unwelcome strangers.");

        // For each story key, a clip is loaded from Resources/Sounds/<key>. A missing clip is only
        // logged, and narration then shows that line without audio.
        G.voice = new Hashtable();

        foreach (DictionaryEntry entry in story)
        {
            AudioClip clip = (AudioClip)Resources.Load("Sounds/" + entry.Key);

            if (clip != null)
            {
                G.voice.Add(entry.Key, clip);
            }
            else
            {
                Debug.Log("Failed to load " + entry.Key + " soundclip");
            }

        }

        UICanvas = GameObject.Find("Canvas").GetComponent<Canvas>();

        logo = GameObject.Find("logo");



        //ui
        cashBar = GameObject.Find("cashBar").GetComponent<RectTransform>();
        sellBar = GameObject.Find("sellBar").GetComponent<RectTransform>();
        buyBar = GameObject.Find("buyBar").GetComponent<RectTransform>();
        barBg = GameObject.Find("bar").GetComponent<RectTransform>();
        assetsBar = GameObject.Find("assetsBar").GetComponent<RectTransform>();

        profitBoxCounter = 0;

        helpIcon = GameObject.Find("helpIcon");
        hourGlass = GameObject.Find("hourglassAnimation");

        hourGlass.SetActive(false);

        profitBox = GameObject.Find("profit");
        profitBox.SetActive(false);

        profitLabel = GameObject.Find("profitLabel");

        profitLabel.SetActive(false);
        waitButton = GameObject.Find("Wait");
        bar = GameObject.Find("bar");
        blackScreen = GameObject.Find("blackScreen");

        sky = GameObject.Find("sky");
        skyRenderer = sky.GetComponent<Renderer>();

        bar2 = GameObject.Find("bar2");
        conflictBar = GameObject.Find("conflictBar").GetComponent<RectTransform>();


        // The conflict bar stays hidden until turn() starts the conflict phase and re-enables
        // these images.
        bar2.GetComponent<UnityEngine.UI.Image>().enabled = false;
        conflictBar.GetComponent<UnityEngine.UI.Image>().enabled = false;

        bar.SetActive(false);
        waitButton.GetComponent<UnityEngine.UI.Image>().enabled = false;

        helpText.enabled = false;

        conflict = 0f;
        SQRT2 = Mathf.Sqrt(2f);
        assetsValue = 0f;

        turns = 0;
        profit = 0f;

        // Starting cash; with MAX_CASH it fixes the four unlock thresholds computed below.
        START_CASH = 20f;
        cash = START_CASH;
        cycles = 0;
        gameCycles = 0;

        WAIT_COST = 0f;
        PRICE_EXP = 2f;
        COOL_ATTRACTION = 60f;
        COOL_RANGE = 4f;
        PRESTIGE_DIVIDER = 2.1f;
        RENT_CONTROL_PRICE = 6f;

        previewBlock = true;

        // The cash-relative bars start with zero scale so they grow in from nothing.
        sellBar.localScale = new Vector2(0, 0);
        buyBar.localScale = new Vector2(0, 0);
        assetsBar.localScale = new Vector2(0, 0);
        conflictBar.localScale = new Vector2(0, 0);

        blockSize = G.blockSize;
        blockDistance = G.blockDistance;

        ROWS = G.ROWS;
        COLS = G.COLS;
        weirdRespawn = 0;

        // With START_CASH 20 and MAX_CASH 150 these work out to: conflict 46, speculation 52.5,
        // rent control 85 and collective blocks 117.5.
        CONFLICT_T = START_CASH + (MAX_CASH - START_CASH) / 5f;
        SPECULATION_T = START_CASH + (MAX_CASH - START_CASH) / 4f;
        RENT_CONTROL_T = START_CASH + (MAX_CASH - START_CASH) / 4f * 2f;
        PUBLIC_T = START_CASH + (MAX_CASH - START_CASH) / 4f * 3f;
        antiSpeculationTurns = 1;

        Debug.Log("Conflict level " + CONFLICT_T);
        Debug.Log("Rent control level " + RENT_CONTROL_T);
        Debug.Log("Public level " + PUBLIC_T);
        Debug.Log("Speculation level " + SPECULATION_T);

        rentOn = false;
        publicOn = false;
        speculationOn = false;
        sparkOn = false;
        conflictOn = false;

        // Applies font and camera sizing once before the first frame; Update calls it again only
        // when the window size changes.
        onScreenResize();

    }

    /// <summary>
    /// Shows one story line and advances storyState one step, but only while no voice clip plays. A
    /// named instant line is shown out of turn; otherwise storyState's line is shown if it is new
    /// and untold, and the text is cleared if not. Each line shown is removed from story, so it
    /// plays only once. If a clip is still playing, a plain request outside the tutorial is queued
    /// for Update to retry.
    /// </summary>
    void narration(string instant = "no")
    {
        Debug.Log(storyState);

        if (!voiceAudio.isPlaying)
        {
            // The instant path serves click reactions such as "clickOnPublic1"; the transition
            // chain below still runs on the current storyState afterwards.
            if (instant != "no" && story.Contains(instant))
            {
                storyText.text = story[instant].ToString();
                storyText.GetComponent<TypingText>().Type();
                storyText.GetComponent<TypingText>().stateId = instant;

                if (G.voice.Contains(instant))
                {
                    AudioClip clip = (AudioClip)G.voice[instant];
                    voiceAudio.clip = clip;
                    voiceAudio.Play();
                }

                story.Remove(instant);
            }
            else if (instant == "no" && lastStoryState != storyState && story.Contains(storyState))
            {   //condition to not replay the same story state
                storyText.text = story[storyState].ToString();
                storyText.GetComponent<TypingText>().Type();
                storyText.GetComponent<TypingText>().stateId = storyState;

                if (G.voice.Contains(storyState))
                {
                    AudioClip clip = (AudioClip)G.voice[storyState];
                    voiceAudio.clip = clip;
                    voiceAudio.Play();
                }

                lastStoryState = storyState;
                story.Remove(storyState);

            }
            else
            {
                // Clearing the text here covers repeated calls in a state already shown, and
                // states such as "game" and "end" that have no line.
                storyText.text = string.Empty;
                storyText.GetComponent<TypingText>().Type();
                storyText.GetComponent<TypingText>().stateId = string.Empty;
            }

            // Each chain below moves one step per call: for example a call in "spark3" shows that
            // line, turns sparks on, places the first spark and moves to "spark4", and the next
            // idle call moves on to "game".
            if (storyState == "intro0")
            {
                storyState = "intro1";
            }
            else if (storyState == "intro1")
            {
                storyState = "intro2";
            }
            else if (storyState == "intro2")
            {
                storyState = "intro3";
            }
            else if (storyState == "intro3")
            {
                storyState = "intro4";
            }
            else if (storyState == "intro4")
            {
                storyState = "game";
            }

            if (storyState == "spark1")
            {
                storyState = "spark2";
            }
            else if (storyState == "spark2")
            {
                storyState = "spark3";
            }
            else if (storyState == "spark3")
            {
                sparkOn = true;
                createSpark();
                storyState = "spark4";
            }
            else if (storyState == "spark4")
            {
                storyState = "game";
            }

            if (storyState == "conflict1")
            {
                storyState = "conflict2";
            }
            else if (storyState == "conflict2")
            {
                storyState = "game";
            }

            if (storyState == "conflict3")
            {
                storyState = "game";
            }

            if (storyState == "sparkBuy")
            {
                storyState = "game";
            }

            if (storyState == "sparkSell")
            {
                storyState = "game";
            }

            if (storyState == "conflict4")
            {
                storyState = "game";
            }

            if (storyState == "clickOnRent1")
            {
                storyState = "game";
            }

            if (storyState == "conflict5")
            {
                storyState = "game";
            }

            if (storyState == "noCash0")
            {
                storyState = "noCash1";
            }
            else if (storyState == "noCash1")
            {
                // "end" matches no transition and no story line, so further calls only clear the
                // text while the ending cutscene finishes.
                storyState = "end";
            }

            if (storyState == "goodTransaction0")
            {
                storyState = "goodTransaction1";
            }
            else if (storyState == "goodTransaction1")
            {
                // Resetting profit after a transaction story ends stops the same profit total from
                // retriggering the comment.
                storyState = "game";
                profit = 0f;
            }

            if (storyState == "badTransaction0")
            {
                storyState = "badTransaction1";
            }
            else if (storyState == "badTransaction1")
            {
                storyState = "game";
                profit = 0f;
            }

            if (storyState == "win0")
            {
                storyState = "win1";
            }
            else if (storyState == "win1")
            {
                storyState = "end";
            }

            if (storyState == "lose0")
            {
                storyState = "lose1";
            }
            else if (storyState == "lose1")
            {
                storyState = "lose2";
            }
            else if (storyState == "lose2")
            {
                storyState = "end";
            }

        }
        else
        {
            // Only plain requests are queued; click reactions that arrive during speech are
            // dropped and stay in story for a later click.
            if (instant == "no" && !TUTORIAL)
            {
                voiceQueue.Add(storyState);
            }
        }

    }



    /// <summary>
    /// Builds the board after Awake has copied the grid settings. It creates the plane, every block
    /// with its starting prestige and price, the agent and the cash cube. Block colliders are then
    /// disabled so nothing can be hovered or bought until the title sequence ends.
    /// </summary>
    void Start()
    {

        camera = GameObject.Find("Main Camera");

        // The plane is centred on the grid and scaled to cover ROWS × COLS cells of size blockSize
        // + blockDistance; the 90° x rotation lays the quad flat.
        plane = Instantiate(planePrefab, new Vector3((ROWS - 1) * (blockSize + blockDistance) / 2, 0, (COLS - 1) * (blockSize + blockDistance) / 2), Quaternion.Euler(90f, 0, 0)) as GameObject;
        Vector3 planeScale = new Vector3(ROWS * (blockSize + blockDistance), COLS * (blockSize + blockDistance), 1);
        plane.transform.localScale = planeScale;
        plane.tag = "plane";

        groundLayer = 1 << LayerMask.NameToLayer("ground");

        for (int ir = 0; ir < ROWS; ir++)
        {
            for (int ic = 0; ic < COLS; ic++)
            {
                Block b = Instantiate(blockPrefab);
                b.transform.position = G.getPosition(ir, ic, 0);
                // The name is column first, then row; every later GameObject.Find lookup relies on
                // this "ic-ir" form.
                b.name = ic + "-" + ir;
                b.row = ir;
                b.col = ic;

                float pr;
                // Outside the tutorial every block gets random prestige in [1, 7.2). In the
                // tutorial, the centre column up to two rows past the middle is special: the
                // middle row gets exactly 4.5 and the rest get a random value between
                // PRESTIGE_SMALL and 4.5. For example, with 10 rows this covers rows 0 to 7 of
                // column 5.
                if (!TUTORIAL || (ic != Mathf.RoundToInt(COLS / 2) || ir > Mathf.RoundToInt(ROWS / 2) + 2))
                {
                    pr = UnityEngine.Random.Range(MIN_PRESTIGE, MAX_PRESTIGE * 0.8f);
                }
                else if (ir == Mathf.RoundToInt(ROWS / 2))
                {
                    pr = MAX_PRESTIGE * 0.5f;
                }
                else
                {
                    pr = UnityEngine.Random.Range(b.PRESTIGE_SMALL, MAX_PRESTIGE * 0.5f);
                }

                b.prestige = pr;
                // Prices are derived from prestige here and again on every prestige change, so a
                // block's price and prestige stay linked through calculatePrice.
                b.price = calculatePrice(pr);
                b.changeBuilding(string.Empty);

            }
        }

        MARGIN_BOTTOM = ROWS * (blockSize + blockDistance);
        MARGIN_TOP = 0;
        MARGIN_RIGHT = COLS * (blockSize + blockDistance);
        MARGIN_LEFT = 0;

        CUBE_HEIGHT = 10f;

        hotSpot = Instantiate(agentPrefab);

        if (!TUTORIAL)
        {
            // The random start keeps the agent at least two cells from each edge; the tutorial
            // instead places it two rows before the centre and turns it 90° so its path crosses
            // the centre block.
            hotSpot.transform.localPosition = G.getPosition(UnityEngine.Random.Range(2, ROWS - 2), UnityEngine.Random.Range(2, COLS - 2), 0.5f);
            hotSpot.transform.rotation = Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0);
        }
        else
        {
            hotSpot.transform.localPosition = G.getPosition((ROWS / 2) - 2, COLS / 2, 0.5f);
            hotSpot.transform.rotation = Quaternion.Euler(0, 90, 0);
        }


        storyText.text = string.Empty;
        storyText.GetComponent<TypingText>().Type();
        storyText.GetComponent<TypingText>().stateId = string.Empty;


        cubePosition = new Vector3(0, 0, 0);
        cubeRotation = 0f;
        cube = Instantiate<GameObject>(cubePrefab);
        planePosition = G.getPosition(ROWS / 2, COLS / 2, 0.5f);
        // The cube starts at twice its play height above the centre; the title exit or the
        // tutorial later moves it down to CUBE_HEIGHT.
        cube.transform.position = new Vector3(planePosition.x, CUBE_HEIGHT * 2, planePosition.z);
        cashCube = cube.transform.Find("cube").gameObject;
        laser = cube.GetComponent<LineRenderer>();
        laser.SetWidth(0.5f, 0.5f);

        G.Init();

        //logo
        titleObj = GameObject.Find("UIVideo");
        titleObj.SetActive(false);
        logo.SetActive(false);

        cashCube.SetActive(false);


        // Disabling colliders keeps the hover raycast in Update from finding buildings during the
        // logo and title.
        for (int ir = 0; ir < ROWS; ir++)
        {
            for (int ic = 0; ic < COLS; ic++)
            {
                Block b = GameObject.Find(ic + "-" + ir).GetComponent<Block>();
                b.disableCollider();
            }
        }

        cubeAudio.enabled = false;
    }

    /// <summary>
    /// Sets the story font to 2.5% of the screen width and derives the orthographic camera size
    /// from the aspect ratio, clamped to 8..12 so very narrow or very wide windows stay usable.
    /// </summary>
    void onScreenResize()
    {
        //adjust ui
        float storyPx = Screen.width * 0.025f;

        storyText.fontSize = (int)Mathf.Floor(storyPx);

        //adjust camera size
        float aspect = (float)Screen.width / (float)Screen.height;
        float cameraSize = G.map(aspect, 1f, 2f, 12f, 8f);
        cameraSize = Mathf.Clamp(cameraSize, 8f, 12f);
        cameraComponent.orthographicSize = cameraSize;
    }

    /// <summary>
    /// Runs once per frame in this order: title sequence, FPS display, idle and voice-queue
    /// handling, tutorial and ending steps, hover and trades, the turn countdown, UI bars, win and
    /// lose checks, preview bars, the laser and value clamps. Earlier sections can change the state
    /// that later sections read in the same frame, such as TUTORIAL or turnCounter.
    /// </summary>
    void Update()
    {
        // pTimer keeps last frame's timer so threshold checks below fire only on the crossing
        // frame.
        pTimer = timer;
        timer += Time.deltaTime;

        //init logo /////////////////////////////////////////////////////////////////
        float logoInTime = 1f;
        float fadeT;
        Color newColor;

        // Title steps run logo, logoFade, logoPause, title, titleOut, titlePause and then the
        // empty string; each step resets timer so every threshold is measured from the start of
        // its own step.
        if (TITLE != string.Empty)
        {
            if (TITLE == "logo" && timer > 0.5f)
            {
                logo.SetActive(true);
            }

            if (TITLE == "logo" && timer > 2f)
            {
                TITLE = "logoFade";
                timer = 0;
                logo.SetActive(true);
            }

            if (TITLE == "logoFade" && timer < logoInTime)
            {

                fadeT = G.map(timer, 0f, logoInTime, 1f, 0f);
                // Shapes the fade with a sine curve before it is clamped into the logo's alpha.
                fadeT = Mathf.Sin(fadeT * Mathf.PI * 0.5f);
                newColor = new Color(1f, 1f, 1f, Mathf.Clamp01(fadeT));
                logo.GetComponent<UnityEngine.UI.Image>().color = newColor;
            }

            if (TITLE == "logoFade" && timer > logoInTime)
            {
                TITLE = "logoPause";
                logo.SetActive(false);
                timer = 0;
            }

            if (TITLE == "logoPause" && timer > 0.5f)
            {
                TITLE = "title";
                timer = 0f;

                titleObj.SetActive(true);

                UIVideo = titleObj.GetComponent<RawImage>();
                UIVideo.texture = titleIn;
                titleIn.Stop();
                titleIn.Play();
                audioSource.PlayOneShot(G.titleIn, 0.6f * VOLUME_ONE_SHOT);
            }

            // After six seconds on the title with no click, a click hint appears, shown once
            // through the crossing check.
            if (TITLE == "title" && timer > 6 && pTimer < 6)
            {
                helpIcon.GetComponent<HelpIcon>().Click();
                helpText.text = "Click";
                helpText.enabled = true;
            }
            // Clicks are ignored for the first 2.3 seconds so the intro video can play before the
            // title can be dismissed.
            if (TITLE == "title" && Input.GetMouseButtonDown(0) && timer > 2.3f)
            {

                helpIcon.GetComponent<HelpIcon>().Hide();
                helpText.enabled = false;

                UIVideo = GameObject.Find("UIVideo").GetComponent<RawImage>();
                UIVideo.texture = titleOut;
                titleOut.Stop();
                titleOut.Play();

                TITLE = "titleOut";
                timer = 0f;

                audioSource.PlayOneShot(G.titleOut, 0.6f * VOLUME_ONE_SHOT);
            }

            if (TITLE == "titleOut" && timer > 1f)
            {
                GameObject.Find("UIVideo").SetActive(false);
                TITLE = "titlePause";
                timer = 0f;
            }

            // Leaving the title starts play. In the normal game the camera, bar, wait button, cube
            // and colliders come on, and wait() starts a first turn. In the tutorial the "black"
            // step begins over the cityscape audio instead.
            if (TITLE == "titlePause" && timer > 0.5f)
            {
                cycles = 0;
                TITLE = string.Empty;
                outOfPlane = true;

                if (!TUTORIAL)
                {
                    cameraCode.controllable = true;
                    bar.SetActive(true);
                    waitButton.GetComponent<UnityEngine.UI.Image>().enabled = true;
                    blackScreen.SetActive(false);
                    cubeAudio.enabled = true;
                    cubeAudio.volume = 0.25f;

                    cashCube.SetActive(true);
                    Block centerBlock = GameObject.Find(Mathf.RoundToInt(ROWS / 2) + "-" + Mathf.RoundToInt(COLS / 2)).GetComponent<Block>();
                    // The cash cube starts at zero scale so Update's easing grows it in from
                    // nothing.
                    cashCube.transform.localScale = new Vector3(0, 0, 0);
                    cube.transform.position = new Vector3(centerBlock.building.transform.position.x, CUBE_HEIGHT, centerBlock.building.transform.position.z);

                    for (int ir = 0; ir < ROWS; ir++)
                    {
                        for (int ic = 0; ic < COLS; ic++)
                        {
                            Block b = GameObject.Find(ic + "-" + ir).GetComponent<Block>();
                            b.enable();
                            b.enableCollider();
                        }
                    }

                    // TUTORIAL is false in this branch, so wait() passes its gate and the agent
                    // moves for one turn before the player acts.
                    wait();
                }
                else
                {
                    tutorialString = "black";

                    filteredAudio.clip = G.cityscape;
                    filteredAudio.volume = 0.5f;
                    filteredAudio.Play();
                }
            }
        }

        //done init logo /////////////////////////////////////////////////////////////

        //check FPS
        if (FPSActive)
        {
            // Exponential moving averages: the frame time moves 10% toward each new delta, and the
            // displayed rate moves 10% toward 1/FPSdelta. At a steady 1/60 s both settle at 60.
            FPSdelta += (Time.deltaTime - FPSdelta) * 0.1f;
            float fps = 1f / FPSdelta;
            FPSsmooth += ((fps - FPSsmooth)) / 10f;

            string fpsStr = string.Empty + Mathf.Round(FPSsmooth) + "fps";

            FPS.text = fpsStr;

            if (Input.GetKeyDown(KeyCode.F))
            {
                FPSActive = false;
                FPS.enabled = false;
            }
        }
        else
        {
            if (Input.GetKeyDown(KeyCode.F))
            {
                FPSActive = true;
                FPS.enabled = true;
            }
        }

        //game
        if (Input.GetAxis("Mouse X") < 0)
        {
            noInput = Time.time;
        }

        if (Input.GetAxis("Mouse X") > 0)
        {
            noInput = Time.time;
        }

        if (Input.GetMouseButtonDown(0))
        {
            noInput = Time.time;
        }

        float noInputTime = Time.time - noInput;

        if (noInputTime > RESTART_TIME && EXHIBITION_MODE)
        {
            Application.LoadLevel("game");
        }

        // This fires on the first frame after a clip stops (voicePlaying is still last frame's
        // value). It retries narration for the current storyState and consumes one queue entry.
        if (voiceAudio.isPlaying == false && voicePlaying == true && voiceQueue.Count > 0)
        {
            narration("no");
            voiceQueue.RemoveAt(0);
        }

        voicePlaying = voiceAudio.isPlaying;


        // Screen size is checked every fourth frame; onScreenResize runs only when width or height
        // has changed.
        if (cycles % 4 == 0)
        {
            if (screenWidth != Screen.width || screenHeight != Screen.height)
            {
                screenHeight = Screen.height;
                screenWidth = Screen.width;
                onScreenResize();
            }
        }




        //tutorial logic
        if (TUTORIAL)
        {
            // After four seconds of black the first intro line plays; tutorialAdvance is reset so
            // later steps wait for their own input.
            if (tutorialString == "black" && timer > 4f)
            {
                tutorialAdvance = false;
                narration();
                tutorialString = "firstText";
                timer = 0;
            }

            if (tutorialString == "waitForClick1" && pTimer < 10f && timer >= 10f)
            {
                helpText.enabled = true;
                helpText.text = "Click";
                helpIcon.GetComponent<HelpIcon>().Click();
            }

            if (tutorialString == "waitForClick1" && Input.GetMouseButtonDown(0))
            {
                tutorialAdvance = true;
                helpText.enabled = false;
                helpIcon.GetComponent<HelpIcon>().Hide();
            }

            // The second intro line waits for the first clip to finish and at least eight seconds,
            // then the fade-in starts with the low-pass filter engaged on the cityscape.
            if (tutorialString == "firstText" && !voiceAudio.isPlaying && timer > 8f)
            {
                narration();
                tutorialString = "fadeIn";
                timer = 0;
                filteredAudio.GetComponent<AudioLowPassFilter>().enabled = true;
                tutorialAdvance = false;
            }

            float fadeInTime = 1f;

            // Over one second the black overlay fades out while the cityscape's cutoff and volume
            // sweep down. Once the mapped cutoff is no longer positive, the source is stopped.
            if (tutorialString == "fadeIn")
            {
                fadeT = G.map(timer, 0f, fadeInTime, 1f, 0f);

                blackScreen.GetComponent<RawImage>().color = new Color(0f, 0f, 0f, fadeT);
                float filterFreq = G.map(timer, 0f, fadeInTime, 5000f, 0f);
                float filterVol = G.map(timer, 0f, fadeInTime, 0.5f, 0f);
                if (filterFreq > 0)
                {
                    filteredAudio.GetComponent<AudioLowPassFilter>().cutoffFrequency = filterFreq;
                    filteredAudio.volume = filterVol;
                }
                else
                {
                    filteredAudio.Stop();
                }

                if (timer > fadeInTime)
                {
                    blackScreen.SetActive(false);
                    tutorialString = "waitDrag";
                    timer = 0;
                }
            }

            // The camera is unlocked at the start of this step; the drag hint appears once, three
            // seconds in.
            if (tutorialString == "waitDrag")
            {
                cameraCode.controllable = true;

                if (pTimer < 3f && timer >= 3f)
                {
                    helpText.text = "Click and drag to rotate view";
                    helpText.enabled = true;
                    tutorialAdvance = false;
                    helpIcon.GetComponent<HelpIcon>().Drag();
                }
            }

            // Horizontal mouse movement is summed only while the button is held. After 20 units
            // the tutorial moves to waitRelease, but only when no clip is playing, so the
            // narration it starts is not cut off.
            if (tutorialString == "waitDrag" && Input.GetMouseButton(0))
            {
                if (Input.GetAxis("Mouse X") < 0 || Input.GetAxis("Mouse X") > 0)
                {
                    Debug.Log("Dragging" + learnToDrag + " " + Mathf.Abs(Input.GetAxis("Mouse X")));
                    learnToDrag += Mathf.Abs(Input.GetAxis("Mouse X"));

                    if (learnToDrag >= 20f)
                    {
                        tutorialAdvance = true;
                    }

                    if (tutorialAdvance && !voiceAudio.isPlaying)
                    {
                        helpIcon.GetComponent<HelpIcon>().Hide();
                        helpText.enabled = false;
                        tutorialString = "waitRelease";
                        narration();
                        tutorialAdvance = true;
                    }
                }

            }

            // Releasing the drag lets the agent run for two seconds at half influence (restored
            // later in waitToBurst) to show prices rising.
            if (Input.GetMouseButtonUp(0) && tutorialString == "waitRelease")
            {
                hotSpot.play();
                hotSpot.influence /= 2f;
                timer = 0;
                tutorialString = "agentPlaying";
                audioSource.PlayOneShot(G.waitGrowth, 0.6f * VOLUME_ONE_SHOT);
            }

            if (tutorialString == "agentPlaying")
            {
                if (timer < 2)
                {
                    moveAgent(hotSpot);
                }

                if (timer >= 2f)
                {
                    hotSpot.pause();
                    tutorialString = "showGrowth";
                    timer = 0;
                }
            }

            // After the growth demo, every block is hidden and made unclickable except the centre
            // block, and the plane turns transparent so only that building and the cube remain.
            if (tutorialString == "showGrowth")
            {
                if (timer > 2f)
                {
                    tutorialString = "cubeAppears";
                    timer = 0;

                    skyRenderer.material.color = new Color(0, 0, 0, 0);
                    audioSource.PlayOneShot(G.disappear, 0.6f * VOLUME_ONE_SHOT);

                    for (int ir = 0; ir < ROWS; ir++)
                    {
                        for (int ic = 0; ic < COLS; ic++)
                        {
                            Block b = GameObject.Find(ic + "-" + ir).GetComponent<Block>();
                            b.disable();
                            b.disableCollider();
                        }
                    }

                    Block centerBlock = GameObject.Find(Mathf.RoundToInt(ROWS / 2) + "-" + Mathf.RoundToInt(COLS / 2)).GetComponent<Block>();
                    centerBlock.enable();

                    plane.GetComponent<Renderer>().material = Resources.Load("transparentMaterial", typeof(Material)) as Material;
                }
            }

            // The cube is placed at zero scale over the centre building, and only that block's
            // collider is turned on, so the first purchase can only be the centre block.
            if (tutorialString == "cubeAppears")
            {
                if (timer > 1f)
                {
                    tutorialString = "waitToBuy";
                    timer = 0f;
                    hotSpot.pause();
                    Block centerBlock = GameObject.Find(Mathf.RoundToInt(ROWS / 2) + "-" + Mathf.RoundToInt(COLS / 2)).GetComponent<Block>();
                    cashCube.SetActive(true);
                    centerBlock.enableCollider();

                    cashCube.transform.localScale = new Vector3(0, 0, 0);

                    cube.transform.position = new Vector3(centerBlock.building.transform.position.x, CUBE_HEIGHT, centerBlock.building.transform.position.z);
                    cubeAudio.enabled = true;
                    cubeAudio.volume = 0.25f;

                    bar.SetActive(true);
                    cashBar.localScale = new Vector2(1, 0);
                }
            }

            // The buy hint appears one second after the cube, through the crossing check.
            if (tutorialString == "waitToBuy" && pTimer < 1f && timer >= 1f)
            {
                helpText.enabled = true;
                helpText.text = G.CLICK_BUY;
                helpIcon.GetComponent<HelpIcon>().Building();
            }

            // "bought" is set by the buy branch further down in Update; this waits for any
            // speaking clip to end before narrating and running the agent for a second.
            if (tutorialString == "bought" && !voiceAudio.isPlaying)
            {
                helpText.enabled = false;
                helpIcon.GetComponent<HelpIcon>().Hide();
                narration();
                tutorialString = "waitGrowth";
                laser.enabled = false;
                timer = 0f;
                hotSpot.play();
            }

            if (tutorialString == "waitGrowth")
            {
                if (timer < 1f)
                {
                    moveAgent(hotSpot);
                }

                if (timer > 1f)
                {
                    tutorialString = "buttonAppears";
                    timer = 0f;
                    hotSpot.pause();
                    laser.enabled = true;

                    waitButton.GetComponent<UnityEngine.UI.Image>().enabled = true;
                    waitButton.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
                }
            }

            // Scales the wait button in over half a second with the smootherstep curve t³(6t² −
            // 15t + 10); at t = 0.5 the curve also gives 0.5.
            if (tutorialString == "buttonAppears" && timer < 0.5f)
            {
                float t = G.map(timer, 0f, 0.5f, 0f, 1f);
                t = t * t * t * (t * (6f * t - 15f) + 10f);
                waitButton.GetComponent<RectTransform>().localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t);
            }

            if (tutorialString == "buttonAppears" && pTimer < 0.5f && timer > 0.5f)
            {
                helpText.enabled = true;
                helpIcon.GetComponent<HelpIcon>().Hide();
                helpText.text = "Click to wait";
                tutorialString = "waitToWait";
            }

            // "waitClicked" is set by wait(); once any clip ends, the tutorial asks for a sale and
            // hides the wait button and hourglass.
            if (tutorialString == "waitClicked" && !voiceAudio.isPlaying)
            {
                helpIcon.GetComponent<HelpIcon>().Hide();
                helpText.enabled = false;
                tutorialString = "waitToSell";
                timer = 0;
            }


            if (tutorialString == "waitToSell" && pTimer < 1f && timer >= 1f)
            {
                helpText.enabled = true;
                helpText.text = G.CLICK_SELL;
                helpIcon.GetComponent<HelpIcon>().Building();


                waitButton.GetComponent<UnityEngine.UI.Image>().enabled = false;
                hourGlass.SetActive(false);
            }

            // After the sale, the agent runs at half influence for two seconds so that a block can
            // burst before the tutorial ends.
            if (tutorialString == "sold" && !voiceAudio.isPlaying)
            {
                helpIcon.GetComponent<HelpIcon>().Hide();
                waitButton.GetComponent<UnityEngine.UI.Image>().enabled = true;
                helpText.enabled = false;
                helpText.enabled = false;
                narration();
                tutorialString = "waitToBurst";
                timer = 0;
                cycles = 0;
                hotSpot.play();
                profit = 0;
            }

            Debug.Log(profitBoxCounter + " " + profitLabel);
            // The profit label is shown between the grow-in and shrink-out phases of the popup.
            // Unity's null check stays true after the label is destroyed when the popup finishes.
            if (profitBoxCounter > PROFITBOX_TWEEN && profitBoxCounter < PROFITBOX_FRAMES - PROFITBOX_DELAY - PROFITBOX_TWEEN && profitLabel != null)
            {
                profitLabel.SetActive(true);
            }



            // Ends the tutorial: restores full agent influence, the sky, every block and its
            // collider, and the solid plane material. Clearing TUTORIAL lets the normal game
            // branches run from the next frame.
            if (tutorialString == "waitToBurst" && timer > 2f)
            {
                tutorialString = string.Empty;
                hotSpot.pause();
                skyRenderer.material.color = G.SKY_NORMAL;
                hotSpot.influence *= 2;
                cubeAudio.volume = 0.25f;
                audioSource.PlayOneShot(G.disappear, 0.6f * VOLUME_ONE_SHOT);
                profit = 0;
                TUTORIAL = false;
                tutorialString = string.Empty;

                for (int ir = 0; ir < ROWS; ir++)
                {
                    for (int ic = 0; ic < COLS; ic++)
                    {
                        Block b = GameObject.Find(ic + "-" + ir).GetComponent<Block>();
                        b.enable();
                        b.enableCollider();
                    }
                }

                plane.GetComponent<Renderer>().material = Resources.Load("blockMaterial", typeof(Material)) as Material;
            }

            int tutorialAscendTime = 16;
            // One-frame setup of the win ending. It fills cash, enlarges the cube, hides the bars,
            // greys and locks every block, and locks the camera. The tween endpoints are stored in
            // lerpVars for the "center" step.
            if (tutorialString == "winDisable")
            {
                VOLUME_ONE_SHOT = 0.2f;
                cash = MAX_CASH;
                cashCube.transform.localScale = new Vector3(6f, 6f, 6f);

                bar.SetActive(false);
                bar2.SetActive(false);

                for (int ir = 0; ir < ROWS; ir++)
                {
                    for (int ic = 0; ic < COLS; ic++)
                    {
                        Block b = GameObject.Find(ic + "-" + ir).GetComponent<Block>();
                        b.disableCollider();
                        b.HEIGHT_TWEEN = 10f;
                        b.changeGradient(G.NEUTRAL_LIGHT, G.NEUTRAL);
                    }
                }

                hotSpot.pause();

                tutorialString = "center";
                timer = 0f;

                cube.SetActive(true);
                cubeAudio.enabled = true;
                cubeAudio.volume = 0.25f;

                cubeAudio.GetComponent<AudioLowPassFilter>().cutoffFrequency = 5000f;
                cameraCode.controllable = false;
                cameraCode.speed = 0f;

                hotSpot.RANGE = 6f;
                hotSpot.influence = hotSpot.MAX_INFLUENCE;

                plane.GetComponent<Collider>().enabled = false;

                blackScreen.SetActive(true);
                blackScreen.GetComponent<RawImage>().color = new Color(0f, 0f, 0f, 0f);

                // Snaps the camera angle to the nearest multiple of 90 and adds 45: for example
                // 100 gives round(1.11) × 90 + 45 = 135, and 140 gives 2 × 90 + 45 = 225.
                float endAngle = Mathf.Round(cameraCode.angle / 90) * 90 + 45;

                lerpVars.Add("startAngle", cameraCode.angle);
                lerpVars.Add("endAngle", endAngle);
                Block centerBlock = GameObject.Find(Mathf.RoundToInt(ROWS / 2) + "-" + Mathf.RoundToInt(COLS / 2)).GetComponent<Block>();
                lerpVars.Add("startCubePosition", cube.transform.position);
                lerpVars.Add("endCubePosition", new Vector3(centerBlock.transform.position.x, CUBE_HEIGHT + cashCube.transform.localScale.y * SQRT2 / 2, centerBlock.transform.position.z));

                lerpVars.Add("startCameraHeight", cameraCode.height);
                lerpVars.Add("endCameraHeight", 40f);


            }

            float centeringTime = 1.0f;

            // Over one second, eased with smoothstep t²(3 − 2t), the camera turns to the diagonal
            // view and the cube slides over the centre block. On the crossing frame the ascension
            // endpoints are recorded.
            if (tutorialString == "center")
            {
                float t = G.map(timer, 0f, centeringTime, 0f, 1f);
                t = t * t * (3 - 2 * t);
                cameraCode = camera.GetComponent<CameraController>();

                cameraCode.angle = Mathf.LerpAngle((float)lerpVars["startAngle"], (float)lerpVars["endAngle"], t);
                cube.transform.position = Vector3.Lerp((Vector3)lerpVars["startCubePosition"], (Vector3)lerpVars["endCubePosition"], t);

                if (pTimer < centeringTime && timer >= centeringTime)
                {
                    tutorialString = "ascend";
                    cameraCode.lockedToCenter = false;
                    timer = 0f;
                    lerpVars.Add("startCubeAscension", new Vector3(cube.transform.position.x, cube.transform.position.y, cube.transform.position.z));
                    lerpVars.Add("endCubeAscension", new Vector3(cube.transform.position.x, 40, cube.transform.position.z));
                    lerpVars.Add("startCash", MAX_CASH);
                    lerpVars.Add("endCash", 400f);
                    lerpVars.Add("startZoom", cameraComponent.orthographicSize);
                    lerpVars.Add("endZoom", 18f);
                    lerpVars.Add("startSkyScale", sky.transform.localScale);
                    lerpVars.Add("endSkyScale", G.SKY_MAX_SCALE);
                    lerpVars.Add("startDivider", PRESTIGE_DIVIDER);
                    lerpVars.Add("endDivider", PRESTIGE_DIVIDER / 2);
                }

            }
            // The ascension lasts tutorialAscendTime seconds with the ease-in 1 − cos(t·π/2). Each
            // frame the agent jumps to a random interior cell and applies its influence, while
            // cash rises from 150 to 400 (the cash clamp is skipped during cutscenes). The divider
            // halves, which quadruples prices.
            if (tutorialString == "ascend")
            {
                narration();
                float t = G.map(timer, 0f, tutorialAscendTime, 0f, 1f);
                t = 1f - Mathf.Cos(t * Mathf.PI * 0.5f);

                hotSpot.transform.localPosition = G.getPosition(UnityEngine.Random.Range(2, ROWS - 2), UnityEngine.Random.Range(2, COLS - 2), 0.5f);
                moveAgent(hotSpot);

                outOfPlane = false;

                cameraCode.height = Mathf.Lerp((float)lerpVars["startCameraHeight"], (float)lerpVars["endCameraHeight"], t);
                cube.transform.position = Vector3.Lerp((Vector3)lerpVars["startCubeAscension"], (Vector3)lerpVars["endCubeAscension"], t);
                cash = Mathf.Lerp((float)lerpVars["startCash"], (float)lerpVars["endCash"], t);
                cameraComponent.orthographicSize = Mathf.Lerp((float)lerpVars["startZoom"], (float)lerpVars["endZoom"], t);
                sky.transform.localScale = Vector3.Lerp((Vector3)lerpVars["startSkyScale"], (Vector3)lerpVars["endSkyScale"], t);
                PRESTIGE_DIVIDER = Mathf.Lerp((float)lerpVars["startDivider"], (float)lerpVars["endDivider"], t);

                // tutorialAscendTime / 2 is integer division, giving 8 seconds. Before that, burst
                // blocks recover after 10 to 99 frames; after it, the recovery of 999999 frames
                // outlasts the rest of the cutscene.
                if (timer < tutorialAscendTime / 2)
                {
                    RECOVERY_FRAMES = UnityEngine.Random.Range(10, 100);
                }
                else
                {
                    RECOVERY_FRAMES = 999999;
                }

                // The final second fades the screen to black, lowers the hum's cutoff, clamped to
                // 0..500, and lowers the effects volume toward zero.
                if (timer > tutorialAscendTime - 1)
                {
                    float blackscreenT = G.map(timer, tutorialAscendTime - 1, tutorialAscendTime, 0f, 1f);
                    blackScreen.GetComponent<RawImage>().color = new Color(0f, 0f, 0f, blackscreenT);
                    float soundtrackT = G.map(timer, tutorialAscendTime - 1, tutorialAscendTime, 5000f, 0f);
                    cubeAudio.GetComponent<AudioLowPassFilter>().cutoffFrequency = Mathf.Clamp(soundtrackT, 0, 500f);

                    float fxT = G.map(timer, tutorialAscendTime - 1, tutorialAscendTime, 1f, 0f);
                    audioSource.volume = fxT;
                }

                // The scene reloads three seconds after the ascension ends, once narration is
                // silent; PermaVars then starts the next run at "logoPause" without the tutorial.
                if (timer > tutorialAscendTime + 3 && !voiceAudio.isPlaying)
                {
                    tutorialString = "end";
                    Debug.Log("THE END");
                    Application.LoadLevel("game");
                }
            }


            int tutorialLoseTime = 4;
            int tutorialConflictTime = 20;
            // One-frame setup of the conflict ending. It disowns every owned block and links each
            // collective block to a randomly chosen one, which can be itself. An endSky copy is
            // layered 1% larger over the sky, and the camera, cube and sky tween endpoints are
            // recorded.
            if (tutorialString == "loseDisable")
            {
                narration();
                VOLUME_ONE_SHOT = 0.2f;

                bar.SetActive(false);
                bar2.SetActive(false);

                List<Block> publicBlocks = new List<Block>();

                for (int ir = 0; ir < ROWS; ir++)
                {
                    for (int ic = 0; ic < COLS; ic++)
                    {
                        Block b = GameObject.Find(ic + "-" + ir).GetComponent<Block>();
                        b.disableCollider();
                        b.HEIGHT_TWEEN = 10f;

                        if (b.owned)
                        {
                            b.owned = false;
                            b.changeGradient(G.NEUTRAL_LIGHT, G.NEUTRAL);
                        }

                        if (b.publicHousing)
                        {
                            publicBlocks.Add(b);
                        }
                    }
                }

                for (int i = 0; i < publicBlocks.Count; i++)
                {
                    createConnection(publicBlocks[UnityEngine.Random.Range(0, publicBlocks.Count)], publicBlocks[i]);

                }

                hotSpot.pause();
                timer = 0;
                tutorialString = "loseCenter";

                cube.SetActive(true);
                cubeAudio.enabled = true;
                cubeAudio.volume = 0.25f;

                cubeAudio.GetComponent<AudioLowPassFilter>().cutoffFrequency = 5000f;
                outOfPlane = false;
                cameraCode.controllable = false;

                cameraCode.speed = 0f;

                plane.GetComponent<Collider>().enabled = false;

                blackScreen.SetActive(true);
                blackScreen.GetComponent<RawImage>().color = new Color(0f, 0f, 0f, 0f);

                endSky = Instantiate<GameObject>(sky);
                endSky.transform.position = sky.transform.position;
                endSky.transform.rotation = sky.transform.rotation;
                endSky.GetComponent<Renderer>().material = Resources.Load("endSky", typeof(Material)) as Material;
                endSky.transform.localScale = sky.transform.localScale * 1.01f;
                endSky.GetComponent<Renderer>().material.color = G.WHITE_TRANSPARENT;

                float endAngle = Mathf.Round(cameraCode.angle / 90) * 90 + 45;

                lerpVars.Add("startAngle", cameraCode.angle);
                lerpVars.Add("endAngle", endAngle);
                Block centerBlock = GameObject.Find(Mathf.RoundToInt(ROWS / 2) + "-" + Mathf.RoundToInt(COLS / 2)).GetComponent<Block>();
                lerpVars.Add("startCubePosition", cube.transform.position);
                lerpVars.Add("endCubePosition", new Vector3(centerBlock.transform.position.x, CUBE_HEIGHT + cashCube.transform.localScale.y * SQRT2 / 2, centerBlock.transform.position.z));



                lerpVars.Add("startCameraHeight", cameraCode.height);
                lerpVars.Add("endCameraHeight", -2.5f);

                lerpVars.Add("startCameraSize", cameraComponent.orthographicSize);
                lerpVars.Add("endCameraSize", 10f);

                lerpVars.Add("startCityCenter", cameraCode.cityCenter);
                lerpVars.Add("endCityCenter", new Vector3(cameraCode.cityCenter.x, 5f, cameraCode.cityCenter.z));

                lerpVars.Add("startPlaneColor", plane.GetComponent<Renderer>().material.color);
                lerpVars.Add("endPlaneColor", G.CONFLICT);

            }
            // Over tutorialLoseTime seconds with smoothstep, the camera drops to a height of −2.5
            // and the city centre rises to y = 5, while the normal sky fades to transparent. On
            // the crossing frame the sky is switched off and the scrolling endSky offsets are
            // recorded.
            if (tutorialString == "loseCenter")
            {
                float t = G.map(timer, 0f, tutorialLoseTime, 0f, 1f);
                t = t * t * (3 - 2 * t);
                cameraCode = camera.GetComponent<CameraController>();

                cameraCode.angle = Mathf.LerpAngle((float)lerpVars["startAngle"], (float)lerpVars["endAngle"], t);
                cube.transform.position = Vector3.Lerp((Vector3)lerpVars["startCubePosition"], (Vector3)lerpVars["endCubePosition"], t);
                cameraCode.cityCenter = Vector3.Lerp((Vector3)lerpVars["startCityCenter"], (Vector3)lerpVars["endCityCenter"], t);
                cameraCode.height = Mathf.Lerp((float)lerpVars["startCameraHeight"], (float)lerpVars["endCameraHeight"], t);
                cameraComponent.orthographicSize = Mathf.Lerp((float)lerpVars["startCameraSize"], (float)lerpVars["endCameraSize"], t);
                sky.GetComponent<Renderer>().material = Resources.Load("backgroundTextureFade", typeof(Material)) as Material;
                sky.GetComponent<Renderer>().material.color = Color.Lerp(G.SKY_NORMAL, G.WHITE_TRANSPARENT, t);

                if (pTimer < tutorialLoseTime && timer > tutorialLoseTime)
                {
                    sky.SetActive(false);
                    tutorialString = "loseConflict";
                    hotSpot.influence = hotSpot.MAX_INFLUENCE;
                    timer = 0f;

                    blackScreen.SetActive(true);
                    blackScreen.GetComponent<RawImage>().color = new Color(0f, 0f, 0f, 0f);

                    lerpVars.Add("startSkyOffset", 0.38f);
                    lerpVars.Add("endSkyOffset", -0.2f);
                }
            }
            // Each frame the agent keeps moving and the camera spins 0.2° while narration
            // continues. Every 30 frames cash drops by 1 down to 10, shrinking the cube through
            // the reset below.
            if (tutorialString == "loseConflict")
            {
                moveAgent(hotSpot);
                cameraCode.angle += 0.2f;
                narration();

                if (cycles % 30 == 0 && cash > 10f)
                {
                    cash--;
                }

                // Every fifth frame one random axis of the cube is stretched by up to ±0.5; three
                // frames later the cube is reset to a uniform size derived from cash, which makes
                // it twitch.
                if (cycles % 5 == 0)
                {
                    int axis = UnityEngine.Random.Range(0, 3);
                    float r = UnityEngine.Random.Range(-0.5f, 0.5f);

                    if (axis == 0)
                    {
                        cashCube.transform.localScale = new Vector3(cashCube.transform.localScale.x + r, cashCube.transform.localScale.y, cashCube.transform.localScale.z);
                    }
                    else if (axis == 1)
                    {
                        cashCube.transform.localScale = new Vector3(cashCube.transform.localScale.x, cashCube.transform.localScale.y + r, cashCube.transform.localScale.z);
                    }
                    else if (axis == 2)
                    {
                        cashCube.transform.localScale = new Vector3(cashCube.transform.localScale.x, cashCube.transform.localScale.y, cashCube.transform.localScale.z + r);

                    }
                }
                else if (cycles % 5 == 3)
                {
                    float ht = G.map(cash, 0f, MAX_CASH, 0.5f, 6f);
                    cashCube.transform.localScale = new Vector3(ht, ht, ht);
                }

                float skyT = G.map(timer, 0f, tutorialConflictTime, 0f, 1f);

                if (timer < tutorialConflictTime)
                {
                    endSky.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0f, Mathf.Lerp((float)lerpVars["startSkyOffset"], (float)lerpVars["endSkyOffset"], skyT));
                }

                // A conflict turn runs every 10 frames. publicOn is set after the call, so the
                // first call uses the flags as they were; from then on only collective takeovers
                // happen, on turns where turns % 3 == 1, each linked from the previous one.
                if (cycles % 10 == 0)
                {
                    turns++;
                    conflictTurn();
                    rentOn = false;
                    publicOn = true;
                    sparkOn = false;
                }

                // After the conflict time plus one second, with no clip playing, the screen fades
                // to black over the next second while the hum and effects fade out.
                if (timer > tutorialConflictTime + 1 && !voiceAudio.isPlaying)
                {
                    float blackscreenT = G.map(timer, tutorialConflictTime + 1, tutorialConflictTime + 2, 0f, 1f);
                    blackScreen.GetComponent<RawImage>().color = new Color(0f, 0f, 0f, blackscreenT);
                    float soundtrackT = G.map(timer, tutorialConflictTime + 1, tutorialConflictTime + 2, 5000f, 0f);
                    cubeAudio.GetComponent<AudioLowPassFilter>().cutoffFrequency = Mathf.Clamp(soundtrackT, 0, 500f);

                    float fxT = G.map(timer, tutorialConflictTime + 1, tutorialConflictTime + 2, 1f, 0f);
                    audioSource.volume = fxT;
                }

                // The scene reloads once, when timer crosses tutorialConflictTime + 4 with
                // narration silent.
                if (pTimer < tutorialConflictTime + 4 && timer >= tutorialConflictTime + 4 && !voiceAudio.isPlaying)
                {
                    tutorialString = "end";
                    Debug.Log("The end");
                    Application.LoadLevel("game");
                }

            }

            // One-frame setup of the no-cash ending. It greys and locks every block, hides the
            // cube and its hum, and records the camera's turn to the diagonal view.
            if (tutorialString == "noCashDisable")
            {
                narration();
                VOLUME_ONE_SHOT = 0.2f;

                bar.SetActive(false);
                bar2.SetActive(false);

                for (int ir = 0; ir < ROWS; ir++)
                {
                    for (int ic = 0; ic < COLS; ic++)
                    {
                        Block b = GameObject.Find(ic + "-" + ir).GetComponent<Block>();
                        b.disableCollider();
                        b.HEIGHT_TWEEN = 10f;
                        b.changeGradient(G.NEUTRAL_LIGHT, G.NEUTRAL);
                    }
                }

                hotSpot.pause();

                timer = 0;
                tutorialString = "noCashShrink";

                cube.SetActive(false);
                cubeAudio.enabled = false;

                cameraCode.controllable = false;
                cameraCode.speed = 0f;

                plane.GetComponent<Collider>().enabled = false;
                outOfPlane = false;

                blackScreen.SetActive(true);
                blackScreen.GetComponent<RawImage>().color = new Color(0f, 0f, 0f, 0f);

                float endAngle = Mathf.Round(cameraCode.angle / 90) * 90 + 45;

                lerpVars.Add("startAngle", cameraCode.angle);
                lerpVars.Add("endAngle", endAngle);
                Block centerBlock = GameObject.Find(Mathf.RoundToInt(ROWS / 2) + "-" + Mathf.RoundToInt(COLS / 2)).GetComponent<Block>();
                lerpVars.Add("startCubePosition", cube.transform.position);
                lerpVars.Add("endCubePosition", new Vector3(centerBlock.transform.position.x, CUBE_HEIGHT + cashCube.transform.localScale.y * SQRT2 / 2, centerBlock.transform.position.z));

            }
            int noCashTime = 8;

            // Over eight seconds the camera turns to the diagonal view, with narration retried
            // every frame. Once time is up and no clip is playing, the fade step begins.
            if (tutorialString == "noCashShrink")
            {
                narration();
                float t = G.map(timer, 0f, noCashTime, 0f, 1f);
                t = t * t * (3 - 2 * t);

                if (t > 1f) t = 1f;

                cameraCode = camera.GetComponent<CameraController>();

                cameraCode.angle = Mathf.LerpAngle((float)lerpVars["startAngle"], (float)lerpVars["endAngle"], t);

                if (timer >= noCashTime)
                {
                    narration();

                    if (!voiceAudio.isPlaying)
                    {
                        tutorialString = "noCashFade";
                        timer = 0f;
                    }

                }
            }

            // Fades to black over one second and then reloads the scene.
            if (tutorialString == "noCashFade")
            {
                fadeT = G.map(timer, 0f, 1, 0f, 1f);
                blackScreen.GetComponent<RawImage>().color = new Color(0f, 0f, 0f, fadeT);

                if (timer >= 1)
                {
                    tutorialString = "end";
                    Debug.Log("The end");
                    Application.LoadLevel("game");
                }
            }

        }
        //end tutorial stuff



        cycles++;
        Block prevOveredBlock = currentBlock;



        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        // Outside cutscenes the cursor counts as off the board unless the ray below hits a
        // building or the plane; cutscenes keep the value they set themselves.
        if (!CUTSCENE) outOfPlane = true;

        currentBlock = null;
        RaycastHit hit;
        // Target height of the cube: the play height plus half the face diagonal of its current
        // scale.
        float cubeBaseHeight = CUBE_HEIGHT + cashCube.transform.localScale.y * SQRT2 / 2;
        // Only the first collider within 100 units counts. Hovering a building moves the cube's
        // target over that block, and the target stays there after the cursor leaves.
        if (Physics.Raycast(ray, out hit, 100.0f))
        {
            if (hit.collider.gameObject.tag == "building")
            {
                currentBlock = hit.collider.gameObject.GetComponentInParent<Block>();
                outOfPlane = false;
                cubePosition = new Vector3(currentBlock.transform.position.x, cubeBaseHeight, currentBlock.transform.position.z);
            }

            if (hit.collider.gameObject.tag == "plane")
            {
                outOfPlane = false;
            }
        }

        // A trade completes only when the button is released over the same block it was pressed
        // on, so dragging the camera off a block cancels the trade.
        if (Input.GetMouseButtonDown(0) && currentBlock != null)
        {
            pressedBlock = currentBlock;
        }

        bool mouseDown = Input.GetMouseButtonDown(0); //to later prevent multiple playing

        // Pressing a speculation-locked or collective block gives click feedback and, on the first
        // two presses, narrates the two explanation lines in order.
        if (pressedBlock != null)
        {
            if (pressedBlock.antiSpeculationTurns > 0)
            {
                pressedBlock.antiSpeculation.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
                if (mouseDown)
                {
                    audioSource.PlayOneShot(G.conflictClick1, 0.1f * VOLUME_ONE_SHOT);

                    if (story.Contains("clickOnSpeculation1"))
                    {
                        narration("clickOnSpeculation1");
                    }
                    else if (story.Contains("clickOnSpeculation2"))
                    {
                        narration("clickOnSpeculation2");
                    }
                }
            }

            if (pressedBlock.publicHousing)
            {
                if (mouseDown)
                {
                    audioSource.PlayOneShot(G.conflictClick2, 0.1f * VOLUME_ONE_SHOT);

                    if (story.Contains("clickOnPublic1"))
                    {
                        narration("clickOnPublic1");
                    }
                    else if (story.Contains("clickOnPublic2"))
                    {
                        narration("clickOnPublic2");
                    }
                }
            }
        }

        // When the hover moves, the previously hovered block gets its resting look back: the
        // collective shield is hidden, or the spark, owned or affordable colours are restored,
        // checked in that order. Unaffordable blocks keep the colour turn() gave them.
        if (prevOveredBlock != currentBlock)
        {
            previewBlock = true;

            if (prevOveredBlock != null)
            {
                if (prevOveredBlock.publicHousing)
                {
                    prevOveredBlock.protectedHousing.SetActive(false);
                }
                else if (prevOveredBlock.cool)
                {
                    prevOveredBlock.changeGradient(G.SPARK_LIGHT, G.SPARK);
                }
                else if (prevOveredBlock.owned)
                {
                    prevOveredBlock.changeGradient(G.CASH_LIGHT, G.CASH);
                }
                else if (prevOveredBlock.price <= cash)
                {
                    prevOveredBlock.changeGradient(G.NEUTRAL_LIGHT, G.NEUTRAL);
                }

            }


        }

        // Hover highlights apply only between turns. Rent-controlled caps wobble from Perlin noise
        // keyed on the block's rnd and the frame's delta time.
        if (currentBlock != null && turnCounter <= 0)
        {
            if (currentBlock.rentControlPrice > 0f)
            {
                float baseDisjointScaleX = Mathf.PerlinNoise(currentBlock.rnd, Time.deltaTime * 1000);
                float baseDisjointScaleY = Mathf.PerlinNoise(Time.deltaTime * 1000, currentBlock.rnd);
                currentBlock.rentControl.transform.rotation = Quaternion.Euler((baseDisjointScaleX - 0.5f) * 10, 0f, (baseDisjointScaleY - 0.5f) * 10);
            }

            if (currentBlock.publicHousing)
            {
                currentBlock.protectedHousing.SetActive(true);
            }
            else if (currentBlock.owned)
            {
                if (currentBlock.cool)
                {
                    currentBlock.changeGradient(G.SPARK, G.CASH);
                }
                else
                {
                    currentBlock.changeGradient(G.CASH, G.CASH_LIGHT);
                }

            }
            else if (currentBlock.price <= cash)
            {
                if (currentBlock == sparkBlock)
                {
                    currentBlock.changeGradient(G.NEUTRAL_LIGHT, G.SPARK);
                }
                else if (currentBlock.small)
                {
                    currentBlock.changeGradient(G.CASH_LIGHT, G.CASH);
                }
                else
                {
                    currentBlock.changeGradient(G.NEUTRAL_LIGHT, G.CASH);

                }

            }

        }

        // Between turns the cube closes 10% of the gap to its target each frame: 10 units away it
        // moves 1 unit, then 0.9. During a turn it follows lastActedBlock horizontally instead.
        if (turnCounter <= 0 && !TUTORIAL)
        {
            cube.transform.position = new Vector3(cube.transform.position.x + (cubePosition.x - cube.transform.position.x) / 10, cube.transform.position.y + (cubePosition.y - cube.transform.position.y) / 10, cube.transform.position.z + (cubePosition.z - cube.transform.position.z) / 10);
        }
        else
        {
            if (lastActedBlock != null && !TUTORIAL)
            {
                cube.transform.position = new Vector3(cube.transform.position.x + (lastActedBlock.transform.position.x - cube.transform.position.x) / 10, cube.transform.position.y + (cubePosition.y - cube.transform.position.y) / 10, cube.transform.position.z + (lastActedBlock.transform.position.z - cube.transform.position.z) / 10);
            }
        }



        // 0.3° per frame, about 18° per second at the 60 fps target.
        cubeRotation += 0.3f;
        cube.transform.rotation = Quaternion.Euler(0f, cubeRotation, 0f);



        if (prevOveredBlock != currentBlock)
        {
            previewBlock = true;
        }

        // The cash and assets bars ease 10% toward their targets each frame, so changes animate
        // instead of jumping.
        float target = G.map(cash, 0, MAX_CASH, 0, 1);
        float diff = (target - cashBar.localScale.y) / 10;

        cashBar.localScale = new Vector2(1, cashBar.localScale.y + diff);

        float at = G.map(assetsValue, 0, MAX_CASH, 0, 1);

        // The target "at" was already computed above, so trimming assetsValue here shows on the
        // bar from the next frame.
        if (assetsValue + cash > MAX_CASH)
        {
            assetsValue = MAX_CASH - cash;
        }

        float fdiff = (at - assetsBar.localScale.y) / 10;

        assetsBar.localScale = new Vector2(1, assetsBar.localScale.y + fdiff);

        //ui stuff should be stuck to cash bar
        float newPosition = cashBar.localPosition.y + (cashBar.rect.height * cashBar.localScale.y);
        assetsBar.localPosition = new Vector2(cashBar.localPosition.x, newPosition);

        // The profit popup runs on a frame count from 300. At 250 it appears at zero scale, from
        // 249 to 226 it grows with smoothstep, it then holds, and over the last 25 frames it
        // shrinks. At 0 it hides and the label is destroyed.
        if (profitBoxCounter > 0)
        {
            profitBoxCounter -= 1;

            if (profitBoxCounter == PROFITBOX_FRAMES - PROFITBOX_DELAY)
            {
                profitBox.SetActive(true);
                profitBox.transform.localScale = new Vector2(0, 0);
            }
            else if (profitBoxCounter < PROFITBOX_FRAMES - PROFITBOX_DELAY && profitBoxCounter > PROFITBOX_FRAMES - PROFITBOX_DELAY - PROFITBOX_TWEEN)
            {
                float pt = G.map(profitBoxCounter, PROFITBOX_FRAMES - PROFITBOX_DELAY, PROFITBOX_FRAMES - PROFITBOX_DELAY - PROFITBOX_TWEEN, 0, 1);
                pt = pt * pt * (3 - 2 * pt);
                float pbt = Mathf.Lerp(0f, 1f, pt);
                profitBox.transform.localScale = new Vector2(pbt, pbt);
            }
            else if (profitBoxCounter <= PROFITBOX_TWEEN)
            {
                float pt = G.map(profitBoxCounter, PROFITBOX_TWEEN, 0, 1, 0);
                pt = pt * pt * (3 - 2 * pt);
                float pbt = Mathf.Lerp(0f, 1f, pt);
                profitBox.transform.localScale = new Vector2(pbt, pbt);
            }

            if (profitBoxCounter == 0)
            {
                profitBox.SetActive(false);

                if (profitLabel != null)
                {
                    Destroy(profitLabel);
                }
            }
        }

        float conflictTarget = G.map(conflict, 0, MAX_CONFLICT, 0, 1);
        float conflictDiff = (conflictTarget - conflictBar.localScale.y) / 10;

        conflictBar.localScale = new Vector2(1, conflictBar.localScale.y + conflictDiff);

        float cubeTarget = 0f;
        float cubeDiff = 0f;

        // Between turns, a cursor off the board shrinks the cube by a third of its size per frame;
        // on the board it eases 10% toward a size derived from cash. During turns cubeDiff stays
        // 0, so the cube's size holds.
        if (turnCounter <= 0)
        {
            if (outOfPlane)
            {
                cubeTarget = 0f;
                cubeDiff = (cubeTarget - cashCube.transform.localScale.x) / 3;
            }
            else
            {
                cubeTarget = G.map(cash, 0, MAX_CASH, 0.5f, 6);
                cubeDiff = (cubeTarget - cashCube.transform.localScale.x) / 10;
            }
        }

        cashCube.transform.localScale = new Vector3(cashCube.transform.localScale.x + cubeDiff, cashCube.transform.localScale.y + cubeDiff, cashCube.transform.localScale.z + cubeDiff);

        // Outside cutscenes the hum's low-pass cutoff follows the cube's scale, so a larger cube
        // sounds brighter.
        if (cubeAudio.enabled && !CUTSCENE)
        {
            float vf = G.map(cashCube.transform.localScale.x, 0f, 6f, 0f, 5000f);
            cubeAudio.GetComponent<AudioLowPassFilter>().cutoffFrequency = vf;
        }

        // A trade needs the release over the pressed block, a paused agent (between turns) or
        // TURN_BASED off, and, in the tutorial, the buy or sell step. Otherwise a release only
        // clears the press.
        if (Input.GetMouseButtonUp(0))
        {
            if (currentBlock == pressedBlock)
            {

                if (hotSpot.isPaused() || !TURN_BASED)
                {
                    if (!TUTORIAL || (TUTORIAL && tutorialString == "waitToBuy" || TUTORIAL && tutorialString == "waitToSell"))
                    {
                        if (currentBlock != null)
                        {
                            // Buying needs an unowned, non-collective block that cash covers.
                            // Collective blocks can be neither bought nor sold.
                            if (!currentBlock.owned && !currentBlock.publicHousing && cash >= currentBlock.price)
                            {
                                cash -= currentBlock.price;

                                if (cash < 0)
                                {
                                    cash = 0;
                                }

                                currentBlock.owned = true;
                                // boughtFor records the purchase price so that a later sale can
                                // work out profit.
                                currentBlock.boughtFor = currentBlock.price;
                                lastActedBlock = currentBlock;
                                currentBlock.changeGradient(G.CASH_LIGHT, G.CASH);
                                cashBar.GetComponent<UIColor>().flashColor(Color.white);
                                previewBlock = false;
                                buyBar.localScale = new Vector2(1, 0);

                                if (tutorialString == "waitToBuy")
                                {
                                    tutorialString = "bought";
                                }

                                // The first purchase of a rent-controlled block queues the
                                // "clickOnRent1" line for the next narration call.
                                if (currentBlock.rentControlPrice > 0f && storyState == "game" && story.Contains("clickOnRent1"))
                                {
                                    storyState = "clickOnRent1";
                                }

                                // Buying the spark's block turns it into the cool block. It starts
                                // with COOL_ATTRACTION, raises nearby prestige during later turns,
                                // and the spark object is destroyed.
                                if (currentBlock == sparkBlock)
                                {
                                    if (storyState == "game" && story.Contains("sparkBuy"))
                                    {
                                        storyState = "sparkBuy";
                                    }

                                    audioSource.PlayOneShot(G.weirdBuy, 0.2f * VOLUME_ONE_SHOT);
                                    coolBlock = currentBlock;
                                    currentBlock.cool = true;
                                    currentBlock.coolAttraction = COOL_ATTRACTION;
                                    currentBlock.changeBuilding(string.Empty);
                                    currentBlock.changeGradient(G.SPARK_LIGHT, G.SPARK);
                                    spark.destroyPixels();
                                    Destroy(spark.gameObject);
                                    sparkBlock = null;
                                }

                                // coinSpawn reads currentBlock itself, so it has to run while
                                // currentBlock is still the block just traded.
                                coinSpawn(currentBlock.price, false);

                                // Starts the turn. conflictTurn sees turns before it is
                                // incremented at the turn's end, and the new purchase can receive
                                // a speculation lock straight away.
                                turnCounter = TURN_FRAMES;
                                conflictTurn();
                                antiSpeculationConflict(currentBlock);
                                recalculateAssets();
                                hotSpot.play();
                                G.playRandomSound(G.turnFX, 1);
                            }
                            else if (currentBlock.owned && !currentBlock.publicHousing && currentBlock.antiSpeculationTurns <= 0)
                            {
                                cash += currentBlock.price;

                                currentBlock.owned = false;

                                // Profit is rounded to a whole number: a block bought at 9.2 and
                                // sold at 12.6 shows "+3". Positive profits use one box colour,
                                // while zero and losses share another.
                                int profitAmount = (int)Mathf.Round(currentBlock.price - currentBlock.boughtFor);

                                if (profitAmount > 0)
                                {
                                    profitBox.GetComponent<UnityEngine.UI.Image>().color = G.HexToColor("EC97F1FF");
                                    profitText.text = "+" + profitAmount;

                                }
                                else if (profitAmount == 0)
                                {
                                    profitBox.GetComponent<UnityEngine.UI.Image>().color = G.HexToColor("142E52");
                                    profitText.text = "+0";
                                }
                                else
                                {
                                    profitBox.GetComponent<UnityEngine.UI.Image>().color = G.HexToColor("142E52");
                                    profitText.text = "" + profitAmount;

                                }

                                profitBoxCounter = PROFITBOX_FRAMES;
                                // The box is hidden and the counter reset to 300, so each sale
                                // replays the popup from its delay phase even if one was already
                                // showing.
                                profitBox.SetActive(false);

                                profit += profitAmount;

                                lastActedBlock = currentBlock;
                                previewBlock = false;

                                cashBar.GetComponent<UIColor>().flashColor(Color.white);

                                if (tutorialString == "waitToSell")
                                {
                                    tutorialString = "sold";
                                }

                                // Selling the cool block ends its effect and sets weirdRespawn to
                                // 4, so conflictTurn waits four turn ends before placing another
                                // spark.
                                if (currentBlock.cool)
                                {
                                    if (storyState == "game" && story.Contains("sparkSell"))
                                    {
                                        storyState = "sparkSell";
                                    }

                                    audioSource.PlayOneShot(G.weirdSell, 0.2f * VOLUME_ONE_SHOT);
                                    weirdRespawn = 4;

                                    currentBlock.cool = false;
                                    coolBlock = null;
                                    currentBlock.changeBuilding(string.Empty);
                                }

                                currentBlock.changeGradient(G.NEUTRAL_LIGHT, G.NEUTRAL);

                                turnCounter = TURN_FRAMES;
                                conflictTurn();
                                coinSpawn(currentBlock.price, true);
                                G.playRandomSound(G.turnFX, 1);
                                recalculateAssets();
                                hotSpot.play();
                            }
                        }
                    }
                }
            }

            // The press is cleared on every release, whether or not a trade happened.
            if (Input.GetMouseButtonUp(0))
            {
                pressedBlock = null;
            }
        }


        // During a turn, the hum volume moves with turnCounter, the hourglass animation is
        // scrubbed to the matching point, and moveAgent applies one step of influence per frame.
        if (turnCounter > 0)
        {
            cubeAudio.volume = G.map(turnCounter, TURN_FRAMES, 0, 0.1f, 0.25f);

            if (hourGlass.activeSelf)
            {
                float hg = G.map(turnCounter, TURN_FRAMES, 0f, 0f, 1f);
                hourGlass.GetComponent<Animator>().Play("hourglass", -1, hg);
            }

            moveAgent(hotSpot);
            turnCounter -= 1;

            // At the end of a turn, resetting the local prevOveredBlock makes the later hover
            // comparison see a change, which re-enables the preview bars. turn() then runs before
            // turns is incremented.
            if (turnCounter == 0)
            {
                hourGlass.SetActive(false);
                waitButton.SetActive(true);
                hotSpot.pause();
                previewBlock = true;
                prevOveredBlock = null;

                turn();
                turns++;
                weirdRespawn--;
            }
        }
        else
        {
            // Between turns the sky scale swings between its limits following sin(gameCycles /
            // 100), a cycle of about 628 frames, roughly 10.5 seconds at 60 fps.
            if (!CUTSCENE)
            {
                gameCycles += 1;
                float skyt = G.map(Mathf.Sin(gameCycles / 100f), -1f, 1f, 0f, 1f);

                sky.transform.localScale = Vector3.Lerp(G.SKY_MAX_SCALE, G.SKY_MIN_SCALE, skyt);
            }
        }

        // Reaching MAX_CASH or MAX_CONFLICT outside a cutscene starts the matching ending. Setting
        // TUTORIAL routes the following frames through the tutorial block with the given
        // tutorialString.
        if (cash >= MAX_CASH && !CUTSCENE)
        {
            TUTORIAL = true;
            CUTSCENE = true;
            storyState = "win0";
            tutorialString = "winDisable";
            narration();
        }

        if (conflict >= MAX_CONFLICT && !CUTSCENE)
        {
            TUTORIAL = true;
            CUTSCENE = true;
            storyState = "lose0";
            tutorialString = "loseDisable";
            narration();
        }

        // Holding R reloads the scene; the PermaVars flags set in Awake mean the reload goes
        // straight to the short title without the tutorial.
        if (Input.GetKey(KeyCode.R))
        {
            Application.LoadLevel("game");
        }

        // With CHEATS on, the arrow keys move cash and conflict one unit per frame within their
        // limits.
        if (CHEATS)
        {
            if (Input.GetKey(KeyCode.UpArrow))
            {
                if (cash < MAX_CASH)
                {
                    cash++;
                }
            }

            if (Input.GetKey(KeyCode.DownArrow))
            {
                if (cash > 0)
                {
                    cash--;
                }
            }

            if (Input.GetKey(KeyCode.LeftArrow))
            {
                if (conflict > 0)
                {
                    conflict--;
                }
            }

            if (Input.GetKey(KeyCode.RightArrow))
            {
                if (conflict < MAX_CONFLICT)
                {
                    conflict++;
                }
            }
        }

        if (Input.GetKey("escape"))
            Application.Quit();

        // Preview bars above and below the cash bar. Hovering an owned block stacks a sell bar as
        // tall as its price, trimmed so that cash plus the bar stays within MAX_CASH.
        if (turnCounter <= 0 || !TURN_BASED)
        {
            if (previewBlock)
            {
                if (currentBlock != null && currentBlock.owned)
                {
                    float s2Target = currentBlock.price;

                    if (s2Target + cash > MAX_CASH)
                    {
                        s2Target = MAX_CASH - cash;
                    }

                    float s2t = G.map(s2Target, 0, MAX_CASH, 0, 1);

                    float newPosition2 = cashBar.localPosition.y + (cashBar.rect.height * cashBar.localScale.y);
                    sellBar.localPosition = new Vector2(cashBar.localPosition.x, newPosition2);
                    sellBar.localScale = new Vector2(1, s2t);
                }
                else
                {
                    sellBar.localScale = new Vector2(1, 0);
                }

                // Hovering an unowned block draws the buy bar with negative scale, down from the
                // top of the cash bar. If the price exceeds cash, for example price 25 with cash
                // 20, the bar covers only the 20 available and turns the inaccessible colour.
                if (currentBlock != null && !currentBlock.owned)
                {
                    float bTarget = currentBlock.price;
                    float bt = G.map(bTarget, 0, MAX_CASH, 0, -1);

                    float newPositionb = cashBar.localPosition.y + (cashBar.rect.height * cashBar.localScale.y);

                    if (cash - bTarget < 0)
                    {
                        bt = G.map(cash, 0, MAX_CASH, 0, -1);
                        UnityEngine.UI.Image img = buyBar.GetComponent<UnityEngine.UI.Image>();
                        img.color = G.INACCESSIBLE;
                    }
                    else
                    {
                        UnityEngine.UI.Image img = buyBar.GetComponent<UnityEngine.UI.Image>();
                        img.color = G.BUY_BAR;
                    }

                    buyBar.localPosition = new Vector2(cashBar.localPosition.x, newPositionb);
                    buyBar.localScale = new Vector2(1, bt);
                }
                else
                {
                    buyBar.localScale = new Vector2(1, 0);
                }
            }

        }

        // The laser is redrawn from scratch each frame and shows only when a downward ray from the
        // cube hits the hovered block's building first.
        laser.enabled = false;
        if (currentBlock != null && turnCounter <= 0)
        {
            // Starts the beam slightly above the point half a space diagonal (√3 / 2 × scale)
            // below the cube's centre, which approximates the cube's lowest corner.
            float cubeOrigin = cashCube.transform.position.y - cashCube.transform.localScale.x * Mathf.Sqrt(3) / 2.05f;
            float targetHeight = cubeOrigin;
            RaycastHit blockHit;

            if (Physics.Raycast(cashCube.transform.position, -Vector3.up, out blockHit))
            {
                if (blockHit.collider.gameObject == currentBlock.building)
                {
                    targetHeight = blockHit.point.y;

                    if (currentBlock.owned)
                    {
                        laser.SetColors(G.LASER_CASH, G.WHITE);
                    }
                    else
                    {
                        laser.SetColors(G.LASER_CASH, G.LASER_CASH);
                    }

                    laser.SetPosition(0, new Vector3(cashCube.transform.position.x, cubeOrigin, cashCube.transform.position.z));
                    laser.SetPosition(1, new Vector3(cashCube.transform.position.x, targetHeight, cashCube.transform.position.z));

                    if (cashCube.activeSelf)
                    {
                        laser.enabled = true;
                    }

                }
            }
        }

        // Cutscenes skip the cash clamp so the win ascension can raise cash above MAX_CASH.
        if (!CUTSCENE)
        {

            if (cash <= 0)
            {
                cash = 0;
            }

            if (cash >= MAX_CASH)
            {
                cash = MAX_CASH;
            }
        }

        if (conflict <= 0)
        {
            conflict = 0;
        }

        if (conflict >= MAX_CONFLICT)
        {
            conflict = MAX_CONFLICT;
        }

        // The no-cash ending triggers when total wealth drops below MIN_WEALTH; it is checked
        // last, after this frame's trades and clamps.
        if (cash + assetsValue < MIN_WEALTH && !CUTSCENE)
        {
            storyState = "noCash0";
            CUTSCENE = true;
            TUTORIAL = true;
            tutorialString = "noCashDisable";
            narration();
        }
    }

    /// <summary>
    /// Spawns a curve trail between two blocks whose midpoint lies halfway between them and sinks
    /// below the ground by a third of their distance: blocks 6 units apart get a middle y of −2.
    /// </summary>
    void createConnection(Block b1, Block b2)
    {
        GameObject go = Instantiate<GameObject>(trailPrefab);
        CurveTrail ct = go.GetComponent<CurveTrail>();

        Vector3 middle;

        middle = new Vector3(b1.transform.position.x + (b2.transform.position.x - b1.transform.position.x) / 2, -Vector3.Distance(b1.transform.position, b2.transform.position) / 3, b1.transform.position.z + (b2.transform.position.z - b1.transform.position.z) / 2);

        ct.start = b1.transform.position;
        ct.end = b2.transform.position;
        ct.middle = middle;
    }

    /// <summary>
    /// Spawns coins for the trade on currentBlock. The count is the price truncated to an integer
    /// and then doubled, so 7.8 gives 14 coins. Coins from a sale start at the building's top
    /// (ground for small buildings) and live 30 frames less; coins from a purchase start at the
    /// cube's height.
    /// </summary>
    void coinSpawn(float n, bool up)
    {

        int nCoins = (int)n * 2;

        for (int i = 0; i < nCoins; i++)
        {
            Coin coin = Instantiate(coinPrefab);
            coin.blockCenter = currentBlock.transform.position;
            coin.delay = UnityEngine.Random.Range(0, COIN_CLUSTER);

            if (up)
            {
                coin.life = coin.MAX_LIFE = TURN_FRAMES - COIN_CLUSTER;
            }
            else
            {
                coin.life = coin.MAX_LIFE = TURN_FRAMES;
            }
            coin.angle = UnityEngine.Random.Range(0, 360);
            coin.distance = UnityEngine.Random.Range(0, blockSize / 2 - 0.1f);

            if (currentBlock.small)
            {
                coin.MIN_HEIGHT = 0;
            }
            else
            {
                coin.MIN_HEIGHT = currentBlock.height * currentBlock.NATIVE_HEIGHT;
            }

            coin.MAX_HEIGHT = cashCube.transform.position.y;

            coin.up = up;
            coin.cube = cashCube;

            if (up)
            {
                coin.transform.position = new Vector3(currentBlock.transform.position.x + Mathf.Cos(coin.angle * Mathf.Deg2Rad) * coin.distance, coin.MIN_HEIGHT, currentBlock.transform.position.z + Mathf.Sin(coin.angle * Mathf.Deg2Rad) * coin.distance);
            }
            else
            {
                coin.transform.position = new Vector3(currentBlock.transform.position.x + Mathf.Cos(coin.angle * Mathf.Deg2Rad) * coin.distance, coin.MAX_HEIGHT, currentBlock.transform.position.z + Mathf.Sin(coin.angle * Mathf.Deg2Rad) * coin.distance);
            }
        }
    }

    /// <summary>
    /// Locks a just-bought block against resale once speculation is on, but only if it is not
    /// already locked or rent-controlled. The lock is antiSpeculationTurns + 1 because turn()
    /// removes one at the end of the purchase's own turn; with the value 1, one more full turn must
    /// pass before selling.
    /// </summary>
    void antiSpeculationConflict(Block b)
    {
        if (speculationOn && b.antiSpeculationTurns == 0 && b.rentControlPrice == 0f)
        {

            if (storyState == "game" && story.Contains("conflict3"))
            {
                storyState = "conflict3";
            }

            // The three pips are hidden here; turn() shows them again for the turns still
            // remaining.
            b.antiSpeculationTurns = antiSpeculationTurns + 1;
            b.antiSpeculationOsc = 3;

            for (int i = 0; i < 3; i++)
            {
                GameObject n = b.antiSpeculation.transform.Find("o" + i).gameObject;
                n.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Runs at the start of each turn and rotates on turns % 3: 0 places rent control, 1 makes a
    /// block collective and 2 may place a spark. For example turns 4 gives 1, a collective
    /// takeover. Each branch also needs its unlock flag.
    /// </summary>
    void conflictTurn()
    {

        Block b;

        if (rentOn && turns % 3 == 0)
        {
            // Rent control targets the unlocked, non-cool block nearest the agent whose price is
            // under RENT_CONTROL_PRICE; owned blocks qualify. It adds CONFLICT_RENT and caps that
            // block's price at 6.
            b = findBlockBelow(RENT_CONTROL_PRICE, true);

            if (b != null)
            {

                if (storyState == "game" && story.Contains("conflict4"))
                {
                    storyState = "conflict4";
                }

                conflict += CONFLICT_RENT;
                conflictBar.GetComponent<UIColor>().flashColor(Color.white);
                b.rentControlPrice = RENT_CONTROL_PRICE;
                audioSource.PlayOneShot(G.conflictRent, 0.1f * VOLUME_ONE_SHOT);
                // The cap marker hovers at the height a price of 6 would give the building, plus
                // the block's RENT_HOVER offset.
                b.rentControlHeight = ((RENT_CONTROL_PRICE / b.PRICE_HEIGHT) * b.NATIVE_HEIGHT) + b.RENT_HOVER;
                b.rentControl.transform.position = new Vector3(b.transform.position.x, 10, b.transform.position.z);
                b.rentControl.transform.localScale = new Vector3(1, 1, 1);
            }
        }

        if (publicOn && turns % 3 == 1)
        {
            // Collective takeovers consider only unowned blocks priced under 6. moveAgent then
            // skips them and trades refuse them, so their prices no longer change.
            b = findBlockBelow(RENT_CONTROL_PRICE, false);

            if (b != null)
            {
                if (storyState == "game" && story.Contains("conflict5"))
                {
                    storyState = "conflict5";
                }

                conflict += CONFLICT_PUBLIC;
                conflictBar.GetComponent<UIColor>().flashColor(Color.white);
                audioSource.PlayOneShot(G.conflictPublic, 0.1f * VOLUME_ONE_SHOT);
                b.publicHousing = true;
                b.protectedHousing.SetActive(true);
                b.protectedHousing.transform.localScale = new Vector3(b.protectedHousing.transform.localScale.x, 20f, b.protectedHousing.transform.localScale.z);
                b.changeGradient(G.PUBLIC_LIGHT, G.PUBLIC);

                // During the conflict ending, each new collective block is linked by a trail from
                // the previous one, chaining them across the board.
                if (CUTSCENE)
                {
                    if (lastActedBlock != null)
                    {
                        createConnection(lastActedBlock, b);
                    }

                    lastActedBlock = b;
                }
            }
        }

        // A new spark appears only when sparks are on, there is no cool block and the respawn
        // delay has run out.
        if (sparkOn && coolBlock == null && turns % 3 == 2 && weirdRespawn <= 0)
        {
            createSpark();
        }
    }


    /// <summary>
    /// Ends a turn. It recolours every unowned, non-collective block by affordability, recomputes
    /// assetsValue and counts down speculation locks. It then unlocks story and conflict steps by
    /// wealth and profit and calls narration once.
    /// </summary>
    void turn()
    {

        assetsValue = 0f;

        for (int r = 0; r < ROWS; r++)
        {
            for (int c = 0; c < COLS; c++)
            {
                Block b = GameObject.Find(c + "-" + r).GetComponent<Block>();

                if (!b.owned && !b.publicHousing)
                {
                    if (b.price <= cash)
                    {
                        b.changeGradient(G.NEUTRAL_LIGHT, G.NEUTRAL);
                    }
                    else
                    {
                        b.changeGradient(G.INACCESSIBLE_LIGHT, G.INACCESSIBLE);
                    }
                }
                else if (b.owned)
                {
                    assetsValue += b.price;
                }

                // Pip i stays visible while i is below the remaining lock turns: 2 remaining shows
                // pips o0 and o1 and hides o2.
                if (b.antiSpeculationTurns > 0)
                {
                    b.antiSpeculationTurns -= 1;
                    for (int i = 0; i < 3; i++)
                    {
                        GameObject n = b.antiSpeculation.transform.Find("o" + i).gameObject;

                        if (i > b.antiSpeculationTurns - 1)
                        {
                            n.SetActive(false);
                        }
                        else
                        {
                            n.SetActive(true);
                        }
                    }
                }
            }
        }

        // Unlocks are only checked while the story is idle and no clip plays. Each one needs the
        // previous phase's line to have been told: sparks after 20 turns, conflict above 46 with
        // sparks on, speculation above 52.5, rent control above 85 and collective blocks above
        // 117.5.
        if (storyState == "game" && !voicePlaying)
        {
            if (turns > 20 && story.Contains("spark1"))
            {
                storyState = "spark1";
            }

            if (cash + assetsValue > CONFLICT_T && sparkOn && !conflictOn)
            {
                storyState = "conflict1";
                bar2.GetComponent<UnityEngine.UI.Image>().enabled = true;
                conflictBar.GetComponent<UnityEngine.UI.Image>().enabled = true;
                // Conflict starts at 10 instead of 0 so the bar is visible as soon as it is
                // revealed.
                conflict = 10;
                conflictOn = true;
                audioSource.PlayOneShot(G.conflict0, 1f * VOLUME_ONE_SHOT);
            }

            if (cash + assetsValue > SPECULATION_T && conflictOn && !story.Contains("conflict1"))
            {
                speculationOn = true;
            }

            if (cash + assetsValue > RENT_CONTROL_T && speculationOn && !story.Contains("conflict3"))
            {
                rentOn = true;
            }

            if (cash + assetsValue > PUBLIC_T && rentOn && !story.Contains("conflict4"))
            {
                publicOn = true;
            }

            // As wealth grows, new purchases are locked for longer: two extra turns above 85 and
            // three above 117.5.
            if (cash + assetsValue > RENT_CONTROL_T)
            {
                antiSpeculationTurns = 2;
            }

            if (cash + assetsValue > PUBLIC_T)
            {
                antiSpeculationTurns = 3;
            }
        }


        if (storyState == "game" && profit > 10 && story.Contains("goodTransaction0"))
        {
            storyState = "goodTransaction0";
        }

        // && binds tighter than ||: this fires for small profit with cash under 10, or for a total
        // loss worse than −10, and only after 10 turns.
        if (profit < 5 && cash < 10 || profit < -10)
        {
            if (turns > 10 && storyState == "game" && story.Contains("badTransaction0"))
            {
                storyState = "badTransaction0";
            }
        }

        narration();
    }

    /// <summary>
    /// Recomputes assetsValue from owned block prices without the recolouring and lock countdown
    /// done in turn(); trades call it so that the bars update straight away.
    /// </summary>
    public void recalculateAssets()
    {
        assetsValue = 0f;

        for (int r = 0; r < ROWS; r++)
        {
            for (int c = 0; c < COLS; c++)
            {
                Block b = GameObject.Find(c + "-" + r).GetComponent<Block>();

                if (b.owned)
                {
                    assetsValue += b.price;
                }
            }
        }
    }

    /// <summary>
    /// Starts a turn without trading, only between turns and, in the tutorial, only at the
    /// "waitToWait" step. It shows the hourglass in place of the button, runs conflictTurn and
    /// starts the agent.
    /// </summary>
    public void wait()
    {

        if (turnCounter <= 0)
        {
            if (!TUTORIAL || (TUTORIAL && tutorialString == "waitToWait"))
            {
                hourGlass.SetActive(true);
                waitButton.SetActive(false);
                turnCounter = TURN_FRAMES;
                conflictTurn();
                audioSource.PlayOneShot(G.waitGrowth, 0.6f * VOLUME_ONE_SHOT);
                hotSpot.play();

                if (tutorialString == "waitToWait")
                {
                    helpText.enabled = false;
                    tutorialString = "waitClicked";
                }


                // WAIT_COST is 0 as set in Awake, so waiting currently costs nothing; the clamp
                // keeps cash from going negative if it is ever raised.
                cash -= WAIT_COST;

                if (cash < 0)
                {
                    cash = 0;
                }

            }

        }
    }

    /// <summary>
    /// Sets and clears waitButtonRoll, the flag recording whether the pointer is over the wait
    /// button.
    /// </summary>
    public void waitRoll()
    {
        waitButtonRoll = true;
    }

    public void waitRollOut()
    {
        waitButtonRoll = false;
    }

    /// <summary>
    /// Runs once per turn frame (and during the tutorial and cutscenes). It steers the agent away
    /// from the nearest plane edge or lets it wander, pushes it back inside if it has crossed an
    /// edge, decays the cool block's attraction and applies the prestige influence of the agent and
    /// the cool block to every block.
    /// </summary>
    public void moveAgent(Agent a)
    {
        Vector3 target = new Vector3(0f, 0f, 0f);
        float distance = Mathf.Infinity;
        // Signed distance to each of the four edges, positive inside the plane; the edge with the
        // smallest absolute distance becomes the steering target.
        float d = MARGIN_BOTTOM - a.transform.position.x;

        if (Mathf.Abs(d) < Mathf.Abs(distance))
        {
            distance = d;
            target = new Vector3(MARGIN_BOTTOM, a.transform.position.y, a.transform.position.z);
        }

        d = a.transform.position.x - MARGIN_TOP;

        if (Mathf.Abs(d) < Mathf.Abs(distance))
        {
            distance = d;
            target = new Vector3(MARGIN_TOP, a.transform.position.y, a.transform.position.z);
        }

        d = a.transform.position.z - MARGIN_LEFT;

        if (Mathf.Abs(d) < Mathf.Abs(distance))
        {
            distance = d;
            target = new Vector3(a.transform.position.x, a.transform.position.y, MARGIN_LEFT);
        }

        d = MARGIN_RIGHT - a.transform.position.z;

        if (Mathf.Abs(d) < Mathf.Abs(distance))
        {
            distance = d;
            target = new Vector3(a.transform.position.x, a.transform.position.y, MARGIN_RIGHT);
        }

        // Near an edge, the target is converted to local space to tell which side it lies on, and
        // the agent turns away from it. Once it is outside (negative distance) it does not turn,
        // and the clamps below push it back.
        if (Mathf.Abs(distance) < MARGIN_DISTANCE || distance < 0)
        {
            Vector3 mult = a.transform.InverseTransformPoint(target);

            float jump = G.map(Mathf.Abs(distance), MARGIN_DISTANCE, 0, 0, MARGIN_STEERING);

            if (mult.x > 0)
            {
                if (distance > 0)
                {
                    a.transform.rotation = Quaternion.Euler(0, a.transform.rotation.eulerAngles.y - jump, 0);
                }
            }
            else
            {
                if (distance > 0)
                {
                    a.transform.rotation = Quaternion.Euler(0, a.transform.rotation.eulerAngles.y + jump, 0);
                }
            }
        }
        else
        {
            if (!TUTORIAL)
            {
                // Away from the edges, the agent wanders by Perlin noise of up to ±1.5° per frame.
                // cycles / 100 is integer division, so the noise input changes every 100 frames.
                float noise = (Mathf.PerlinNoise(a.transform.position.x, a.transform.position.y * (cycles / 100)) - 0.5f) * 3;
                a.transform.rotation = Quaternion.Euler(0, a.transform.rotation.eulerAngles.y + noise, 0);
            }
        }


        // An agent past an edge is moved back to 0.5 units inside it.
        if (a.transform.position.x > MARGIN_BOTTOM)
        {
            a.transform.position = new Vector3(MARGIN_BOTTOM - 0.5f, a.transform.position.y, a.transform.position.z);
        }

        if (a.transform.position.x < MARGIN_TOP)
        {
            a.transform.position = new Vector3(MARGIN_TOP + 0.5f, a.transform.position.y, a.transform.position.z);
        }

        if (a.transform.position.z > MARGIN_RIGHT)
        {
            a.transform.position = new Vector3(a.transform.position.x, a.transform.position.y, MARGIN_RIGHT - 0.5f);
        }

        if (a.transform.position.z < MARGIN_LEFT)
        {
            a.transform.position = new Vector3(a.transform.position.x, a.transform.position.y, MARGIN_LEFT + 0.5f);
        }

        // Attraction fades by 0.2 per call, so the starting 60 lasts 300 frames, five turns of 60.
        // Only whether it is above zero matters below; the added strength uses the constant
        // COOL_ATTRACTION.
        if (coolBlock != null)
        {
            coolBlock.coolAttraction -= 0.2f;

            if (coolBlock.coolAttraction < 0f)
            {
                coolBlock.coolAttraction = 0f;
            }
        }

        for (int r = 0; r < ROWS; r++)
        {
            for (int c = 0; c < COLS; c++)
            {
                Block neighbour = GameObject.Find(c + "-" + r).GetComponent<Block>();

                // A recovering block only counts down its recovery here and receives no influence.
                if (neighbour.recovery > 0)
                {
                    neighbour.recovery -= 1;
                    continue;
                }

                if (neighbour.publicHousing) continue;

                float influence = 0f;
                float coolInfluence = 0f;

                // The cool block raises prestige within COOL_RANGE of itself but not its own.
                if (coolBlock != null && neighbour != coolBlock && coolBlock.coolAttraction > 0)
                {
                    float cd = Vector3.Distance(coolBlock.transform.position, neighbour.transform.position);

                    if (cd < COOL_RANGE)
                    {
                        coolInfluence = G.map(cd, COOL_RANGE, 0, 0, COOL_ATTRACTION / 1000);
                    }
                }

                d = Vector3.Distance(a.transform.position, neighbour.transform.position);

                if (d < a.RANGE)
                {
                    influence = G.map(d, a.RANGE, 0, 0, a.influence);
                }

                // Influences add on top of the current prestige each frame; updatePrestige then
                // applies the caps, rent control and bursts.
                float newPrestige = neighbour.prestige + influence + coolInfluence;
                updatePrestige(neighbour, newPrestige);

            }
        }

    }

    /// <summary>
    /// Applies a new prestige value to a block and updates its price, then handles cool caps,
    /// rent-control caps, small-building growth and bursts.
    /// </summary>
    public void updatePrestige(Block b, float newPrestige)
    {
        // A cool block's prestige is capped at two thirds of BURST_PRESTIGE, about 6.67 (a price
        // near 10.1), so it never reaches the burst check.
        if (b.cool && newPrestige > BURST_PRESTIGE / 3 * 2)
        {
            newPrestige = (BURST_PRESTIGE / 3) * 2;
        }



        b.price = calculatePrice(newPrestige);

        // When the new price exceeds a rent cap, the price is pinned to the cap and prestige is
        // not stored, so it stays frozen. With a divider of 2.1 and a cap of 6, prestige stays at
        // or below 2.1 × √6 ≈ 5.14 and the block cannot burst.
        if (b.rentControlPrice > 0f && b.price > b.rentControlPrice)
        {
            float noise = Mathf.PerlinNoise(Time.realtimeSinceStartup, b.row * b.col) / 10;
            b.rentControl.transform.localScale = new Vector3(b.RENT_CONTROL_SCALE * 1.5f + noise, b.RENT_CONTROL_SCALE, b.RENT_CONTROL_SCALE * 1.5f + noise);
            b.price = b.rentControlPrice;
        }
        else
        {
            b.prestige = newPrestige;
        }

        // A small building whose prestige passes PRESTIGE_SMALL is rebuilt through changeBuilding
        // and flattened on y.
        if (b.small && b.prestige > b.PRESTIGE_SMALL && !b.cool)
        {
            b.changeBuilding(string.Empty);
            b.transform.localScale = new Vector3(b.transform.localScale.x, 0.01f, b.transform.localScale.z);
        }

        // Above BURST_PRESTIGE an enabled block bursts and drops to MIN_PRESTIGE, priced at the
        // floor of 3, then ignores influence for RECOVERY_FRAMES. Owning it costs 5 profit. A
        // disabled block is instead pinned at 10, priced near 22.7.
        if (b.prestige > BURST_PRESTIGE && !b.cool)
        {
            if (b.enabled)
            {
                if (b.owned)
                {
                    audioSource.PlayOneShot(G.burstOwned, 1f * VOLUME_ONE_SHOT);
                    profit -= 5;
                }
                else
                {
                    G.playRandomSound(G.burstFX, 0.3f);
                }

                b.burst();
                b.prestige = MIN_PRESTIGE;
                b.price = calculatePrice(b.prestige);
                b.recovery = RECOVERY_FRAMES;
            }
            else
            {
                b.prestige = BURST_PRESTIGE;
                b.price = calculatePrice(b.prestige);
            }
        }
    }

    /// <summary>
    /// Maps prestige to price as (p / PRESTIGE_DIVIDER) ^ PRICE_EXP with a floor of BASE_PRICE: 4.5
    /// gives (4.5 / 2.1)² ≈ 4.59, while 1 gives 0.23, raised to 3.
    /// </summary>
    public float calculatePrice(float p)
    {
        float price = Mathf.Pow(p / PRESTIGE_DIVIDER, PRICE_EXP);

        if (price < BASE_PRICE)
        {
            price = BASE_PRICE;
        }

        return price;
    }

    /// <summary>
    /// Returns the candidate nearest the agent, or null if there is none. Candidates are blocks
    /// with no rent cap, no lock, not collective, not cool, priced strictly below price and, unless
    /// canBeOwned, unowned. It also stores each block's distance to the agent in hotSpotDistance.
    /// </summary>
    public Block findBlockBelow(float price, bool canBeOwned)
    {
        List<Block> bl = new List<Block>();

        for (int r = 0; r < ROWS; r++)
        {
            for (int c = 0; c < COLS; c++)
            {
                Block b = GameObject.Find(c + "-" + r).GetComponent<Block>();
                b.hotSpotDistance = Vector3.Distance(hotSpot.transform.position, b.transform.position);

                if (b.rentControlPrice == 0f)
                {
                    if (!b.owned || canBeOwned)
                    {
                        if (b.antiSpeculationTurns == 0 && !b.publicHousing && b.price < price && !b.cool)
                        {
                            bl.Add(b);
                        }
                    }
                }

            }
        }

        // OrderBy is a stable sort, so among equally distant blocks the first in row-major scan
        // order wins.
        List<Block> ordered = bl.OrderBy(block => byDistance(block.transform.position)).ToList();

        if (ordered.Count == 0)
        {
            return null;
        }
        else
        {
            return ordered[0];
        }
    }

    float byDistance(Vector3 pos)
    {
        return Vector3.Distance(hotSpot.transform.position, pos);
    }

    /// <summary>
    /// Replaces any existing spark with one on a random poor block, one with prestige at most 3
    /// that is unowned, uncapped and not collective and has at least two poor orthogonal
    /// neighbours. If no block qualifies, no spark is placed.
    /// </summary>
    public void createSpark()
    {
        if (spark != null)
        {
            spark.destroyPixels();
            Destroy(spark.gameObject);
            spark = null;
        }

        List<Block> bl = new List<Block>();

        for (int r = 0; r < ROWS; r++)
        {
            for (int c = 0; c < COLS; c++)
            {
                Block b = GameObject.Find(c + "-" + r).GetComponent<Block>();
                List<Block> neighbors = getNeighbors(b);

                if (b.prestige <= POOR && !b.owned && b.rentControlPrice == 0f && !b.publicHousing)
                {
                    int c2 = 0;
                    for (int i = 0; i < neighbors.Count; i++)
                    {
                        if (neighbors[i].prestige <= POOR)
                        {
                            c2 += 1;
                        }
                    }

                    if (c2 >= 2)
                    {
                        bl.Add(b);
                    }
                }
            }
        }

        if (bl.Count > 0)
        {
            sparkBlock = bl[UnityEngine.Random.Range(0, bl.Count)];
            spark = Instantiate(sparkPrefab);
            spark.transform.localPosition = G.getPosition(sparkBlock.row, sparkBlock.col, 0);
        }
    }

    /// <summary>
    /// Returns the existing left, right, lower and upper neighbours by name lookup. Off-grid names
    /// such as "-1-3" match no block, so edge blocks get three neighbours and corners two.
    /// </summary>
    public List<Block> getNeighbors(Block b)
    {
        List<Block> bl = new List<Block>();
        int r = b.row;
        int c = b.col - 1;
        GameObject bg = GameObject.Find(c + "-" + r);

        if (bg != null)
        {
            Block bl2 = bg.GetComponent<Block>();
            bl.Add(bl2);
        }

        r = b.row;
        c = b.col + 1;
        bg = GameObject.Find(c + "-" + r);

        if (bg != null)
        {
            Block bl2 = bg.GetComponent<Block>();
            bl.Add(bl2);
        }

        r = b.row - 1;
        c = b.col;
        bg = GameObject.Find(c + "-" + r);

        if (bg != null)
        {
            Block bl2 = bg.GetComponent<Block>();
            bl.Add(bl2);
        }

        r = b.row + 1;
        c = b.col;
        bg = GameObject.Find(c + "-" + r);

        if (bg != null)
        {
            Block bl2 = bg.GetComponent<Block>();
            bl.Add(bl2);
        }

        return bl;
    }
}
