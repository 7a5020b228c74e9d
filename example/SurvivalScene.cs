using System.Collections.Generic;
using UnityEngine;
using static SceneTools;

/// <summary>
/// The "survival" scene, as its scene file would hold it: the shelter with the family, the journal
/// and its panels, and the SurvivalControl with its managers' serialized fields.
/// </summary>
public static class SurvivalScene
{
    /// <summary>
    /// These names become suffixes of object and field names throughout, for example "Send_dad" and
    /// "_expeditionDadLabel".
    /// </summary>
    public static readonly string[] Family = { "dad", "mom", "son", "daughter" };

    public static readonly string[] ItemNames =
    {
        "axe", "gasmask", "padlock", "medkit", "radio", "rifle", "map", "flashlight",
        "cards", "checkers", "bugspray", "harmonica", "suitcase", "book"
    };

    /// <summary>
    /// These must be names from ItemNames. Each one gets _canBeDamaged set on its template.
    /// </summary>
    private static readonly string[] Damageable = { "axe", "gasmask", "radio", "rifle", "flashlight" };

    public static readonly string[] EventDoodles = { "doodle_rat", "doodle_radio", "doodle_door", "doodle_soup" };

    /// <summary>The journal's label: the console reads the page from it, even once the scene is gone.</summary>
    public static dfRichTextLabel Journal { get; private set; }

    public static SurvivalControl Control { get; private set; }

    /// <summary>The lights' sprite: the console tells when they go off or on.</summary>
    public static dfSprite Lights { get; private set; }

    public static void Build()
    {
        GameObject gui = Create("GUI");
        // The GUI stays inactive until every reference is set, so the managers and controls wake
        // only at the end with their fields filled.
        gui.SetActive(false);
        gui.AddComponent<dfGUIManager>();
        Create("Main Camera").AddComponent<Camera>();

        dfControl scene = Control<dfPanel>("Scene", gui.transform, true, 1920f, 1080f);
        BuildShelter(scene.transform);
        foreach (string name in Family)
            BuildCharacter(scene.transform, name, true);
        BuildCharacter(scene.transform, "cat", false);

        var control = Create("SurvivalControl", gui.transform).AddComponent<SurvivalControl>();
        Control = control;
        var survivalGUI = control.TheSurvivalGUI;

        dfControl journal = Control<dfPanel>("Journal", gui.transform, true, 900f, 1000f);
        BuildJournal(journal.transform, survivalGUI);
        BuildEventPanels(journal.transform, control, survivalGUI);
        BuildExpeditionPanel(journal.transform, survivalGUI);
        BuildRationPanel(journal.transform, survivalGUI);
        Set(survivalGUI, "_endGui", Control<dfPanel>("EndPanel", journal.transform, false));

        Set(survivalGUI, "_sceneControl", scene);
        // This is kept in a static so the console can still read the lights' state between frames.
        Lights = scene.transform.Find("lights").GetComponent<dfSprite>();
        Set(survivalGUI, "_lights", Lights);
        Set(survivalGUI, "_fly", scene.transform.Find("fly").GetComponent<dfSprite>());
        Set(survivalGUI, "_dust", scene.transform.Find("dust").gameObject);
        // These paths depend on BuildShelter creating fan_cycle and fan_runner under "fan".
        Set(survivalGUI, "_fanCycle", scene.transform.Find("fan/fan_cycle").GetComponent<dfTweenPlayableBase>());
        Set(survivalGUI, "_fanRunner", scene.transform.Find("fan/fan_runner").GetComponent<dfTweenPlayableBase>());
        var timer = Create("DayTimer", gui.transform).AddComponent<Wrapped>();
        Set(survivalGUI, "_datTimerText", timer);
        var atlases = new List<dfAtlas>();
        foreach (string atlasName in new[] { "HatsAtlas", "HatsAtlas2" })
        {
            var atlas = ScriptableObject.CreateInstance<dfAtlas>();
            atlas.name = atlasName;
            atlases.Add(atlas);
        }
        Set(survivalGUI, "_additionalContentAtlases", atlases);

        Set(survivalGUI, "_tooltip1", Tooltip("Tooltip1", gui.transform));
        Set(survivalGUI, "_tooltip2", Tooltip("Tooltip2", gui.transform));
        dfControl layer = Control<dfPanel>("InteractionLayer", gui.transform, true, 1920f, 1080f);
        Set(survivalGUI, "_interactionLayer", layer);
        Set(control, "_interactors", ShelterInteractors.Build(layer.transform, scene.transform));

        dfControl pause = Control<dfControl>("PauseButton", gui.transform);
        Set(pause.gameObject.AddComponent<PauseMenuControl>(), "_menu", Control<dfPanel>("PauseMenu", gui.transform, false));
        // The button must exist before the lookup of "NextDayButton" below.
        Button("NextDayButton", gui.transform, control.NextDay, false);
        Button("JournalButton", gui.transform, () => survivalGUI.ShowJournalTemp(survivalGUI.JournalHiddenTemp));
        Button("PageNext", journal.transform, () => control.FlipStatusPage(true));
        Button("PagePrev", journal.transform, () => control.FlipStatusPage(false));

        Set(control, "_journal", journal);
        Set(control, "_nextDayButton", gui.transform.Find("NextDayButton").GetComponent<dfControl>());
        Set(control, "_scene", scene);
        SetManagers(control);

        gui.SetActive(true);
    }

