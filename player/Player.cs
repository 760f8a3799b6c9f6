/*
 * Drives the game from a text console. Main points PlayerPrefs at a file, Boot resets the engine
 * and loads the loader scene, and each input line goes to Run. Run turns the line into mouse, key
 * or button input through Engine.SetMouse, Engine.PressKey and Engine.Frame, so every command
 * moves the game on by whole frames at 60 per second. Show reports what is on screen as seen by
 * the enabled camera of highest depth, and for a level it reads private fields of Comp by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: plays Unity's part. Loads the loader scene, runs frames and reads one command a line
/// from standard input; `show` prints what the screen shows.
/// </summary>
public static class Player
{
    // Frames run after each input command, so that its effect shows (a third of a second).
    const int SettleFrames = 20;

    public static void Main()
    {
        // The prefs file sits in the working directory, so progress kept by the game survives
        // between runs started from the same folder.
        PlayerPrefs.UseFile(Path.Combine(Directory.GetCurrentDirectory(), "playerprefs.txt"));
        Boot();
        Console.WriteLine("Started. Commands: wait S, tap X Y, drag X1 Y1 X2 Y2, hold X Y S, press BUTTON, key NAME, show, quit.");
        string line;
        // QuitRequested is tested before the next read, so a quit (typed, or asked for by the game
        // during frames) ends the loop without waiting for more input; end of input ends it too.
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string answer = Run(line);
            if (answer.Length > 0) Console.WriteLine(answer);
        }
        Console.WriteLine("The game has ended.");
    }

    public static void Boot()
    {
        Engine.Reset();
        // A numeric UNITY_SEED makes Random repeat the same sequence each run; if it is unset or
        // not an integer, the seed is left as it was.
        if (int.TryParse(Environment.GetEnvironmentVariable("UNITY_SEED"), out int seed)) UnityEngine.Random.InitState(seed);
        Scenes.Register();
        Engine.LoadScene("loader");
    }

    public static void Frames(int n)
    {
        // Stops early once the game asks to quit, so a long wait does not run frames after that.
        for (int i = 0; i < n && !Engine.QuitRequested; i++) Engine.Frame();
    }

    /// <summary>
    /// Each call is exactly one frame of mouse state; Engine.Frame clears the down and up flags at
    /// its end, so a press or release is seen for that one frame only.
    /// </summary>
    static void Mouse(bool down, bool held, bool up, float x, float y)
    {
        Engine.SetMouse(down, held, up, new Vector3(x, y, 0));
        Engine.Frame();
    }

    /// <summary>
    /// The bounds are inclusive, so (720, 1280) itself is accepted.
    /// </summary>
    static bool OnScreen(float x, float y) => x >= 0 && x <= Screen.width && y >= 0 && y <= Screen.height;

    public static string Run(string line)
    {
        // Everything from '#' on is ignored. For example "tap 360 640 # centre" gives w = tap,
        // 360, 640 and n = [360, 640].
        int hash = line.IndexOf('#');
        string[] w = (hash >= 0 ? line.Substring(0, hash) : line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return "";
        // Arguments are parsed with the invariant culture, so "0.5" works whatever the system
        // locale. A word that is not a number becomes NaN, and numbers(count) then rejects the
        // command, as it does when the count is wrong.
        var n = w.Skip(1).Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : float.NaN).ToArray();
        bool numbers(int count) => n.Length == count && n.All(f => !float.IsNaN(f));
        switch (w[0])
        {
            case "wait" when numbers(1):
                // Seconds become frames at 60 per second and are rounded. "wait 1.5" runs 90
                // frames, and "wait 0" runs none.
                Frames((int)Math.Round(n[0] * 60));
                return "";
            case "tap" when numbers(2):
            // Tap and hold share this body, and the hold loop runs only for hold. "hold 100 200
            // 0.5" gives one press frame, 30 held frames and one release frame, while a tap is
            // just the press and release frames.
            case "hold" when numbers(3):
                if (!OnScreen(n[0], n[1])) return "refused: (" + n[0] + ", " + n[1] + ") is outside the screen (720 x 1280)";
                Mouse(true, true, false, n[0], n[1]);
                for (int i = 0; w[0] == "hold" && i < n[2] * 60; i++) Mouse(false, true, false, n[0], n[1]);
                Mouse(false, false, true, n[0], n[1]);
                break;
            case "drag" when numbers(4):
                if (!OnScreen(n[0], n[1]) || !OnScreen(n[2], n[3])) return "refused: a point is outside the screen (720 x 1280)";
                Mouse(true, true, false, n[0], n[1]);
                // Twenty held frames move in equal steps, and the last step lands on the end
                // point. Dragging from (0, 0) to (100, 200) first moves to (5, 10).
                for (int i = 1; i <= 20; i++) Mouse(false, true, false, n[0] + (n[2] - n[0]) * i / 20, n[1] + (n[3] - n[1]) * i / 20);
                Mouse(false, false, true, n[2], n[3]);
                break;
            case "press" when w.Length == 2:
                // Takes the first visible object with that exact name that has a Button and calls
                // its onClick directly, without any mouse input.
                var button = Engine.SceneObjects.Where(g => g.name == w[1] && Visible(g)).Select(g => g.GetComponent<Button>()).FirstOrDefault(b => b != null);
                if (button == null) return "no button named " + w[1] + " on the screen";
                button.onClick.Invoke();
                break;
            case "key" when w.Length == 2:
                if (!Enum.TryParse(w[1], true, out KeyCode key)) return "unknown key " + w[1];
                Engine.PressKey(key);
                Engine.Frame();
                break;
            case "show" when w.Length == 1:
                return Show();
            case "quit" when w.Length == 1:
                Application.Quit();
                return "";
            default:
                return "cannot read: " + line.Trim() + " (commands: wait S, tap X Y, drag X1 Y1 X2 Y2, hold X Y S, press BUTTON, key NAME, show, quit)";
        }
        // Only commands that reach this point (tap, hold, drag, press and key) release the mouse
        // at its last position and let the game settle; wait, show and quit return earlier.
        Engine.SetMouse(false, false, false, Input.mousePosition);
        Frames(SettleFrames);
        return "";
    }

    // A UI element shows when it is active and every canvas above it is enabled.
    static bool Visible(GameObject g)
    {
        if (!g.activeInHierarchy) return false;
        for (var t = g.transform; t != null; t = t.parent)
        {
            var canvas = t.GetComponent<Canvas>();
            // A world-space canvas also counts as hidden when its position is outside the current
            // camera's view.
            if (canvas != null && (!canvas.enabled || Scenes.WorldCanvases.Contains(canvas) && !InView(t.position))) return false;
        }
        return true;
    }

    /// <summary>
    /// Picks the enabled camera with the greatest depth, or null when no camera is enabled.
    /// </summary>
    public static Camera CurrentCamera =>
        UnityEngine.Object.FindObjectsOfType<Camera>().Where(c => c.enabled).OrderByDescending(c => c.depth).FirstOrDefault();

    public static Vector3 ScreenPoint(Vector3 world) => CurrentCamera.WorldToScreenPoint(world);

    static bool InView(Vector3 world)
    {
        var p = ScreenPoint(world);
        // z > 0 keeps only points in front of the camera, because points behind it can still
        // project inside the screen bounds.
        return p.z > 0 && OnScreen(p.x, p.y);
    }

    static string At(Vector3 world)
    {
        var p = ScreenPoint(world);
        return "at (" + Math.Round(p.x) + ", " + Math.Round(p.y) + ")";
    }

    /// <summary>
    /// Reads an instance field by name, whether it is public or private.
    /// </summary>
    public static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

    public static string Show()
    {
        var s = new StringBuilder();
        var camera = CurrentCamera;
        s.AppendLine("screen of " + (camera == null ? "no camera" : camera.name));
        // Lists world-space text in view, then UI text that is visible. A UI text whose parent has
        // a Button is listed as that button, under the name that press expects.
        foreach (var t in UnityEngine.Object.FindObjectsOfType<TextMesh>().Where(t => !string.IsNullOrEmpty(t.text) && InView(t.transform.position)))
            s.AppendLine("  text \"" + t.text + "\" " + At(t.transform.position));
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => !string.IsNullOrEmpty(t.text) && Visible(t.gameObject)))
            s.AppendLine(t.transform.parent.GetComponent<Button>() != null
                ? "  button " + t.transform.parent.name + " \"" + t.text + "\""
                : "  text \"" + t.text + "\"");
        // Enabled colliders are the things a tap can hit. Connectors are left out here because
        // ShowLevel lists them under their components.
        foreach (var c in UnityEngine.Object.FindObjectsOfType<Collider>().Where(c => c.enabled && c.GetComponent<Connector>() == null && InView(c.transform.position)))
        {
            var label = c.GetComponentInChildren<TextMesh>();
            s.AppendLine("  target " + c.name + (label != null ? " \"" + label.text + "\" " : " ") + At(c.transform.position));
        }
        if (UnityEngine.Object.FindObjectOfType<Game>() != null) ShowLevel(s);
        // TrimEnd removes the last line break, so Run's WriteLine adds no blank line.
        return s.ToString().TrimEnd();
    }

    static void ShowLevel(StringBuilder s)
    {
        var connectors = UnityEngine.Object.FindObjectsOfType<Connector>();
        // Counts as cables the output connectors that are not free, so each plugged cable is
        // counted once, at its output end.
        s.AppendLine("level: " + connectors.Count(c => !c.isInput && !c.isFree) + " cables");
        foreach (var comp in UnityEngine.Object.FindObjectsOfType<Comp>())
        {
            // A component is reported lit when its private active flag is set, or when it shows
            // the blank-active material.
            bool lit = Field<bool>(comp, "active") || comp.GetComponent<Renderer>().sharedMaterial == comp.componentMaterialBlankActive;
            string kind = Field<bool>(comp, "startComponent") ? "start" : Field<bool>(comp, "endComponent") ? "end"
                : Field<bool>(comp, "blank") ? "blank" : Field<bool>(comp, "switcher") ? "switcher" : "component";
            s.AppendLine("  " + comp.name + " " + kind + (lit ? " lit " : " ") + At(comp.transform.position));
            foreach (var c in comp.GetAllConnectors().Where(c => c != null))
                s.AppendLine("    " + (c.isInput ? "in " : "out ") + c.type + " " + At(c.transform.position) + (c.isFree ? " free" : " plugged")
                    + (c.hardwired ? " fixed to " + c.otherConnector.parentComponent.name : "") + (c.isActive ? " lit" : ""));
        }
    }
}
