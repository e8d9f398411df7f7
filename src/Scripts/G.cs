/*
 * Game-wide constants and shared helpers: grid size and spacing, palette colors parsed from hex
 * when the class loads, hint strings, and sound clips. Init must run after an object named "Main"
 * with an AudioSource exists. Init fills every AudioClip field and the numbered clip arrays from
 * Resources, and playRandomSound then plays through that source.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

public class G
{
    public static int ROWS = 10;
    public static int COLS = 10;
    public static float blockSize = 1f;
    public static float blockDistance = 0.5f;

    public static Color WHITE = new Color(1f, 1f, 1f, 1f);
    public static Color WHITE_TRANSPARENT = new Color(1f, 1f, 1f, 0f);
    public static Color SKY_NORMAL = HexToColor("0A1F3D");
    public static Color CASH = HexToColor("EC97F1");
    public static Color CASH_LIGHT = HexToColor("F8D5FA");
    public static Color SPARK = HexToColor("5FE3A1");
    public static Color SPARK_LIGHT = HexToColor("C8F8DF");
    public static Color CONFLICT = HexToColor("FF5A36");
    public static Color NEUTRAL = HexToColor("142E52");
    public static Color NEUTRAL_LIGHT = HexToColor("36609A");
    public static Color INACCESSIBLE = HexToColor("0B1628");
    public static Color INACCESSIBLE_LIGHT = HexToColor("1D2C44");
    public static Color PUBLIC = HexToColor("FFB347");
    public static Color PUBLIC_LIGHT = HexToColor("FFE1B3");
    public static Color LASER_CASH = HexToColor("EC97F180");
    public static Color BUY_BAR = HexToColor("F8D5FA");

    public static Vector3 SKY_MIN_SCALE = new Vector3(30f, 30f, 30f);
    public static Vector3 SKY_MAX_SCALE = new Vector3(32f, 32f, 32f);

    public static string CLICK_BUY = "Click on the building to buy it";
    public static string CLICK_SELL = "Click on the building to sell it";

    public static Hashtable voice;

    public static AudioClip titleIn;
    public static AudioClip titleOut;
    public static AudioClip cityscape;
    public static AudioClip waitGrowth;
    public static AudioClip disappear;
    public static AudioClip conflictClick1;
    public static AudioClip conflictClick2;
    public static AudioClip weirdBuy;
    public static AudioClip weirdSell;
    public static AudioClip burstOwned;
    public static AudioClip conflictRent;
    public static AudioClip conflictPublic;
    public static AudioClip conflict0;

    public static AudioClip[] coinFX;
    public static AudioClip[] dropFX;
    public static AudioClip[] turnFX;
    public static AudioClip[] burstFX;

    static AudioSource audioSource;

    public static void Init()
    {
        // Each AudioClip field loads "Sounds/" plus its own field name, so renaming a field
        // changes which file it loads. The clip arrays have a different field type and are skipped
        // here.
        foreach (FieldInfo field in typeof(G).GetFields())
        {
            if (field.FieldType == typeof(AudioClip))
            {
                field.SetValue(null, Resources.Load("Sounds/" + field.Name));
            }
        }

        coinFX = loadClips("coin");
        dropFX = loadClips("drop");
        turnFX = loadClips("turn");
        burstFX = loadClips("burst");

        audioSource = GameObject.Find("Main").GetComponent<AudioSource>();
    }

    static AudioClip[] loadClips(string prefix)
    {
        List<AudioClip> clips = new List<AudioClip>();
        AudioClip clip;

        // Loads prefix0, prefix1 and so on until the first gap. For example, if coin0 and coin1
        // exist but coin2 does not, the result has two clips even if coin3 exists.
        while ((clip = Resources.Load("Sounds/" + prefix + clips.Count) as AudioClip) != null)
        {
            clips.Add(clip);
        }

        return clips.ToArray();
    }

    public static void playRandomSound(AudioClip[] clips, float volume)
    {
        // The int Range excludes its upper bound, so every index can be picked. An empty array
        // fails on the index, and the call fails if Init has not run.
        audioSource.PlayOneShot(clips[Random.Range(0, clips.Length)], volume);
    }

    public static float map(float value, float low1, float high1, float low2, float high2)
    {
        // Linear remap with no clamping. For example, map(5, 0, 10, 100, 200) gives 150, while
        // map(15, 0, 10, 100, 200) gives 250. Equal low1 and high1 divide by zero.
        return low2 + (value - low1) * (high2 - low2) / (high1 - low1);
    }

    public static string ColorToHexAlpha(Color c)
    {
        return hexByte(c.r) + hexByte(c.g) + hexByte(c.b) + hexByte(c.a);
    }

    static string hexByte(float v)
    {
        // The value is clamped to 0..1, scaled to 0..255 and written as two uppercase hex digits.
        // For example, 0.5 becomes 128, written "80".
        return Mathf.RoundToInt(Mathf.Clamp01(v) * 255f).ToString("X2");
    }

    public static Color HexToColor(string hex)
    {
        // Reads RRGGBB plus an optional AA. For example, "FF000080" is red with alpha 128/255,
        // about 0.5, while six digits give an opaque color. Fewer than six characters throw.
        float r = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber) / 255f;
        float g = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber) / 255f;
        float b = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber) / 255f;
        float a = hex.Length >= 8 ? int.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) / 255f : 1f;

        return new Color(r, g, b, a);
    }

    public static Vector3 getPosition(int row, int col, float height)
    {
        // Row maps to x and column to z, each step being blockSize plus blockDistance (1.5 by
        // default). For example, row 2, column 3 at height 0 gives (3, 0, 4.5).
        return new Vector3(row * (blockSize + blockDistance), height, col * (blockSize + blockDistance));
    }
}