    private static void SetManagers(SurvivalControl control)
    {
        EventManager events = control.TheEventManager;
        foreach (string collection in new[] { "Intro", "Outro", "Ration", "Status", "Short", "Event", "Expedition" })
            Set(events, "_" + char.ToLower(collection[0]) + collection.Substring(1) + "Texts", Resources.Load<TextCollection>("Texts/" + collection));
        Set(events, "_expeditionChanceIncreasers", new[] { "map", "flashlight" });

        var templates = new List<Item>
        {
            New<Item>("_survivalName", "food", "_iconName", "icon_soup"),
            New<Item>("_survivalName", "water", "_iconName", "icon_bottle")
        };
        foreach (string name in ItemNames)
            templates.Add(New<Item>("_survivalName", name, "_iconName", "icon_" + name, "_canBeDamaged", System.Array.IndexOf(Damageable, name) >= 0));
        Set(control.TheItemManager, "_itemTemplates", templates);

        var decors = new List<CharacterManager.CharacterDecor>();
        foreach (string name in Family)
            decors.Add(New<CharacterManager.CharacterDecor>("_character", name, "_decors", new[] { name + "_decor_1", name + "_decor_2" }));
        Set(control.TheCharacterManager, "_decors", decors);
    }

    private static void BuildShelter(Transform scene)
    {
        foreach (string name in new[] { "soup_shelf", "water_shelf", "radio_set", "lights", "door" })
            Control<dfSprite>(name, scene);
        dfControl fan = Control<dfSprite>("fan", scene);
        Create("fan_cycle", fan.transform).AddComponent<dfTweenPlayableBase>();
        Create("fan_runner", fan.transform).AddComponent<dfTweenPlayableBase>();
        dfControl map = Control<dfSprite>("map", scene, true, 200f, 150f);
        map.RelativePosition = new Vector3(800f, 300f);
        Control<dfSprite>("marker", map.transform, false, 10f, 10f);
        Control<dfSprite>("fly", scene, true, 10f, 10f).gameObject.AddComponent<Fly>();
        Control<dfSprite>("dust", scene);
        foreach (string name in new[] { "rat", "cockroach", "boarded_door", "drawing" })
            Control<dfSprite>(name, scene, false);
        // The map was already built above with its marker. A second object named "map" would make
        // the lookup by name ambiguous.
        foreach (string name in ItemNames)
            if (name != "map")
                Control<dfSprite>(name, scene, false);
        foreach (string name in Family)
        {
            Control<dfSprite>(name + "_decor_1", scene, false);
            Control<dfSprite>(name + "_decor_2", scene, false);
        }
    }

