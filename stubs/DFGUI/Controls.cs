// Stand-in for the df UI library, not its code: controls with visibility (a hidden parent hides its
// children), text, tooltips, finding among descendants, sizes and positions as plain values, and
// tweens that record Play/Stop - written from what the game's scripts and the example call.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace dfGUIEnums
{
    // The library keeps its enumerations here; the game's scripts only import the namespace.
    internal enum dfNamespaceMarker
    {
    }
}

public class dfControl : MonoBehaviour
{
    private bool _isVisible = true;
    private Vector2 _size;

    public bool IsVisible
    {
        get { return _isVisible && (Parent == null || Parent.IsVisible); }
        set { _isVisible = value; }
    }

    public string Tooltip { get; set; } = string.Empty;
    public float Opacity { get; set; } = 1f;
    public Vector3 RelativePosition { get; set; }

    public Vector3 Position
    {
        get { return RelativePosition; }
        set { RelativePosition = value; }
    }

    public Vector2 Size
    {
        get { return _size; }
        set { _size = value; }
    }

    public float Width
    {
        get { return _size.x; }
        set { _size.x = value; }
    }

    public float Height
    {
        get { return _size.y; }
        set { _size.y = value; }
    }

    public dfControl Parent
    {
        get { return transform.parent != null ? transform.parent.GetComponent<dfControl>() : null; }
    }

    public IList<dfControl> Controls
    {
        get
        {
            var controls = new List<dfControl>();
            for (int i = 0; i < transform.childCount; i++)
            {
                dfControl control = transform.GetChild(i).GetComponent<dfControl>();
                if (control != null)
                    controls.Add(control);
            }
            return controls;
        }
    }

    /// <summary>The first descendant control with the name, breadth first.</summary>
    public dfControl Find(string controlName)
    {
        var queue = new Queue<dfControl>(Controls);
        while (queue.Count > 0)
        {
            dfControl control = queue.Dequeue();
            if (control.name == controlName)
                return control;
            foreach (dfControl child in control.Controls)
                queue.Enqueue(child);
        }
        return null;
    }

    public void Show()
    {
        IsVisible = true;
    }

    public void Hide()
    {
        IsVisible = false;
    }

    /// <summary>Where the ray meets this control, relative to its position.</summary>
    public Vector2 GetHitPosition(Ray ray)
    {
        return new Vector2(ray.origin.x - Position.x, ray.origin.y - Position.y);
    }

    public dfGUIManager GetManager()
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            dfGUIManager manager = t.GetComponent<dfGUIManager>();
            if (manager != null)
                return manager;
        }
        return FindObjectOfType<dfGUIManager>();
    }
}

public class dfPanel : dfControl
{
}

public class dfLabel : dfControl
{
    public string Text { get; set; } = string.Empty;
}

public class dfSprite : dfControl
{
    public string SpriteName { get; set; } = string.Empty;
    public float FillAmount { get; set; } = 1f;
    public dfAtlas Atlas { get; set; }
}

public class dfRichTextLabel : dfControl
{
    public string Text { get; set; } = string.Empty;
    public int FontSize { get; set; } = 20;
    public Vector2 ScrollPosition { get; private set; }

    /// <summary>One line of FontSize height per line break, plus the last line.</summary>
    public Vector2 ContentSize
    {
        get
        {
            if (string.IsNullOrEmpty(Text))
                return Vector2.zero;
            int lines = (Text.Length - Text.Replace("<br>", string.Empty).Length) / "<br>".Length + 1;
            return new Vector2(Width, lines * FontSize);
        }
    }

    public void ScrollToTop()
    {
        ScrollPosition = Vector2.zero;
    }

    public void ScrollToBottom()
    {
        ScrollPosition = new Vector2(0f, ContentSize.y > Height ? ContentSize.y - Height : 0f);
    }

    public void ForceScrollPosition(Vector2 position)
    {
        ScrollPosition = position;
    }
}

/// <summary>Maps screen coordinates (origin bottom left) to the GUI's (origin top left).</summary>
public class dfGUIManager : MonoBehaviour
{
    private readonly Vector2 _screenSize = new Vector2(1920f, 1080f);

    public Vector2 ScreenToGui(Vector2 position)
    {
        return new Vector2(position.x, _screenSize.y - position.y);
    }

    public Vector2 GetScreenSize()
    {
        return _screenSize;
    }
}

public class dfAtlas : ScriptableObject
{
    private Material _material;

    public void UnloadAssets()
    {
        _material = null;
    }

    public Material CreateMaterial()
    {
        return _material ?? (_material = new Material(null) { name = name });
    }
}

public class dfTweenPlayableBase : MonoBehaviour
{
    public bool IsPlaying { get; private set; }

    public void Play()
    {
        IsPlaying = true;
    }

    public void Stop()
    {
        IsPlaying = false;
    }
}

public class dfTweenColor : dfTweenPlayableBase
{
}
