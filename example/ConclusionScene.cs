using Assets.Scripts.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static SceneTools;

/// <summary>
/// The "conclusion" scene, as its scene file would hold it: the headline, the four stat texts,
/// the Ted, Mom and Rocket pictures, the circle fader and the event system.
/// </summary>
public static class ConclusionScene
{
    public static ConclusionControl Control { get; private set; }

    public static void Build()
    {
        GameObject canvas = Create("Canvas");
        // The canvas stays inactive while it is filled, so no component on it or its children
        // wakes before every serialized field below is set. Activating it at the end wakes them
        // all at once.
        canvas.SetActive(false);
        var eventSystem = Create("EventSystem", canvas.transform).AddComponent<EventSystem>();
        Control = Create("ConclusionControl", canvas.transform).AddComponent<ConclusionControl>();
        Set(Control, "_texts", Resources.Load<TextCollection>("Texts/Conclusion"));
        Control._text = Create("Headline", canvas.transform).AddComponent<Wrapped>();
        Control._conclusionLeftLabel = Create("LeftLabel", canvas.transform).AddComponent<Wrapped>();
        Control._conclusionLeftValue = Create("LeftValue", canvas.transform).AddComponent<Wrapped>();
        Control._conclusionRightLabel = Create("RightLabel", canvas.transform).AddComponent<Wrapped>();
        Control._conclusionRightValue = Create("RightValue", canvas.transform).AddComponent<Wrapped>();
        // The field name comes from the picture name ("Ted" gives "_ted"), so it must match the
        // field name on ConclusionControl.
        foreach (string picture in new[] { "Ted", "Mom", "Rocket" })
            Set(Control, "_" + picture.ToLower(), Create(picture, canvas.transform).AddComponent<Image>());

        GameObject faderObject = Create("CircleFader", canvas.transform);
        var image = faderObject.AddComponent<Image>();
        faderObject.AddComponent<dfTweenColor>();
        var fader = faderObject.AddComponent<CircleFader>();
        Set(fader, "circleFaderMaterialShader", new Shader { name = "CircleFader" });
        Set(fader, "_image", image);
        Set(fader, "_eventSystem", eventSystem);
        // Only now do the components' Awake and OnEnable run, with all fields in place.
        canvas.SetActive(true);
    }
}