    /// <summary>A character's object "Scene/&lt;name&gt;" with its body parts, all hidden until
    /// the character is shown: healthy, sick, grown-up and dead variants, eyelids, hair, a hat.</summary>
    private static void BuildCharacter(Transform scene, string name, bool person)
    {
        Transform character = Control<dfPanel>(name, scene).transform;
        Part(character, name + "_body", CharBodyPartData.EBodyPartType.BODY);
        Part(character, name + "_dead", CharBodyPartData.EBodyPartType.SPECIAL, "_dead", true);
        if (!person)
            return;
        Part(character, name + "_body_sick", CharBodyPartData.EBodyPartType.BODY, "_sick", true);
        Part(character, name + "_body_grown", CharBodyPartData.EBodyPartType.BODY, "_progressIndex", 2);
        Part(character, name + "_head", CharBodyPartData.EBodyPartType.HEAD);
        Part(character, name + "_head_sick", CharBodyPartData.EBodyPartType.HEAD, "_sick", true);
        Part(character, name + "_head_crazy", CharBodyPartData.EBodyPartType.HEAD, "_crazy", true);
        Part(character, name + "_eyelids", CharBodyPartData.EBodyPartType.EYELIDS);
        Part(character, name + "_layer_tired", CharBodyPartData.EBodyPartType.LAYER, "_tired", true);
        Part(character, name + "_layer_bandage", CharBodyPartData.EBodyPartType.LAYER, "_hurt", true);
        Part(character, name + "_hair", CharBodyPartData.EBodyPartType.HAIR);
        // The console reads this part's sprite name to show which hat is worn.
        Part(character, name + "_hat", CharBodyPartData.EBodyPartType.HAT, "_decorSuffix", "head");
        Part(character, name + "_mutant", CharBodyPartData.EBodyPartType.SPECIAL);
    }

    private static void Part(Transform character, string name, CharBodyPartData.EBodyPartType type, string field = null, object value = null)
    {
        dfSprite sprite = Control<dfSprite>(name, character, false);
        var part = sprite.gameObject.AddComponent<CharBodyPartData>();
        Set(part, "_bodyPartType", type);
        if (field != null)
            Set(part, field, value);
    }

    private static void BuildJournal(Transform journal, SurvivalGUI gui)
    {
        Set(gui, "_textTitleLabel", Control<dfLabel>("Title", journal));
        dfControl statusPanel = Control<dfPanel>("StatusPanel", journal, true, 800f, 160f);
        // The label's 160-unit height with its font size decides how many lines fit on a journal
        // page.
        dfRichTextLabel status = Control<dfRichTextLabel>("StatusLabel", statusPanel.transform, true, 800f, 160f);
        Journal = status;
        var shortDoodles = new[] { "doodle_smiley", "doodle_star" };
        var longDoodles = new[] { "doodle_bunker" };
        foreach (string doodle in shortDoodles)
            Control<dfSprite>(doodle, statusPanel.transform, false);
        foreach (string doodle in longDoodles)
            Control<dfSprite>(doodle, statusPanel.transform, false);
        Set(gui, "_statusPanels", new[] { (dfPanel)statusPanel });
        Set(gui, "_statusPagesLabels", new[] { status });
        Set(gui, "_shortStatusDoodles", shortDoodles);
        Set(gui, "_longStatusDoodles", longDoodles);
    }

    private static void BuildEventPanels(Transform journal, SurvivalControl control, SurvivalGUI gui)
    {
        dfPanel eventPanel = Control<dfPanel>("EventPanel", journal);
        Set(gui, "_eventPanel", eventPanel);
        Set(gui, "_eventTextLabel", Control<dfRichTextLabel>("EventText", eventPanel.transform, true, 800f, 200f));
        var doodles = new List<dfSprite>();
        foreach (string doodle in EventDoodles)
            doodles.Add(Control<dfSprite>(doodle, eventPanel.transform, false));
        Set(gui, "_eventDoodles", doodles.ToArray());

        dfPanel yesNo = Control<dfPanel>("YesNoPanel", journal, false);
        Button("ButtonYes", yesNo.transform, () => control.Decide(true));
        Button("ButtonNo", yesNo.transform, () => control.Decide(false));
        Set(gui, "_eventYesNoDecisionPanel", yesNo);

        // Item panel N holds N slots. Its field name takes the count, for example
        // "_eventItemDecisionPanel2".
        for (int count = 1; count <= 4; count++)
        {
            dfPanel panel = Control<dfPanel>("ItemPanel" + count, journal, false);
            for (int i = 1; i <= count; i++)
            {
                dfSprite sprite = Control<dfSprite>("Item" + count + "_" + i, panel.transform);
                EventItem item = sprite.gameObject.AddComponent<EventItem>();
                Set(item, "_sprite", sprite);
                Set(item, "_selection", Control<dfSprite>("Item" + count + "_" + i + "_Chosen", sprite.transform, false));
            }
            Set(gui, "_eventItemDecisionPanel" + count, panel);
        }
    }

