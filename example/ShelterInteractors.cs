using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using static SceneTools;

/// <summary>
/// The survival scene's interactors, as its scene file would hold them: what the player can click
/// in the shelter, each with its interactions.
/// </summary>
public static class ShelterInteractors
{
    public static SurvivalInteractor[] Build(Transform layer, Transform scene)
    {
        var interactors = new List<SurvivalInteractor>
        {
            Interactor(layer, "SoupShelf", Bound(scene, "soup_shelf"), Interaction(ESurvivalInteractionType.REPORT_FOOD, "srv_int_soup", "srv_int_cans")),
            Interactor(layer, "WaterShelf", Bound(scene, "water_shelf"), Interaction(ESurvivalInteractionType.REPORT_WATER, "srv_int_water", "srv_int_bottles")),
            Interactor(layer, "Radio", Bound(scene, "radio_set"),
                With(Interaction(ESurvivalInteractionType.PLAY_RADIO, "RadioStatic", "RadioNews1", "3", "1", "RadioNews2", "5", "1"), "_dayRunLimit", 3)),
            Interactor(layer, "Door", Bound(scene, "door"), Interaction(ESurvivalInteractionType.PLAY_SOUND, "Knocking")),
            Interactor(layer, "Walls", null, Interaction(ESurvivalInteractionType.PLAY_SOUND_GROUP, "Creaks")),
            Interactor(layer, "Lights", Bound(scene, "lights"), With(Interaction(ESurvivalInteractionType.FLICKER_LIGHTS), "_runLimit", 3)),
            Interactor(layer, "Fan", Bound(scene, "fan"), Interaction(ESurvivalInteractionType.TOGGLE_FAN)),
            Interactor(layer, "Map", Bound(scene, "map"), Interaction(ESurvivalInteractionType.MAP_MARK)),
            Interactor(layer, "Fly", Bound(scene, "fly"), With(Interaction(ESurvivalInteractionType.KILL_FLY), "_runLimit", 1)),
            Interactor(layer, "Window", null, With(Interaction(ESurvivalInteractionType.GET_RANDOM_TEXT), "_textData", Resources.Load<TextCollection>("Texts/Thoughts"))),
            Interactor(layer, "Rat", Bound(scene, "rat"), Interaction(ESurvivalInteractionType.SHOW_OBJECT, "cockroach", "true"))
        };
        // Index 3 is the Door, so reordering the list above changes what the Hatch passes its
        // clicks on to.
        SurvivalInteractor door = interactors[3];
        // The Hatch is inactive itself and has only the Door as an alternative. A click on it is
        // accepted only while the Door is available.
        interactors.Add(Interactor(layer, "Hatch", null, Interaction(ESurvivalInteractionType.NONE), "_active", false, "_alternativeInteractors", new[] { door }));
        foreach (string name in SurvivalScene.Family)
        {
            SurvivalInteraction report = Interaction(ESurvivalInteractionType.REPORT_CHARACTER, name);
            SurvivalInteraction hat = With(Interaction(ESurvivalInteractionType.CHANGE_HAT, name, "HatChange"), "_primaryInteraction", false);
            // These field names are set by reflection and must match the interactor's fields
            // letter for letter. The report interaction comes first. The hat change is marked as
            // not primary.
            interactors.Add(Interactor(layer, "Char_" + name, Bound(scene, name), new[] { report, hat }, "_characterInteration", true, "_customText", "srv_int_" + name,
                "_bindedItemsChildrenTest", true, "_bindedItemsChilder", LivingParts(scene, name)));
        }
        return interactors.ToArray();
    }

    private static dfControl[] Bound(Transform scene, string name)
    {
        return new[] { scene.Find(name).GetComponent<dfControl>() };
    }

    /// <summary>The parts that show the character alive in the shelter: not its dead body, nor
    /// the hat it keeps on it.</summary>
    private static Array LivingParts(Transform scene, string name)
    {
        // BindedItems is a non-public nested type, so it is created by reflection and wrapped in a
        // one-element array of that type.
        Type type = typeof(SurvivalInteractor).GetNestedType("BindedItems", BindingFlags.NonPublic);
        object parts = Activator.CreateInstance(type);
        // The dead body and the hat are left out, so the character counts as present only through
        // its living parts.
        Set(parts, "_bindedItems", Bound(scene, name)[0].Controls.Where(part => part.name != name + "_dead" && part.name != name + "_hat").ToList());
        Array children = Array.CreateInstance(type, 1);
        children.SetValue(parts, 0);
        return children;
    }

    private static SurvivalInteraction Interaction(ESurvivalInteractionType type, params string[] parameters)
    {
        return New<SurvivalInteraction>("_interactionType", type, "_parameters", parameters);
    }

    private static SurvivalInteraction With(SurvivalInteraction interaction, string field, object value)
    {
        Set(interaction, field, value);
        return interaction;
    }

    private static SurvivalInteractor Interactor(Transform layer, string name, dfControl[] bound, SurvivalInteraction interaction, params object[] fieldsAndValues)
    {
        return Interactor(layer, name, bound, new[] { interaction }, fieldsAndValues);
    }

    private static SurvivalInteractor Interactor(Transform layer, string name, dfControl[] bound, SurvivalInteraction[] interactions, params object[] fieldsAndValues)
    {
        dfControl control = Control<dfControl>(name, layer);
        // The click area is placed over the shelter object it stands for. Interactors without a
        // bound object keep their default position.
        if (bound != null)
            control.RelativePosition = bound[0].RelativePosition;
        var interactor = control.gameObject.AddComponent<SurvivalInteractor>();
        Set(interactor, "_bindedItems", bound);
        Set(interactor, "_interactions", interactions);
        // Entries are read as field/value pairs. A trailing unpaired entry is ignored.
        for (int i = 0; i + 1 < fieldsAndValues.Length; i += 2)
            Set(interactor, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
        return interactor;
    }
}
