/*
 * Drives the game headless from text commands. The constructor resets the engine, routes
 * everything the game writes into a line buffer, registers the main scene's builder and activates
 * the preload scene. Run splits one command line, acts on the live scene objects and returns the
 * buffered lines through Flush. Host moves time only in Wait, in fixed 1/60 s steps; the other
 * commands stand in for input and physics by invoking UI events or sending collision and trigger
 * messages straight to the game's handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Object = UnityEngine.Object;

// Does Unity's part for the game: loads the scenes, runs 60 frames a second, and turns typed commands into the
// player's taps, drags and the physics contacts of the tower.
public class Host
{
    public const int FramesPerSecond = 60;
    private const float ScreenHalfWidth = 540;
    private const float ScreenHalfHeight = 960;

    private readonly List<string> lines = new List<string>();

    // A clean start: nothing left from an earlier game but the saved PlayerPrefs file.
    public Host(string prefsFile = "playerprefs.json")
    {
        // Reset comes first because the stubs clear their static tweens, ad callbacks and
        // leaderboards on Engine.OnReset, so a new Host starts without an earlier game's state.
        Engine.Reset();
        PlayerPrefs.FilePath = prefsFile;
        Engine.Output = lines.Add;
        SceneManager.Register(Scenes.MainScene, Scenes.BuildMain);
        Scenes.BuildPreload().SetActive(true);
    }

    // Runs one command line and returns what the game wrote meanwhile.
    public string Run(string command)
    {
        // Text after '#' is a comment, and runs of spaces split words. A blank or comment-only
        // line gives no words, so FirstOrDefault is null and nothing runs. For 'wait 0.5 # settle'
        // the words are wait and 0.5, and any words after the second are ignored.
        var words = command.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string argument = words.Length > 1 ? words[1] : null;
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "wait":
                // InvariantCulture makes '0.5' parse whatever the locale. A missing argument is
                // null, fails TryParse and gives the message.
                if (float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) Wait(seconds);
                else lines.Add("wait: not a number of seconds: " + argument);
                break;
            case "click":
                Click(argument);
                break;
            case "tap":
                Click("objectRayCast");
                break;
            case "land":
                Land(argument);
                break;
            case "fall":
                Fall();
                break;
            case "swipe":
                Swipe(argument);
                break;
            case "show":
                Show();
                break;
            default:
                lines.Add("unknown command: " + words[0]);
                break;
        }
        return Flush();
    }

    public void Wait(float seconds)
    {
        // The step count is seconds times 60, rounded: 0.5 s gives 30 steps, 0.01 s gives 1 (0.6
        // rounds up), and 0.005 s, zero or negative times give none.
        for (int i = 0; i < Math.Round(seconds * FramesPerSecond); i++) Engine.Step(1f / FramesPerSecond);
    }

    // The active object of that name, if any.
    public GameObject Find(string name)
    {
        return Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
    }

    private static bool OnScreen(Transform transform)
    {
        for (var t = transform; t != null; t = t.parent)
        {
            if (t.localScale.x == 0 || t.localScale.y == 0) return false;
        }
        // Treats the screen as 1080 by 1920 units centred on the origin, so x must lie in
        // -540..540 and y in -960..960.
        return Math.Abs(transform.position.x) <= ScreenHalfWidth && Math.Abs(transform.position.y) <= ScreenHalfHeight;
    }

    private static bool Interactable(Selectable selectable)
    {
        // A CanvasGroup with interactable off, on the object or any ancestor, blocks it before the
        // Selectable's own flag and enabled state are checked.
        for (var t = selectable.transform; t != null; t = t.parent)
        {
            var group = t.GetComponent<CanvasGroup>();
            if (group != null && !group.interactable) return false;
        }
        return selectable.interactable && selectable.enabled;
    }

    private void Click(string name)
    {
        // Takes the first selectable of that name that is on screen, so a same-named one that is
        // off screen or scaled to zero is passed over.
        var selectable = Object.FindObjectsOfType<Selectable>().FirstOrDefault(s => s.name == name && OnScreen(s.transform));
        if (selectable == null)
        {
            lines.Add("click " + name + ": not on screen");
        }
        else if (!Interactable(selectable))
        {
            lines.Add("click " + name + ": not interactable");
        }
        else if (selectable is Toggle toggle)
        {
            toggle.isOn = !toggle.isOn;
        }
        else
        {
            ((Button)selectable).onClick.Invoke();
        }
    }

    private static IEnumerable<Transform> Children(Transform parent)
    {
        return Enumerable.Range(0, parent.childCount).Select(parent.GetChild).ToList();
    }

    private static IEnumerable<Transform> Tower()
    {
        return Children(Scenes.ChildBlock).Where(t => t.gameObject.CompareTag("Block"));
    }

    // Every dropped block still in the air comes down on the one below it: it touches that block, and the
    // player's block touches the landing zone of that tag on its top.
    private void Land(string zoneTag)
    {
        var below = Scenes.BaseBlock;
        foreach (var block in Tower())
        {
            var item = block.GetComponent<BlockItem>();
            if (item != null && !item.IsTriggered)
            {
                // Places the block upright at the x of the one below, raised by its own Height:
                // with the block below at y 2 and a Height of 1.5, it goes to y 3.5.
                block.localPosition = new Vector3(below.localPosition.x, below.localPosition.y + item.Height);
                block.eulerAngles = Vector3.zero;
                block.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { gameObject = below.gameObject });
                // The zone is an active child of the block below carrying the given tag, such as
                // Point10 from GameConfigs.TAG_GROUND_CHECK. If no such child exists, the block
                // touches no zone.
                var zone = Children(below).FirstOrDefault(z => z.gameObject.CompareTag(zoneTag ?? "") && z.gameObject.activeInHierarchy);
                if (!item.IsBonusBlock && zone != null)
                {
                    // First throws if the block has no child with a GroundCheck.
                    Children(block).Select(c => c.GetComponent<GroundCheck>()).First(c => c != null)
                        .gameObject.SendMessage("OnTriggerEnter2D", zone.GetComponent<Collider2D>());
                }
            }
            // below advances past triggered blocks too, so each newly landed block goes on top of
            // the whole tower.
            below = block;
        }
    }

    // The top block topples off the tower and hits the ground.
    private void Fall()
    {
        var top = Tower().LastOrDefault(t => t.GetComponent<BlockItem>() != null);
        if (top == null)
        {
            lines.Add("fall: no block to fall");
            return;
        }
        // Moves the block 3 units sideways and down to the ground's height before the ground is
        // told of the hit.
        top.localPosition = new Vector3(top.localPosition.x + 3, Scenes.Ground.transform.localPosition.y);
        Scenes.Ground.SendMessage("OnCollisionEnter2D", new Collision2D { gameObject = top.gameObject });
    }

    private void Swipe(string direction)
    {
        var scrollSnap = Object.FindObjectOfType<HorizontalScrollSnap>();
        if (scrollSnap == null)
        {
            lines.Add("swipe: the backgrounds are not on screen");
            return;
        }
        scrollSnap.Drag(direction == "left" ? 1 : -1);
    }

    private void Show()
    {
        foreach (var component in Object.FindObjectsOfType<Component>().Where(c => OnScreen(c.transform)))
        {
            switch (component)
            {
                case Text text:
                    lines.Add("text " + text.name + ": " + text.text);
                    break;
                case Button button:
                    lines.Add("button " + button.name + (Interactable(button) ? "" : " (not interactable)"));
                    break;
                case Toggle toggle:
                    lines.Add("toggle " + toggle.name + (toggle.isOn ? ": on" : ": off") + (Interactable(toggle) ? "" : " (not interactable)"));
                    break;
                // Shows the point bar's fill with two decimals, so 0.5 prints as 0.50; other
                // images show only their name.
                case Image image when image.name == "imgPointBar":
                    lines.Add("point bar: " + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
                    break;
                case Image image:
                    lines.Add("image " + image.name);
                    break;
            }
        }
    }

    // What the game wrote, a run of the same line written once with its count.
    private string Flush()
    {
        var output = new StringBuilder();
        // Only neighbouring repeats fold together: a, a, b, a prints as 'a (x2)', then b, then a.
        for (int i = 0; i < lines.Count;)
        {
            int count = 1;
            while (i + count < lines.Count && lines[i + count] == lines[i]) count++;
            output.AppendLine(count > 1 ? lines[i] + " (x" + count + ")" : lines[i]);
            i += count;
        }
        lines.Clear();
        return output.ToString();
    }
}