    private static void BuildExpeditionPanel(Transform journal, SurvivalGUI gui)
    {
        dfPanel panel = Control<dfPanel>("ExpeditionPanel", journal, false);
        Set(gui, "_eventExpeditionPanel", panel);
        // A single panel serves as both the event's expedition panel and the expedition panel.
        Set(gui, "_expeditionPanel", panel);
        dfLabel question = Control<dfLabel>("ExpeditionQuestion", panel.transform);
        // The default question is localized once, when the scene is built.
        question.Text = Settings.Data.LocalizationManager.GetValue("srv_ex_question");
        Set(gui, "_eventExpeditionCharTextLabel", question);
        Set(gui, "_eventExpeditionCharCustomTextLabel", Control<dfLabel>("ExpeditionCustomQuestion", panel.transform, false));
        Set(gui, "_expeditionStatusLabel", Control<dfRichTextLabel>("ExpeditionStatus", panel.transform));
        dfPanel characters = Control<dfPanel>("CharacterPanel", panel.transform);
        foreach (string name in Family)
        {
            dfSprite sprite = Control<dfSprite>("Send_" + name, characters.transform);
            ExpeditionCharacter character = sprite.gameObject.AddComponent<ExpeditionCharacter>();
            Set(character, "_characterName", name);
            Set(character, "_selection", Control<dfSprite>("Send_" + name + "_Chosen", sprite.transform, false));
            // "dad" gives the field "_expeditionDadLabel".
            Set(gui, "_expedition" + char.ToUpper(name[0]) + name.Substring(1) + "Label", Control<dfLabel>("Outlook_" + name, characters.transform));
        }
        dfPanel inventory = Control<dfPanel>("InventoryPanel", panel.transform, false);
        var items = new List<SurvivalInventoryItem>();
        foreach (string name in ItemNames)
        {
            dfSprite sprite = Control<dfSprite>("Take_" + name, inventory.transform, false);
            SurvivalInventoryItem item = sprite.gameObject.AddComponent<SurvivalInventoryItem>();
            Set(item, "_itemName", name);
            Set(item, "_selection", Control<dfSprite>("Take_" + name + "_Chosen", sprite.transform, false));
            items.Add(item);
        }
        Set(gui, "_inventoryItems", items.ToArray());
    }

    private static void BuildRationPanel(Transform journal, SurvivalGUI gui)
    {
        dfPanel panel = Control<dfPanel>("RationPanel", journal, false);
        Set(gui, "_rationPanel", panel);
        Control<dfRichTextLabel>("TextLabel", panel.transform, true, 800f, 200f);
        var food = new List<dfSprite>();
        var water = new List<dfSprite>();
        // Each resource gets four ration sprites, "Food1" to "Food4" and "Water1" to "Water4".
        for (int i = 1; i <= 4; i++)
        {
            food.Add(Control<dfSprite>("Food" + i, panel.transform));
            water.Add(Control<dfSprite>("Water" + i, panel.transform));
        }
        Set(gui, "_foodRations", food.ToArray());
        Set(gui, "_waterRations", water.ToArray());
        Set(gui, "_foodExtraRations", Control<dfLabel>("FoodExtra", panel.transform, false));
        Set(gui, "_waterExtraRations", Control<dfLabel>("WaterExtra", panel.transform, false));
        var characters = new List<dfControl>();
        foreach (string name in Family)
        {
            dfPanel character = Control<dfPanel>("Rations_" + name, panel.transform);
            RationsCharacter rations = character.gameObject.AddComponent<RationsCharacter>();
            Set(rations, "_characterName", name);
            // Each family member gets three toggle buttons. The marks set below show which toggles
            // are on.
            Button("GiveFood_" + name, character.transform, rations.ToggleFood);
            Button("GiveWater_" + name, character.transform, rations.ToggleWater);
            Button("GiveMedkit_" + name, character.transform, rations.ToggleMedkit);
            Set(rations, "_food", Control<dfSprite>("FoodMark_" + name, character.transform, false));
            Set(rations, "_water", Control<dfSprite>("WaterMark_" + name, character.transform, false));
            Set(rations, "_medkit", Control<dfSprite>("MedkitMark_" + name, character.transform, false));
            characters.Add(character);
        }
        Set(gui, "_rationChars", characters.ToArray());
    }

    private static dfLabel Tooltip(string name, Transform parent)
    {
        dfLabel tooltip = Control<dfLabel>(name, parent, false, 400f, 40f);
        tooltip.gameObject.AddComponent<dfTweenPlayableBase>();
        return tooltip;
    }
}
