/*
 * Drives the game from typed text lines. Start resets the engine, sets Scene's cheat and
 * exhibition flags and loads the "game" scene. After that, each Run line either changes the mouse,
 * key or screen state and advances frames, or returns a text snapshot of main's state and the
 * block grid. A mouse or key change only counts once a frame runs, because Input.Advance inside
 * Engine.Frame latches the press and release edges. For that reason every press and release here
 * is followed by its own frame.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

// The host's part of Unity's player: loads the scene, runs the frames, delivers the typed mouse and key
// commands, and shows the screen as text.
public static class Host
{
    public static void Start(bool cheats, bool exhibition)
    {
        // Reset comes first because it clears the scene table and input. The flags must be set
        // before LoadLevel, because Scene.Build reads them while the level loads.
        Engine.Reset();
        Scene.cheats = cheats;
        Scene.exhibition = exhibition;
        Engine.RegisterScene("game", Scene.Build);
        Application.LoadLevel("game");
    }

    public static string Run(string line)
    {
        // A null separator list splits on any whitespace and empty entries are dropped, so "  run
        // 5" gives ["run", "5"] and a blank line returns empty. A missing argument or a bad number
        // throws from the index or from Parse.
        string[] a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return string.Empty;
        switch (a[0])
        {
            case "run":
                Frames(int.Parse(a[1]));
                break;
            case "move":
                Input.SetMousePosition(new Vector3(float.Parse(a[1]), float.Parse(a[2]), 0f));
                break;
            case "down":
                Press(true);
                break;
            case "up":
                Press(false);
                break;
            case "click":
                // With a block name, the pointer is first aimed at a visible point of that block's
                // building. Without a name, the click lands wherever the pointer already is.
                if (a.Length > 1 && !Aim(a[1])) return a[1] + " is hidden from this view";
                Press(true);
                Press(false);
                break;
            case "drag":
                Drag(float.Parse(a[1]), a.Length > 2 ? float.Parse(a[2]) : 0f);
                break;
            case "key":
                // The key name is parsed case-insensitively, so "escape" works, but a name that
                // KeyCode lacks throws. The key is held for a[2] frames (default 1). The release
                // runs no frame, so it is only seen on the next command's frame.
                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), a[1], true);
                Input.SetKey(key, true);
                Frames(a.Length > 2 ? int.Parse(a[2]) : 1);
                Input.SetKey(key, false);
                break;
            case "wait":
                GameObject button = GameObject.Find("Wait");
                // Instead of clicking, this calls main.wait directly, and only while the Wait
                // button's image is enabled.
                if (button != null && button.GetComponent<Image>().enabled) Game().wait();
                break;
            case "resize":
                Screen.SetResolution(int.Parse(a[1]), int.Parse(a[2]), false);
                break;
            case "look":
                return Look();
            default:
                return "unknown command: " + a[0];
        }
        return string.Empty;
    }

    static main Game()
    {
        return GameObject.Find("Main").GetComponent<main>();
    }

    static void Frames(int n)
    {
        // Stops early once Application.Quit has been called, even if fewer than n frames have run.
        for (int i = 0; i < n && !Application.quitRequested; i++) Engine.Frame();
    }

    static void Press(bool pressed)
    {
        Input.SetMouseButton(pressed);
        // One frame per change lets Input.Advance report the down or up edge, so "click" spends
        // two frames.
        Frames(1);
    }

    static void Drag(float dx, float dy)
    {
        // The pointer moves in ten equal steps, one frame each. For example, "drag 50" puts x at
        // start+5, +10 and so on up to +50. With the press and release, that is twelve frames.
        const int steps = 10;
        Vector3 start = Input.mousePosition;
        Press(true);
        for (int i = 1; i <= steps; i++)
        {
            Input.SetMousePosition(start + new Vector3(dx, dy, 0f) * i / steps);
            Frames(1);
        }
        Press(false);
    }

    // puts the pointer on a point of the block's building that main's raycast reaches; false when none is seen
    static bool Aim(string blockName)
    {
        // Throws if no object has that name or if it lacks a Block.
        GameObject building = GameObject.Find(blockName).GetComponent<Block>().building;
        Camera cam = Camera.main;
        Bounds b = building.GetComponent<Renderer>().bounds;
        for (int i = 0; i < 125; i++)
        {
            // i is split into a 5x5x5 grid, giving fractions 0.1, 0.3, 0.5, 0.7 and 0.9 of each
            // extent. For example, i=7 gives (2,1,0) and f=(0.5, 0.3, 0.1). Height uses 1-f.y, so
            // the upper parts are tried first.
            Vector3 f = new Vector3(i % 5, i / 5 % 5, i / 25) / 4f * 0.8f + Vector3.one * 0.1f;
            Vector3 p = cam.WorldToScreenPoint(b.min + new Vector3(b.size.x * f.x, b.size.y * (1f - f.y), b.size.z * f.z));
            RaycastHit hit;
            // Only a hit on the building itself counts, so a point hidden behind another building
            // is skipped. Rays stop at 100 units.
            if (Physics.Raycast(cam.ScreenPointToRay(p), out hit, 100f) && hit.collider.gameObject == building)
            {
                Input.SetMousePosition(new Vector3(p.x, p.y, 0f));
                return true;
            }
        }
        return false;
    }

    public static string Look()
    {
        main m = Game();
        StringBuilder s = new StringBuilder();
        s.AppendLine("title: " + Or(m.TITLE) + " | tutorial: " + Or(m.tutorialString) + " | story: " + m.storyState);
        // Cash and conflict are rounded to whole numbers. The turn reads "running" while
        // turnCounter is above zero.
        s.AppendLine("cash: " + Mathf.Round(m.cash) + " | conflict: " + Mathf.Round(m.conflict) + " | turns: " + m.turns + " | turn: " + (m.turnCounter > 0 ? "running" : "idle"));
        s.AppendLine("text: " + Visible(m.storyText.text));
        if (m.helpText.enabled) s.AppendLine("help: " + m.helpText.text);
        if (m.FPS.enabled) s.AppendLine("fps: " + m.FPS.text);
        if (m.profitBox.activeSelf) s.AppendLine("profit: " + m.profitText.text);
        s.Append("pointer: " + (m.currentBlock != null ? m.currentBlock.name : "-"));
        // Without a plane the grid is not built yet, so only the header lines return, with no
        // trailing newline.
        if (m.plane == null) return s.ToString();
        s.AppendLine();
        s.Append("   ");
        for (int c = 0; c < G.COLS; c++) s.Append(("c" + c).PadLeft(6));
        s.AppendLine();
        for (int r = 0; r < G.ROWS; r++)
        {
            s.Append(("r" + r).PadRight(3));
            for (int c = 0; c < G.COLS; c++)
            {
                // Each cell is found by the name "column-row", and a missing block throws. For
                // example, a block priced 12.6 that is owned and under rent control shows "13$R",
                // padded to six characters.
                Block b = GameObject.Find(c + "-" + r).GetComponent<Block>();
                string marks = (b.owned ? "$" : "") + (b.publicHousing ? "C" : "") + (b.rentControlPrice > 0 ? "R" : "")
                    + (b.antiSpeculationTurns > 0 ? "L" : "") + (b.cool ? "W" : "") + (b == m.sparkBlock ? "*" : "");
                s.Append((Mathf.RoundToInt(b.price) + marks).PadLeft(6));
            }
            s.AppendLine();
        }
        s.Append("marks: $ owned, C collective, R rent control, L locked, W weird, * spark");
        return s.ToString();
    }

    static string Or(string s)
    {
        return string.IsNullOrEmpty(s) ? "-" : s;
    }

    // rich text without its tags, and without the transparent part that is not typed yet
    static string Visible(string rich)
    {
        // A color tag whose eighth hex digit pair is 00 is fully transparent, so it is removed
        // together with its content; the lazy match removes each span separately. For example, "Hi
        // <color=#FFFFFF00>there</color>" becomes "Hi ". The remaining tags are then stripped,
        // keeping their text.
        string typed = Regex.Replace(rich, "<color=#[0-9A-Fa-f]{6}00>.*?</color>", string.Empty, RegexOptions.Singleline);
        return Regex.Replace(typed, "<[^>]*>", string.Empty);
    }
}
