using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Loading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays the engine's part: registers the scenes, creates the session that outlives them, loads
/// the shelter and runs frames, and turns typed commands into clicks and key presses.
/// </summary>
public static class Game
{
    /// <summary>
    /// This is the upper bound on frames per RunUntilIdle. A coroutine that never ends stops the
    /// loop after 900 frames instead of hanging the console.
    /// </summary>
    private const int MaxIdleFrames = 900;

    /// <summary>
    /// This is reset by Boot, so each game prints its conclusion screen once.
    /// </summary>
    private static bool _conclusionShown;

    /// <summary>
    /// Null means the lights have not been read yet. The first reading only records their state.
    /// </summary>
    private static bool? _lightsOn;

    /// <summary>
    /// Set when the "main_menu" scene is loaded. Main stops reading commands once it is true.
    /// </summary>
    public static bool MainMenuAsked { get; private set; }

    /// <summary>The journal page as the console last printed it.</summary>
    public static string PrintedJournal { get; private set; }

    /// <summary>Starts the game; a challenge game takes its own events from the Resources folder
    /// customEvents.</summary>
    public static void Boot(bool continueSaved, string customEvents = null)
    {
        // Boot may run again in the same process, so engine state and every static here are
        // cleared before the scenes are registered.
        Engine.Reset();
        MainMenuAsked = false;
        PrintedJournal = null;
        _conclusionShown = false;
        _lightsOn = null;
        SceneManager.Register("survival", SurvivalScene.Build);
        SceneManager.Register("conclusion", ConclusionScene.Build);
        SceneManager.Register("main_menu", () =>
        {
            MainMenuAsked = true;
            Console.WriteLine("The main menu was asked for. It is not part of this code: the example ends here.");
        });
        var session = new GameObject("GameSessionData").AddComponent<GameSessionData>();
        if (customEvents != null)
        {
            session.Setup.GameType = EGameType.CHALLENGE_SURVIVAL;
            session.CustomEventsPath = customEvents;
        }
        session.ToLoad = continueSaved;
        new GameObject("Loader").AddComponent<Loader>();
        SceneManager.LoadScene("survival");
        RunUntilIdle();
    }

