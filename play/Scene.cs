/*
 * Build is the loader that Host registers for "game". It runs inside Engine's loading phase, so it
 * reads the cheats and exhibition flags that Host set just before. It creates the objects that
 * scripts look up by name and fills main's inspector fields with UI components and prefabs. It
 * also parks template objects far from the city at AWAY. Objects turned into prefabs are taken out
 * of the scene by Engine.MakePrefab, so only their clones get messages.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// The scene "game", as Unity's editor would hold it: the objects the scripts find by name, the building
// templates, and the prefabs and fields that main's inspector hands it. The art is blank placeholder boxes.
public static class Scene
{
    public static bool cheats;
    public static bool exhibition;
    /// <summary>
    /// Spot where the sky, the building templates and the weird object are parked, off the grid.
    /// </summary>
    static readonly Vector3 AWAY = new Vector3(-40f, 0f, -40f);

    public static void Build()
    {
        // Made only when none is found, so a PermaVars that survived an earlier load is not
        // duplicated.
        if (GameObject.Find("PermaVars") == null) new GameObject("PermaVars", typeof(PermaVars));

        GameObject mainObject = new GameObject("Main", typeof(AudioSource));
        // Engine holds back Awake while a scene is loading. All the fields of main set below are
        // therefore in place when its Awake runs after Build returns.
        main m = mainObject.AddComponent<main>();
        m.CHEATS = cheats;
        m.EXHIBITION_MODE = exhibition;

        GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(CameraController));
        // Tagged as Camera.main expects; Host's Aim relies on Camera.main.
        cam.tag = "MainCamera";
        new GameObject("filteredAudio", typeof(AudioSource), typeof(AudioLowPassFilter));
        new GameObject("cubeAudio", typeof(AudioSource), typeof(AudioLowPassFilter));
        new GameObject("voiceAudio", typeof(AudioSource));

        Transform canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
        // Images the scripts find by name, with no extra behaviour.
        foreach (string name in new[] { "logo", "sellBar", "buyBar", "assetsBar", "bar", "bar2", "Wait" }) UI(canvas, name, typeof(Image));
        UI(canvas, "cashBar", typeof(Image), typeof(UIColor));
        UI(canvas, "conflictBar", typeof(Image), typeof(UIColor));
        UI(canvas, "helpIcon", typeof(Image), typeof(HelpIcon));
        UI(canvas, "hourglassAnimation", typeof(Image), typeof(Animator));
        GameObject profit = UI(canvas, "profit", typeof(Image));
        m.profitText = UI(profit.transform, "profitText", typeof(Text)).GetComponent<Text>();
        UI(canvas, "profitLabel", typeof(Text));
        UI(canvas, "blackScreen", typeof(RawImage)).GetComponent<RawImage>().color = Color.black;
        UI(canvas, "UIVideo", typeof(RawImage));
        // The story text carries TypingText; Host's Visible strips its transparent, not-yet-typed
        // part.
        m.storyText = UI(canvas, "storyText", typeof(Text), typeof(TypingText)).GetComponent<Text>();
        m.helpText = UI(canvas, "helpText", typeof(Text)).GetComponent<Text>();
        m.FPS = UI(canvas, "FPS", typeof(Text)).GetComponent<Text>();

        GameObject sky = Box("sky", new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), typeof(MeshRenderer));
        sky.transform.position = AWAY;

        // Eight templates "a0" to "a7" of height 1, and thirteen templates "b0" to "b12" of height
        // 5.
        for (int i = 0; i < 8; i++) Template("a" + i, 1f);
        for (int i = 0; i < 13; i++) Template("b" + i, 5f);
        GameObject weird = new GameObject("weird", typeof(SkinnedMeshRenderer));
        SkinnedMeshRenderer skin = weird.GetComponent<SkinnedMeshRenderer>();
        skin.sharedMesh = Mesh.Box(new Vector3(-0.4f, 0f, -0.4f), new Vector3(0.4f, 1f, 0.4f));
        // Two blend shapes, "a" and "b", each with one frame at weight 100 and no vertex deltas.
        skin.sharedMesh.AddBlendShapeFrame("a", 100f, null, null, null);
        skin.sharedMesh.AddBlendShapeFrame("b", 100f, null, null, null);
        skin.material = new Material("weird");
        weird.transform.position = AWAY;

        GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Quad);
        m.planePrefab = Prefab(plane, "plane");

        GameObject block = new GameObject("block");
        Box("Building", new Vector3(-0.4f, 0f, -0.4f), new Vector3(0.4f, 1f, 0.4f), typeof(MeshRenderer)).transform.SetParent(block.transform, false);
        // Prefab runs before AddComponent, so Engine.Added skips the Block on this out-of-scene
        // object and it gets no Awake. Its clones do get one.
        m.blockPrefab = Prefab(block, "block").AddComponent<Block>();

        GameObject pixel = Box("sparkPixel", new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f), typeof(MeshRenderer), typeof(Rigidbody));
        m.pixelPrefab = Prefab(pixel, "sparkPixel").AddComponent<SparkPixel>();
        m.sparkPrefab = Prefab(new GameObject(), "spark").AddComponent<Spark>();
        // This reference points outside the spark prefab, so Instantiate's field copy cannot remap
        // it. Every spark clone keeps using this one pixel prefab.
        m.sparkPrefab.sparkPixelPrefab = m.pixelPrefab;

        m.coinPrefab = Prefab(new GameObject(string.Empty, typeof(TrailRenderer), typeof(Rigidbody)), "coin").AddComponent<Coin>();
        m.coinPrefab.GetComponent<TrailRenderer>().material = new Material("coinTrail");
        m.agentPrefab = Prefab(new GameObject(), "agent").AddComponent<Agent>();
        GameObject trail = Prefab(new GameObject(string.Empty, typeof(LineRenderer)), "trail");
        trail.AddComponent<CurveTrail>();
        m.trailPrefab = trail;

        GameObject cube = Prefab(new GameObject(string.Empty, typeof(LineRenderer)), "cube");
        Box("cube", new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f), typeof(MeshRenderer)).transform.SetParent(cube.transform, false);
        // MakePrefab runs again because the "cube" child was added after the first call. That
        // child was still in the scene and would otherwise get messages.
        Engine.MakePrefab(cube);
        m.cubePrefab = cube;

        m.iconMouseDown = Icon("iconMouseDown");
        m.iconMouseUp = Icon("iconMouseUp");
        m.iconTapDown = Icon("iconTapDown");
        m.iconTapUp = Icon("iconTapUp");
        m.iconBuilding = Icon("iconBuilding");
        m.titleIn = new MovieTexture { name = "titleIn" };
        m.titleOut = new MovieTexture { name = "titleOut" };
    }

    /// <summary>
    /// Every UI object gets a RectTransform ahead of the given components. Parenting with false
    /// keeps the local values.
    /// </summary>
    static GameObject UI(Transform parent, string name, params Type[] components)
    {
        Type[] types = new Type[components.Length + 1];
        types[0] = typeof(RectTransform);
        components.CopyTo(types, 1);
        GameObject go = new GameObject(name, types);
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// A material named after the object is only added when one of the given components is a
    /// renderer. For example, a Rigidbody alone gets no material.
    /// </summary>
    static GameObject Box(string name, Vector3 min, Vector3 max, params Type[] components)
    {
        GameObject go = new GameObject(name, typeof(MeshFilter));
        go.GetComponent<MeshFilter>().sharedMesh = Mesh.Box(min, max);
        foreach (Type t in components) go.AddComponent(t);
        Renderer r = go.GetComponent<Renderer>();
        if (r != null) r.material = new Material(name);
        return go;
    }

    // a placeholder building, away from the city, without a collider
    static void Template(string name, float height)
    {
        Box(name, new Vector3(-0.4f, 0f, -0.4f), new Vector3(0.4f, height, 0.4f), typeof(MeshRenderer)).transform.position = AWAY;
    }

    static GameObject Prefab(GameObject go, string name)
    {
        go.name = name;
        Engine.MakePrefab(go);
        return go;
    }

    static Sprite Icon(string name)
    {
        return new Sprite { name = name };
    }
}
