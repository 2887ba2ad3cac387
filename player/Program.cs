// The start: does Unity's part (sets the stand-in up, registers the levels, loads Intro) and plays a script of input.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Runs the game without a window. It parses arguments, sets the engine up, optionally runs a soak,
/// then plays commands from a script file or standard input, one per line, stepping frames after
/// each.
/// </summary>
public static class Player
{
    public static int Main(string[] args)
    {
        string script = null;
        int soak = 0;
        // The data directory comes from SWIPEY_DATA if that is set and not empty, else playerdata;
        // --data overrides both.
        string data = Environment.GetEnvironmentVariable("SWIPEY_DATA");
        if (string.IsNullOrEmpty(data))
            data = "playerdata";
        // Arguments are read in pairs. A trailing flag without a value is ignored because the loop
        // needs i + 1 in range, so ["--soak"] alone does nothing. An unknown flag prints usage and
        // exits with 2, and a non-numeric soak value makes int.Parse throw.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--script")
                script = args[i + 1];
            else if (args[i] == "--data")
                data = args[i + 1];
            else if (args[i] == "--soak")
                soak = int.Parse(args[i + 1]);
            else
            {
                Console.Error.WriteLine("usage: player [--script FILE] [--data DIR] [--soak FRAMES]");
                return 2;
            }
        }
        Setup(data);
        // A soak calls Run on the SoakManager instance, then runs the requested number of frames
        // as a one-line wait script before any user commands.
        if (soak > 0)
        {
            SoakManager.GetInstance().Run();
            RunScript(new StringReader("wait " + soak));
        }
        using (TextReader input = script == null ? Console.In : new StreamReader(script))
            RunScript(input);
        // Application.Quit is called only if nothing during the run asked to quit already.
        if (!Engine.QuitRequested)
            Application.Quit();
        Engine.Reset();   // as Unity quits: the scene's objects are destroyed, and save what they keep
        return 0;
    }

    public static void Setup(string dataDir)
    {
        // Reset comes first, so a second Setup starts from a clean engine. The directory is
        // created if missing and stored as a full path. Levels must be registered before Intro is
        // loaded, and one Step follows the load before any command runs.
        Engine.Reset();
        Directory.CreateDirectory(dataDir);
        Engine.DataPath = Path.GetFullPath(dataDir);
        Engine.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        Engine.SetScreen(480, 800);
        Levels.Register();
        Application.LoadLevel("Intro");
        Engine.Step();
    }

    public static void RunScript(TextReader input)
    {
        string line;
        // Stops at end of input or once a quit is requested; blank lines and lines starting with #
        // are skipped.
        while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Every command except quit is followed by frames steps: 1 by default, N for wait N.
            // So wait 0 steps none, and an unknown command still steps once. A missing argument,
            // such as tap with only one number, throws.
            int frames = 1;
            switch (words[0])
            {
                case "wait":
                    frames = int.Parse(words[1]);
                    break;
                case "tap":
                    Engine.QueueTap(Number(words[1]), Number(words[2]));
                    break;
                case "swipe":
                    Engine.QueueSwipe(Number(words[1]), Number(words[2]), Number(words[3]), Number(words[4]));
                    break;
                case "key":
                    // Key names ignore case, so key escape maps to KeyCode.Escape.
                    Engine.QueueKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                    break;
                case "type":
                    // Takes the rest of the raw line after the word type and keeps its inner
                    // spaces: "type  Hello World" queues "Hello World".
                    Engine.QueueText(line.Substring(4).TrimStart());
                    break;
                case "look":
                    Look(Console.Out);
                    break;
                case "quit":
                    return;
                default:
                    Console.Error.WriteLine("unknown command: " + line);
                    break;
            }
            for (int i = 0; i < frames && !Engine.QuitRequested; i++)
                Engine.Step();
        }
    }

    static float Number(string text)
    {
        // Uses the invariant culture, so 0.5 parses the same under any locale.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    // The stand-in for a screen: the level, the GUI drawn in the last frame, and what the renderers show (pixels, origin top left).
    public static void Look(TextWriter output)
    {
        // Lists the last frame's GUI records, then, for each active scene object, its sprite, text
        // mesh, GUI text and GUI texture. Anything with alpha at or below 0.01 is left out, and
        // sprites and text meshes also need their object's position to be on screen.
        output.WriteLine("level " + Application.loadedLevelName + " (frame " + Engine.FrameCount + ")");
        foreach (GuiRecord record in Engine.LastGui)
        {
            if (record.Color.a <= 0.01f)
                continue;
            output.WriteLine("  gui " + record.Kind + " " + Box(record.Rect) + Quote(record.Text) + (string.IsNullOrEmpty(record.TextureName) ? "" : " [" + record.TextureName + "]"));
        }
        foreach (GameObject go in Engine.SceneObjects())
        {
            if (!go.activeInHierarchy)
                continue;
            bool onScreen = OnScreen(go);
            SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
            if (onScreen && sprite != null && sprite.enabled && sprite.sprite != null && sprite.color.a > 0.01f)
                output.WriteLine("  sprite " + go.name + " " + At(go) + " [" + (sprite.sprite.name != "" ? sprite.sprite.name : sprite.sprite.texture.name) + "]");
            TextMesh mesh = go.GetComponent<TextMesh>();
            Renderer meshRenderer = go.GetComponent<MeshRenderer>();
            if (onScreen && mesh != null && !string.IsNullOrEmpty(mesh.text) && (meshRenderer == null || meshRenderer.enabled) && mesh.color.a > 0.01f)
                output.WriteLine("  text " + go.name + " " + At(go) + Quote(mesh.text));
            GUIText guiText = go.GetComponent<GUIText>();
            if (guiText != null && guiText.enabled && !string.IsNullOrEmpty(guiText.text) && guiText.color.a > 0.01f)
                output.WriteLine("  guitext " + go.name + " " + Viewport(go) + Quote(guiText.text));
            GUITexture guiTexture = go.GetComponent<GUITexture>();
            if (guiTexture != null && guiTexture.enabled && guiTexture.texture != null && guiTexture.color.a > 0.01f)
                output.WriteLine("  guitexture " + go.name + " " + Viewport(go) + " [" + guiTexture.texture.name + "]");
        }
        output.Flush();
    }

    static string Box(Rect r)
    {
        // Rounds to whole pixels, in the form (x,y widthxheight).
        return string.Format(CultureInfo.InvariantCulture, "({0:0},{1:0} {2:0}x{3:0})", r.x, r.y, r.width, r.height);
    }

    static string Quote(string text)
    {
        // Escapes newlines so each listed item stays on one output line.
        return string.IsNullOrEmpty(text) ? "" : " \"" + text.Replace("\n", "\\n") + "\"";
    }

    static bool OnScreen(GameObject go)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
        // Screen points have their origin at the bottom left; the bounds are inclusive.
        return p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;
    }

    static string At(GameObject go)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
        // Flips y so the origin is at the top left: screen point y 100 on the 800-pixel screen
        // prints as 700.
        return string.Format(CultureInfo.InvariantCulture, "({0:0},{1:0})", p.x, Screen.height - p.y);
    }

    static string Viewport(GameObject go)
    {
        Vector3 p = go.transform.position;
        // Reads the transform position as screen fractions and flips y: (0.5, 0.8) prints as
        // (240,160) on 480 by 800.
        return string.Format(CultureInfo.InvariantCulture, "({0:0},{1:0})", p.x * Screen.width, (1 - p.y) * Screen.height);
    }
}