    /// <summary>Runs frames until no coroutine is running (a transition, a fade, a double-click
    /// wait), printing the journal whenever its page changes.</summary>
    public static void RunUntilIdle()
    {
        int idle = 0;
        // The loop stops once two frames in a row are not busy, or after MaxIdleFrames frames in
        // all. A single quiet frame is not enough.
        for (int frame = 0; frame < MaxIdleFrames && idle < 2; frame++)
        {
            Engine.Frame();
            PrintChanges();
            if (Engine.Busy)
            {
                idle = 0;
                // Each busy frame takes at least a millisecond of real time.
                Thread.Sleep(1);
            }
            else
            {
                idle++;
            }
        }
        // The conclusion screen is printed at most once per Boot, the first time an idle point
        // finds its scene active.
        if (SceneManager.ActiveSceneName == "conclusion" && !_conclusionShown)
        {
            _conclusionShown = true;
            Console.WriteLine(Show());
        }
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
            PrintChanges();
        }
    }

    /// <summary>Clicks the object: the pointer enters it, presses it (twice for a double click)
    /// and clicks it. Gives the reason when it cannot be clicked.</summary>
    public static string Click(string name, bool twice = false)
    {
        // Refusal runs before the object is touched. It gives a readable answer for missing,
        // hidden or unavailable objects.
        string refusal = Refusal(name);
        if (refusal != null)
            return refusal;
        GameObject target = GameObject.Find(name);
        dfControl control = target.GetComponent<dfControl>();
        // Objects with a dfControl are clicked at their position. Others get Vector3.forward.
        Input.mousePosition = control != null ? control.Position : Vector3.forward;
        target.SendMessage("OnMouseEnter");
        target.SendMessage("OnMouseDown");
        if (twice)
        {
            // One frame passes between the two presses, so the second press lands in a later
            // frame, as a double click does.
            Engine.Frame();
            target.SendMessage("OnMouseDown");
        }
        target.SendMessage("OnClick");
        RunUntilIdle();
        return null;
    }

    public static void PressAnyKey()
    {
        // anyKey is held for exactly one frame.
        Input.anyKey = true;
        Engine.Frame();
        Input.anyKey = false;
        RunUntilIdle();
    }

    /// <summary>Why the object cannot be clicked now, or null when it can: an interactor takes a
    /// click while it, or one it passes the click on to, is available.</summary>
    private static string Refusal(string name)
    {
        GameObject target = GameObject.Find(name);
        if (target == null)
            return "There is no '" + name + "' to click here.";
        dfControl control = target.GetComponent<dfControl>();
        if (control != null && !control.IsVisible)
            return "'" + name + "' is not shown.";
        SurvivalInteractor interactor = target.GetComponent<SurvivalInteractor>();
        dfControl item = null;
        // An interactor is refused only when neither it nor any of its alternatives is available.
        // A null alternatives array counts as none. This is how the Hatch passes a click on to the
        // Door.
        if (interactor != null && !interactor.IsAvailable(ref item)
            && !(SceneTools.Get<SurvivalInteractor[]>(interactor, "_alternativeInteractors") ?? new SurvivalInteractor[0]).Any(other => other.IsAvailable(ref item)))
            return "'" + name + "' is not there now.";
        return null;
    }

    /// <summary>What changed in the frame: the journal's page, and the lights going off or on.</summary>
    private static void PrintChanges()
    {
        PrintJournalIfChanged();
        // This uses Unity's bool test, so a destroyed sprite counts as absent and nothing is
        // printed.
        if (!SurvivalScene.Lights)
            return;
        bool on = SurvivalScene.Lights.IsVisible;
        // Nothing is printed for the first reading, only for a change from a known state.
        if (_lightsOn.HasValue && _lightsOn != on)
            Console.WriteLine("~ lights: " + (on ? "on" : "off"));
        _lightsOn = on;
    }

    private static void PrintJournalIfChanged()
    {
        // PrintedJournal is null after Boot, so the first text always prints. An unchanged page
        // prints nothing.
        if (SurvivalScene.Journal == null || SurvivalScene.Journal.Text == PrintedJournal)
            return;
        PrintedJournal = SurvivalScene.Journal.Text;
        Console.WriteLine();
        Console.WriteLine("=== Journal ===");
        Console.WriteLine(Plain(PrintedJournal));
    }

    /// <summary>Rich text as the console shows it: line breaks, icons in brackets, no tags.</summary>
    public static string Plain(string richText)
    {
        // The order matters: breaks first, then images become their src in brackets, then every
        // other tag is dropped. For example, "Day 2<br><img src=\"icon_soup\"/><b>ok</b>" becomes
        // "Day 2\n[icon_soup]ok". Null gives an empty string.
        string text = Regex.Replace(richText ?? string.Empty, "<br>", "\n");
        text = Regex.Replace(text, "<img[^>]*src=\"([^\"]*)\"[^>]*>", "[$1]");
        return Regex.Replace(text, "<[^>]+>", string.Empty).TrimEnd();
    }

    /// <summary>What the player sees now: the journal, the panels that are shown and the
    /// tooltips, or the conclusion screen.</summary>
    public static string Show()
    {
        var sb = new StringBuilder();
        if (SceneManager.ActiveSceneName == "conclusion" && ConclusionScene.Control)
        {
            ConclusionControl conclusion = ConclusionScene.Control;
            sb.AppendLine(conclusion._text.text);
            sb.AppendLine(Columns(conclusion._conclusionLeftLabel.text, conclusion._conclusionLeftValue.text));
            sb.AppendLine(Columns(conclusion._conclusionRightLabel.text, conclusion._conclusionRightValue.text));
            foreach (string picture in new[] { "Ted", "Mom", "Rocket" })
                if (GameObject.Find("Canvas/" + picture).GetComponent<Image>().enabled)
                    sb.AppendLine("[picture: " + picture + "]");
            return sb.ToString().TrimEnd();
        }
        if (!SurvivalScene.Control)
            return "(nothing to show)";
        sb.AppendLine("--- " + Text("Title") + " ---");
        AppendJournalPage(sb);
        sb.AppendLine("Event: " + Plain(Text("EventText")));
        AppendShown(sb, "YesNoPanel", "ButtonYes", "ButtonNo");
        // Panel N holds N item slots, named "ItemN_i" as BuildEventPanels creates them. For
        // example, ItemPanel3 has Item3_1 to Item3_3.
        for (int count = 1; count <= 4; count++)
        {
            if (Shown("ItemPanel" + count))
            {
                sb.Append("Items:");
                for (int i = 1; i <= count; i++)
                {
                    EventItem item = GameObject.Find("Item" + count + "_" + i).GetComponent<EventItem>();
                    sb.Append(" Item" + count + "_" + i + "=" + item.ItemName + (Shown("Item" + count + "_" + i + "_Chosen") ? "(chosen)" : string.Empty));
                }
                sb.AppendLine();
            }
        }
        if (Shown("ExpeditionPanel"))
        {
            // The custom question replaces the default one whenever it is shown.
            sb.AppendLine("Expedition: " + Plain(Text(Shown("ExpeditionCustomQuestion") ? "ExpeditionCustomQuestion" : "ExpeditionQuestion")) + " " + Plain(Text("ExpeditionStatus")));
            foreach (string name in SurvivalScene.Family)
                sb.AppendLine("  Send_" + name + (Shown("Send_" + name + "_Chosen") ? " (chosen) " : " ") + Plain(Text("Outlook_" + name)));
            AppendShown(sb, "InventoryPanel", SurvivalScene.ItemNames.Select(n => "Take_" + n).Where(Shown).Select(n => Shown(n + "_Chosen") ? n + "(chosen)" : n).ToArray());
        }
        if (Shown("RationPanel"))
        {
            sb.AppendLine("Rations: " + Plain(Text("RationPanel/TextLabel")).Replace("\n", " "));
            sb.AppendLine(string.Format("  food {0}, water {1}", SurvivalScene.Control.TheRationManager.FoodWithConsumption, SurvivalScene.Control.TheRationManager.WaterWithConsumption));
            foreach (string name in SurvivalScene.Family)
                sb.AppendLine("  " + name + ": GiveFood_" + name + (Shown("FoodMark_" + name) ? "*" : string.Empty) + " GiveWater_" + name + (Shown("WaterMark_" + name) ? "*" : string.Empty) + " GiveMedkit_" + name + (Shown("MedkitMark_" + name) ? "*" : string.Empty));
        }
        AppendShelter(sb);
        Transform layer = GameObject.Find("InteractionLayer")?.transform;
        if (layer != null)
            sb.AppendLine("Interactors: " + string.Join(" ", Enumerable.Range(0, layer.childCount).Select(i => layer.GetChild(i).name).Where(name => Refusal(name) == null)));
        foreach (string tooltip in new[] { "Tooltip1", "Tooltip2" })
            if (Shown(tooltip))
                sb.AppendLine("Tooltip: " + Plain(Text(tooltip)).Replace("\n", " / "));
        // The button is never found hidden while the event still waits for an answer.
        sb.Append(Shown("NextDayButton") ? "NextDayButton is shown." : "Answer the event first.");
        return sb.ToString();
    }

    /// <summary>The journal's page that is open, as the label shows it (a page is as many lines
    /// as fit its height), with the page's number and the doodles shown.</summary>
    private static void AppendJournalPage(StringBuilder sb)
    {
        dfRichTextLabel journal = SurvivalScene.Journal;
        int lines = Mathf.FloorToInt(journal.Height / journal.FontSize);
        int page = Mathf.RoundToInt(journal.ScrollPosition.y / journal.Height);
        sb.AppendLine(string.Format("(page {0} of {1})", page + 1, SurvivalScene.Control.TheSurvivalGUI.StatusPages));
        sb.AppendLine(string.Join("\n", Plain(journal.Text).Split('\n').Skip(page * lines).Take(lines)).TrimEnd());
        string[] doodles = GameObject.Find("StatusPanel").GetComponent<dfControl>().Controls.Concat(GameObject.Find("EventPanel").GetComponent<dfControl>().Controls)
            .Where(control => control.name.StartsWith("doodle_") && control.IsVisible).Select(control => control.name).ToArray();
        if (doodles.Length > 0)
            sb.AppendLine("Doodles: " + string.Join(" ", doodles));
        sb.AppendLine();
    }

    /// <summary>The shelter as drawn: the objects shown, each character's parts and hat sprite,
    /// the fan and the map mark.</summary>
    private static void AppendShelter(StringBuilder sb)
    {
        Transform scene = GameObject.Find("Scene").transform;
        var shown = new System.Collections.Generic.List<string>();
        for (int i = 0; i < scene.childCount; i++)
        {
            dfControl control = scene.GetChild(i).GetComponent<dfControl>();
            if (!control.IsVisible)
                continue;
            string[] parts = control.Controls.Where(part => part.IsVisible)
                .Select(part => part.name.EndsWith("_hat") ? ((dfSprite)part).SpriteName : part.name)
                .Where(part => part.Length > 0).ToArray();
            shown.Add(parts.Length > 0 ? control.name + "(" + string.Join(" ", parts) + ")" : control.name);
        }
        sb.AppendLine("Shelter: " + string.Join(" ", shown) + (SurvivalScene.Control.TheSurvivalGUI.FanOn ? " [fan running]" : string.Empty));
    }

    private static string Columns(string labels, string values)
    {
        string[] left = labels.Split('\n'), right = values.Split('\n');
        // Labels and values are paired line by line with no separator. Values beyond the last
        // label are dropped, and so are empty lines. For example, "Days \nFood " with "12\n3"
        // gives "Days 12\nFood 3".
        return string.Join("\n", left.Select((label, i) => label + (i < right.Length ? right[i] : string.Empty)).Where(line => line.Length > 0));
    }

    private static void AppendShown(StringBuilder sb, string panel, params string[] names)
    {
        if (Shown(panel))
            sb.AppendLine(panel + ": " + string.Join(" ", names.Where(Shown)));
    }

    private static bool Shown(string name)
    {
        GameObject go = GameObject.Find(name);
        // Every name passed here must carry a dfControl when it exists.
        return go != null && go.GetComponent<dfControl>().IsVisible;
    }

    private static string Text(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go == null)
            return string.Empty;
        dfLabel label = go.GetComponent<dfLabel>();
        // A dfLabel is preferred. Otherwise the object must carry a dfRichTextLabel. A missing
        // object gives an empty string.
        return label != null ? label.Text : go.GetComponent<dfRichTextLabel>().Text;
    }
}

