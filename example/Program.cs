// The host: builds the scene (Main, or Map when asked), runs the frame loop and turns typed commands
// into input, one command a line:
//   wait SECONDS | click NAME [K] | tap X Y | swipe left|right | key escape | type NAME TEXT | look
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Builds the scene named by the first argument, "Main" when none is given, and runs one frame
    /// before the first command is read.
    /// </summary>
    public static int Main(string[] args)
    {
        SceneBuilder.Build(args.Length > 0 ? args[0] : "Main");
        EngineHost.Frame();
        string line;
        // Reading stops at end of input, when ReadLine gives null, or once EngineHost reports that
        // a quit was requested; either way the exit code is 0.
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            string reply = Run(line);
            if (reply != null) Console.WriteLine(reply);
        }
        return 0;
    }

    /// <summary>Runs one command and the frames after it; returns what to print, if anything.</summary>
    public static string Run(string line)
    {
        // Only spaces separate words, and repeated spaces give no empty words, so "click
        // btn_start" is read as "click btn_start".
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines whose first word starts with # are skipped as comments, with no
        // reply and no frame.
        if (words.Length == 0 || words[0].StartsWith("#")) return null;
        switch (words[0])
        {
            case "wait":
                // The seconds parse with the invariant culture, so "wait 0.5" means half a second
                // in every locale; wait returns before the single frame at the end, so it runs
                // only what EngineHost.Run runs.
                EngineHost.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                return null;
            case "click":
                // K counts only objects whose button can be pressed, so "click ok 2" presses the
                // second pressable "ok" even when a disabled one comes before it.
                var button = Find<Button>(words[1], words.Length > 2 ? int.Parse(words[2]) : 1, b => b.CanPress);
                if (button == null) return "no button " + words[1];
                button.Press();
                break;
            case "type":
                var field = Find<InputField>(words[1], 1, f => f.CanPress);
                if (field == null) return "no input field " + words[1];
                // The words after the field name are joined again with single spaces, so "type
                // name a  b" enters "a b".
                field.EndEdit(string.Join(" ", words.Skip(2)));
                break;
            case "tap":
                var point = new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                // Down, a frame, then up at the same point; with the frame at the end, the press
                // and the release fall in separate frames.
                Input.SimulateMouseDown(point);
                EngineHost.Frame();
                Input.SimulateMouseUp(point);
                break;
            case "swipe":
                // Left drags from x 560 to 160 and any other word drags from 160 to 560, both at y
                // 640; the 400-pixel move clears SwipeManager's 100-pixel minimum, and dy is 0.
                float from = words[1] == "left" ? 560f : 160f;
                Input.SimulateMouseDown(new Vector2(from, 640f));
                EngineHost.Frame();
                Input.SimulateMouseUp(new Vector2(720f - from, 640f));
                break;
            case "key":
                if (words[1] != "escape") return "unknown key " + words[1];
                Input.SimulateKeyDown(KeyCode.Escape);
                break;
            case "look":
                return Look();
            default:
                return "unknown command " + words[0];
        }
        // Every command that gives input is followed by one frame, so its effects have run before
        // the next command is read.
        EngineHost.Frame();
        return null;
    }

    /// <summary>
    /// Walks depth-first, the object before its children; an inactive object ends the walk there,
    /// so its whole subtree is left out.
    /// </summary>
    static IEnumerable<GameObject> Active(GameObject go)
    {
        if (!go.activeInHierarchy) yield break;
        yield return go;
        foreach (Transform child in go.transform)
            foreach (var o in Active(child.gameObject)) yield return o;
    }

    /// <summary>
    /// Every active object of the active scene, root by root, in hierarchy order.
    /// </summary>
    static IEnumerable<GameObject> All => SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(Active);

    /// <summary>The k-th active object of that name (1 = the first) that has a T for which ok holds.</summary>
    static T Find<T>(string name, int k, Func<T, bool> ok) where T : Component =>
        All.Where(go => go.name == name).Select(go => go.GetComponent<T>()).Where(c => c != null && ok(c)).Skip(k - 1).FirstOrDefault();

    /// <summary>
    /// A missing graphic counts as not shown, and so does one whose alpha is 0.01 or less.
    /// </summary>
    static bool Shown(Graphic g) => g != null && g.isActiveAndEnabled && g.color.a > 0.01f;

    /// <summary>What a player sees: the camera's screen with any popup over it.</summary>
    public static string Look()
    {
        var camera = Camera.main;
        var lines = new List<string> { "-- screen" };
        // Objects already described inside a tile or a button go here so that they are not listed
        // again on their own lines.
        var skip = new HashSet<GameObject>();
        foreach (var go in All)
        {
            // Preview cells appear only in their stage button's preview string.
            if (skip.Contains(go) || go.GetComponent<PreviewItem>() != null) continue;
            var screen = camera.WorldToScreenPoint(go.transform.position);
            // Only the object's position is tested, so an object whose centre is off screen is
            // left out even when part of it would show.
            if (screen.x < 0 || screen.x > Screen.width || screen.y < 0 || screen.y > Screen.height) continue;
            var block = go.GetComponent<Block>();
            var button = go.GetComponent<Button>();
            var input = go.GetComponent<InputField>();
            if (block != null)
            {
                var art = go.GetComponentInChildren<SkeletonGraphic>();
                lines.Add(string.Format("tile {0} {1} at {2:F0} {3:F0}{4}", go.name, block.type, screen.x, screen.y, Shown(art) ? "" : " (hidden)"));
                foreach (var o in Active(go)) skip.Add(o);
            }
            else if (button != null || input != null)
            {
                // A button without a shown Image is skipped without filling skip, so its children
                // can still be listed on their own lines.
                if (!Shown(go.GetComponent<Image>())) continue;
                // A disabled button is seen but does not react.
                string kind = button == null ? "input" : button.CanPress ? "button" : !button.enabled ? "locked" : null;
                // A null kind is an enabled button that cannot be pressed; such a button, and an
                // input field that cannot be pressed, are left out.
                if (kind == null || input != null && !input.CanPress) continue;
                // The label is built from the descendants outside preview cells, with Skip(1)
                // dropping the object itself: shown non-empty texts, or the names of shown images,
                // giving for example "button btn_start [Start]".
                var label = Active(go).Skip(1).Where(o => o.GetComponentInParent() == null)
                    .Select(o => o.GetComponent<Text>() is Text t && Shown(t) && t.text != string.Empty ? t.text.Replace("\n", " / ")
                        : Shown(o.GetComponent<Image>()) ? o.name : null)
                    .Where(s => s != null);
                var previews = go.GetComponentsInChildren<PreviewItem>();
                if (previews.Length > 0) label = label.Append("preview " + Preview(previews));
                // The button's own sprite name, when it has one, comes first in the label.
                if (go.GetComponent<Image>().sprite is Sprite own) label = label.Prepend(own.name);
                lines.Add(string.Format("{0} {1}{2}{3}", kind, go.name,
                    input != null ? ": " + input.text : "", label.Any() ? " [" + string.Join(", ", label) + "]" : ""));
                foreach (var o in Active(go)) skip.Add(o);
            }
            else if (go.GetComponent<SkeletonGraphic>() is SkeletonGraphic sk && Shown(sk))
                lines.Add(string.Format("anim {0}: {1} at {2:F0} {3:F0}", go.name, sk.AnimationState.GetCurrent(0)?.Animation.Name ?? "-", screen.x, screen.y));
            else if (go.GetComponent<Text>() is Text text && Shown(text) && text.text != string.Empty)
                lines.Add(string.Format("text {0}: {1}", go.name, text.text.Replace("\n", " / ")));
            else if (Shown(go.GetComponent<Image>()))
                lines.Add("image " + go.name);
        }
        return string.Join("\n", lines);
    }

    /// <summary>A board preview, row by row: D day, N night, . no tile.</summary>
    static string Preview(PreviewItem[] cells) => string.Join("/", cells.Select(p => p.transform.GetChild(0).GetComponent<Image>())
        .Select(i => !i.enabled || i.sprite == null ? '.' : i.sprite.name == "day_sprite" ? 'D' : 'N')
        .Chunk(5).Select(row => new string(row)));

    /// <summary>
    /// Looks only at the object and its direct parent, so both a preview cell and the image under
    /// it count as part of a preview.
    /// </summary>
    static PreviewItem GetComponentInParent(this GameObject go) => go.GetComponent<PreviewItem>() ?? go.transform.parent?.GetComponent<PreviewItem>();
}
