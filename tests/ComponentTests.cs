/*
 * Checks single components one at a time. Each test starts from Engine.Reset and steps frames with
 * Engine.Frame, then compares meshes, line points, coloured text, materials or transforms with
 * values worked out in the test. The helpers build shared fixtures: a box mesh, per-letter colour
 * tags and a coin with a ten-frame life. One test runs the whole game through Play, and the last
 * two check static helpers without any frame.
 */
using System;
using System.IO;
using PrimitiveUI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ComponentTests
{
    /// <summary>
    /// Compares to four decimal places, so float rounding from trigonometry does not fail a check.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.Equal(expected.x, actual.x, 4);
        Assert.Equal(expected.y, actual.y, 4);
        Assert.Equal(expected.z, actual.z, 4);
    }

    /// <summary>
    /// The tests later read the deformed result back through MeshFilter.mesh.
    /// </summary>
    static GameObject Boxed(string name, Vector3 min, Vector3 max)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<MeshFilter>().sharedMesh = Mesh.Box(min, max);
        return go;
    }

    /// <summary>
    /// Wraps each character in its own colour tag, which is the form the text effects produce once
    /// letters are coloured one by one.
    /// </summary>
    static string Colored(string hex, string s)
    {
        string result = string.Empty;
        foreach (char c in s) result += "<color=#" + hex + ">" + c + "</color>";
        return result;
    }

    /// <summary>
    /// Uses block centre (3, 0, 4), distance 1, and life and MAX_LIFE both 10, so one frame leaves
    /// nine tenths of the life.
    /// </summary>
    static Coin MakeCoin(bool up, GameObject cube)
    {
        GameObject go = new GameObject("coin", typeof(TrailRenderer));
        go.GetComponent<TrailRenderer>().material = new Material("trail");
        Coin coin = go.AddComponent<Coin>();
        coin.up = up;
        coin.cube = cube;
        coin.blockCenter = new Vector3(3, 0, 4);
        coin.distance = 1;
        coin.MAX_LIFE = coin.life = 10;
        return coin;
    }

    [Fact]
    public void TwistRotatesEachVertexAroundTheAxisByItsDistanceAlongIt()
    {
        Engine.Reset();
        GameObject go = Boxed("twist", -Vector3.one, Vector3.one);
        go.AddComponent<Twist>().twistAngle = 90;
        Engine.Frame();

        Vector3[] before = Mesh.Box(-Vector3.one, Vector3.one).vertices;
        Vector3[] after = go.GetComponent<MeshFilter>().mesh.vertices;
        for (int i = 0; i < 8; i++)
        {
            Vector3 v = before[i];
            // The expected turn is z/√3 of 90 degrees about the z axis, with z kept. A corner with
            // z = 1 turns by about 51.96 degrees.
            float a = v.z / Mathf.Sqrt(3) * 90 * Mathf.Deg2Rad;
            Near(new Vector3(v.x * Mathf.Cos(a) - v.y * Mathf.Sin(a), v.x * Mathf.Sin(a) + v.y * Mathf.Cos(a), v.z), after[i]);
        }
    }

    [Fact]
    public void BendCurvesTheMeshAlongZOntoACircleOfRadiusOneOverForce()
    {
        Engine.Reset();
        GameObject go = Boxed("bend", -Vector3.one, Vector3.one);
        go.AddComponent<Bend>().force = 0.5f;
        Engine.Frame();

        Vector3[] before = Mesh.Box(-Vector3.one, Vector3.one).vertices;
        Vector3[] after = go.GetComponent<MeshFilter>().mesh.vertices;
        for (int i = 0; i < 8; i++)
        {
            Vector3 v = before[i];
            // The radius is 1/0.5 = 2, widened to 2 + x, and the arc angle is π/2 + 0.5·z. At z =
            // 0, sin is 1 and cos is 0, so the vertex stays at (x, y, 0).
            float rad = Mathf.PI / 2 + 0.5f * v.z;
            Near(new Vector3(Mathf.Sin(rad) * (2 + v.x) - 2, v.y, -Mathf.Cos(rad) * (2 + v.x)), after[i]);
        }
    }

    [Fact]
    public void BezierLaysTheQuadraticCurveOnTheLine()
    {
        Engine.Reset();
        Bezier bezier = new GameObject("bezier").AddComponent<Bezier>();
        bezier.middle = new Vector3(1, 2, 0);
        bezier.end = new Vector3(2, 0, 0);
        bezier.numberOfPoints = 5;
        Engine.Frame();

        LineRenderer line = bezier.GetComponent<LineRenderer>();
        Assert.Equal(5, line.positionCount);
        // With the start at the origin, t = 0.25 gives 2·0.75·0.25·(1, 2, 0) + 0.0625·(2, 0, 0) =
        // (0.5, 0.75, 0), and t = 0.5 gives (1, 1, 0).
        Near(new Vector3(0.5f, 0.75f, 0), line.GetPosition(1));
        Near(new Vector3(1, 1, 0), line.GetPosition(2));
        Near(bezier.end, line.GetPosition(4));
    }

    [Fact]
    public void CurveTrailGrowsOnePointEveryFrameDelayFrames()
    {
        Engine.Reset();
        CurveTrail trail = new GameObject("trail").AddComponent<CurveTrail>();
        trail.middle = new Vector3(1, 2, 0);
        trail.end = new Vector3(2, 0, 0);
        trail.numberOfPoints = 5;
        LineRenderer line = trail.GetComponent<LineRenderer>();

        // One point after four frames and two after eight, so a point is added every fourth frame.
        // After 48 frames the count stops at numberOfPoints.
        for (int i = 0; i < 4; i++) Engine.Frame();
        Assert.Equal(1, line.positionCount);
        for (int i = 0; i < 4; i++) Engine.Frame();
        Assert.Equal(2, line.positionCount);
        Near(new Vector3(0.5f, 0.75f, 0), line.GetPosition(1));
        for (int i = 0; i < 40; i++) Engine.Frame();
        Assert.Equal(5, line.positionCount);
    }

    [Fact]
    public void AutoTypeFadesNewLettersInFromTheSkyColourToWhite()
    {
        Engine.Reset();
        Console.SetError(TextWriter.Null);
        GameObject go = new GameObject("auto", typeof(Text));
        go.GetComponent<Text>().text = "abcdef";
        go.AddComponent<AutoType>().Type();

        Engine.Frame();
        // After one frame the first letter has the sky colour 3B4C64FF, b has started and the text
        // ends there. Eight frames in all bring every letter to white.
        Assert.StartsWith("<color=#3B4C64FF>a</color><color=#", go.GetComponent<Text>().text);
        Assert.EndsWith(">b</color>", go.GetComponent<Text>().text);
        for (int i = 0; i < 7; i++) Engine.Frame();
        Assert.Equal(Colored("FFFFFFFF", "abcdef"), go.GetComponent<Text>().text);
    }

    [Fact]
    public void FadingTextRaisesTheAlphaOfLettersBehindItsCursor()
    {
        Engine.Reset();
        GameObject go = new GameObject("fading", typeof(Text));
        go.GetComponent<Text>().text = "abcdef";
        FadingText fading = go.AddComponent<FadingText>();
        fading.trailLength = 5;
        fading.Type();
        // Type hides the whole text in one tag with alpha 00 before any frame runs.
        Assert.Equal("<color=#FFFFFF00>abcdef</color>", go.GetComponent<Text>().text);

        Engine.Frame();
        // One frame raises a to 0x66 and b to 0x33, which are steps of 51, a fifth of 255 for
        // trailLength 5. Six frames make every letter opaque.
        Assert.Equal(Colored("FFFFFF66", "a") + Colored("FFFFFF33", "b") + Colored("FFFFFF00", "cdef"), go.GetComponent<Text>().text);
        for (int i = 0; i < 5; i++) Engine.Frame();
        Assert.Equal(Colored("FFFFFFFF", "abcdef"), go.GetComponent<Text>().text);
    }

    [Fact]
    public void TypingTextRevealsTheStoryThenHighlightsItsKeyword()
    {
        Play.Start();
        Play.Do("run 1");
        string message = "Build your fortunes";
        Play.Main.storyText.text = message;
        TypingText typing = Play.Main.storyText.GetComponent<TypingText>();
        typing.stateId = "intro4";
        typing.Type();

        Play.Do("run 3");
        // Three frames show "Build " fully. The rest is present but transparent.
        Assert.Equal("<color=#FFFFFFFF>Build </color><color=#FFFFFF00>your fortunes</color>", Play.Main.storyText.text);
        Play.Do("run 10");
        // Later the keyword gets colour EC97F1FF, while the words before it stay white.
        Assert.Contains("<color=#EC97F1FF>fortunes</color>", Play.Main.storyText.text);
        Assert.StartsWith("<color=#FFFFFFFF>Build your </color>", Play.Main.storyText.text);
    }

    [Fact]
    public void UIColorFlashesThenEasesBackToItsNativeColour()
    {
        Engine.Reset();
        GameObject go = new GameObject("bar", typeof(Image));
        Image image = go.GetComponent<Image>();
        image.color = new Color(0.2f, 0.4f, 0.6f);
        UIColor uiColor = go.AddComponent<UIColor>();
        Engine.Frame();

        uiColor.flashColor(new Color(1, 0, 0));
        Engine.Frame();
        // One frame after the flash the colour is 95% flash and 5% native: red 0.95 + 0.05·0.2 =
        // 0.96, green 0.05·0.4 = 0.02, blue 0.05·0.6 = 0.03.
        Assert.Equal(0.96f, image.color.r, 4);
        Assert.Equal(0.02f, image.color.g, 4);
        Assert.Equal(0.03f, image.color.b, 4);
        for (int i = 0; i < 200; i++) Engine.Frame();
        Assert.True(image.color == new Color(0.2f, 0.4f, 0.6f));
    }

    [Fact]
    public void SetRenderQueuePutsTheFirstMaterialInQueue2090OnAwake()
    {
        Engine.Reset();
        GameObject go = new GameObject("queued", typeof(MeshRenderer));
        go.GetComponent<MeshRenderer>().materials = new[] { new Material("a"), new Material("b") };
        go.AddComponent<SetRenderQueue>();

        // No frame has run, so adding the component alone sets the queue, and only on the first
        // material.
        Material[] materials = go.GetComponent<MeshRenderer>().materials;
        Assert.Equal(2090, materials[0].renderQueue);
        Assert.Equal(2000, materials[1].renderQueue);
    }

    [Fact]
    public void BlendShapeWeightsFollowTheSinesOfAAndB()
    {
        Engine.Reset();
        GameObject go = new GameObject("weird", typeof(SkinnedMeshRenderer));
        SkinnedMeshRenderer skin = go.GetComponent<SkinnedMeshRenderer>();
        skin.sharedMesh = Mesh.Box(Vector3.zero, Vector3.one);
        skin.sharedMesh.AddBlendShapeFrame("a", 100, null, null, null);
        skin.sharedMesh.AddBlendShapeFrame("b", 100, null, null, null);
        blendShape shape = go.AddComponent<blendShape>();
        shape.a = Mathf.PI / 6;
        shape.b = -Mathf.PI / 6;
        Engine.Frame();

        // Each weight is 50 + 50·sin of its value: sin(π/6) = 0.5 gives 75, and sin(−π/6) = −0.5
        // gives 25.
        Assert.Equal(75, skin.GetBlendShapeWeight(0), 3);
        Assert.Equal(25, skin.GetBlendShapeWeight(1), 3);
    }

    [Fact]
    public void SparkSpawnsFourDelayedPixelsOnACircle()
    {
        Engine.Reset();
        GameObject pixel = new GameObject("pixel", typeof(Rigidbody), typeof(MeshRenderer), typeof(SparkPixel));
        pixel.GetComponent<MeshRenderer>().material = new Material("pixel");
        // Registers the pixel as a prefab for Spark to clone.
        Engine.MakePrefab(pixel);
        Spark spark = new GameObject("spark").AddComponent<Spark>();
        spark.sparkPixelPrefab = pixel.GetComponent<SparkPixel>();
        Engine.Frame();

        Assert.Equal(4, spark.transform.childCount);
        for (int n = 0; n < 4; n++)
        {
            Transform child = spark.transform.GetChild(n);
            // Pixel n sits at angle n·90° on a circle of radius 0.3 at height 1, and waits 6·n
            // frames: delays 0, 6, 12 and 18.
            Near(new Vector3(Mathf.Cos(n * Mathf.PI / 2) * 0.3f, 1, Mathf.Sin(n * Mathf.PI / 2) * 0.3f), child.localPosition);
            Assert.Equal(n * 6, child.GetComponent<SparkPixel>().delay);
        }
        spark.destroyPixels();
        Engine.Frame();
        Assert.Equal(0, spark.transform.childCount);
    }

    [Fact]
    public void SparkPixelRisesThenRestartsAtMinHeightPastMaxHeight()
    {
        Engine.Reset();
        UnityEngine.Random.InitState(1);
        GameObject go = new GameObject("pixel", typeof(Rigidbody), typeof(MeshRenderer));
        go.GetComponent<MeshRenderer>().material = new Material("pixel");
        go.transform.position = new Vector3(0, 0.2f, 0);
        SparkPixel pixel = go.AddComponent<SparkPixel>();

        for (int i = 0; i < 3; i++) Engine.Frame();
        Assert.Equal(0.2f, go.GetComponent<Rigidbody>().velocity.y, 4);
        // Three frames keep the upward speed at 0.2 and raise the pixel by 4·6/3600 above 0.2.
        Assert.Equal(0.2f + 4 * 6 / 3600f, go.transform.position.y, 4);

        // Above its top height, the next frame sends it back to 0.2 with speed 4/60, zero scale
        // and a new delay between 9 and 58.
        go.transform.position = new Vector3(0, 4.5f, 0);
        Engine.Frame();
        Assert.Equal(0.2f, go.transform.position.y, 2);
        Assert.Equal(4 / 60f, go.GetComponent<Rigidbody>().velocity.y, 4);
        Near(Vector3.zero, go.transform.localScale);
        Assert.InRange(pixel.delay, 9, 58);
    }

    [Fact]
    public void CoinsCircleAndFallOrRiseThenDestroyThemselves()
    {
        Engine.Reset();
        new GameObject("Main", typeof(AudioSource));
        G.Init();
        GameObject cube = new GameObject("cube");
        cube.transform.position = new Vector3(-1, 0, 5);
        Coin down = MakeCoin(false, cube);
        Coin up = MakeCoin(true, cube);

        Engine.Frame();
        float c = Mathf.Cos(4 * Mathf.Deg2Rad), s = Mathf.Sin(4 * Mathf.Deg2Rad);
        // After one frame both coins have turned 4° at distance 1 around their centre: blockCenter
        // for the falling coin, the cube for the rising one. With life 9 of 10, the heights are
        // 10·sin(0.9·π/2) and 10·(1 − cos(0.1·π/2)).
        Near(new Vector3(3 + c, 10 * Mathf.Sin(0.9f * Mathf.PI / 2), 4 + s), down.transform.position);
        Near(new Vector3(-1 + c, 10 * (1 - Mathf.Cos(0.1f * Mathf.PI / 2)), 5 + s), up.transform.position);
        for (int i = 0; i < 9; i++) Engine.Frame();
        // Ten frames use up the life, and both coins are destroyed.
        Assert.True(down == null);
        Assert.True(up == null);
    }

    [Fact]
    public void AgentMovesAlongItsHeadingOnlyOncePlayed()
    {
        Engine.Reset();
        GameObject go = new GameObject("agent");
        go.transform.position = new Vector3(1, 0, 2);
        go.transform.rotation = Quaternion.Euler(0, 30, 0);
        Agent agent = go.AddComponent<Agent>();

        Engine.Frame();
        Near(new Vector3(1, 0, 2), go.transform.position);
        agent.play();
        for (int i = 0; i < 3; i++) Engine.Frame();
        // Each frame moves 1/60 along the 30° heading, x by sin 30° = 0.5 and z by cos 30°, three
        // times.
        Near(new Vector3(1 + 3 * 0.5f / 60, 0, 2 + 3 * Mathf.Cos(Mathf.PI / 6) / 60), go.transform.position);
    }

    [Fact]
    public void DefaultStrokeStyleIsOneSharedThinWhiteRelativeStroke()
    {
        StrokeStyle style = StrokeStyle.defaultStrokeStyle;
        Assert.True(style.color == Color.white);
        Assert.Equal(0.04f, style.thickness);
        Assert.Equal(StrokeScaleMode.Relative, style.scaleMode);
        Assert.Same(style, StrokeStyle.defaultStrokeStyle);
    }

    [Fact]
    public void GMapsConvertsHexColoursAndPlacesGridCells()
    {
        // map is a linear remap without clamping, so 15 on 0..10 gives 150. Reversed ranges work
        // on either side: 2 onto 1..0 gives 0.8, and 7.5 on 10..0 gives 0.25.
        Assert.Equal(50, G.map(5, 0, 10, 0, 100), 4);
        Assert.Equal(150, G.map(15, 0, 10, 0, 100), 4);
        Assert.Equal(0.8f, G.map(2, 0, 10, 1, 0), 4);
        Assert.Equal(0.25f, G.map(7.5f, 10, 0, 0, 1), 4);

        // Six hex digits read as opaque and come back with FF. Eight digits keep their alpha, 80
        // being 128/255.
        Assert.Equal("EC97F1FF", G.ColorToHexAlpha(G.HexToColor("EC97F1")));
        Assert.Equal("0A1F3D80", G.ColorToHexAlpha(G.HexToColor("0A1F3D80")));
        Assert.Equal(128 / 255f, G.HexToColor("EC97F180").a, 5);
        Assert.Equal("FF003300", G.ColorToHexAlpha(new Color(1, 0, 0.2f, 0)));

        Near(new Vector3(3, 0.5f, 4.5f), G.getPosition(2, 3, 0.5f));
    }
}