public static class Program
{
    private const string Help = "Commands: click <name> | dclick <name> (double click) | key | frames <n> | show | quit";

    public static void Main(string[] args)
    {
        Game.Boot(args.Contains("--continue"), args.Contains("--challenge") ? "Events/Challenge" : null);
        Console.WriteLine(Help);
        string line;
        // Reading stops when the main menu is asked for, at end of input, or on "quit".
        while (!Game.MainMenuAsked && (line = Console.ReadLine()) != null)
        {
            // Input is split into the command and the rest of the line. The rest is trimmed again
            // below, since it may keep leading spaces.
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            string argument = words.Length > 1 ? words[1].Trim() : string.Empty;
            switch (words[0])
            {
                case "click":
                case "dclick":
                    Console.WriteLine(Game.Click(argument, words[0] == "dclick") ?? "ok");
                    break;
                case "key":
                    Game.PressAnyKey();
                    break;
                case "frames":
                    int count;
                    // A missing or non-numeric count runs one frame. A negative count runs none.
                    Game.Frames(int.TryParse(argument, out count) ? count : 1);
                    break;
                case "show":
                    Console.WriteLine(Game.Show());
                    break;
                case "quit":
                    return;
                default:
                    Console.WriteLine(Help);
                    break;
            }
        }
    }
}
