using System;
using UnityEngine;

/// <summary>
/// The pause button: a click opens or closes the pause menu and tells listeners.
/// </summary>
public class PauseMenuControl : MonoBehaviour
{
    [SerializeField]
    private dfControl _menu;

    private bool _paused;

    public event Action Pause;

    public event Action Unpause;

    private void OnClick()
    {
        _paused = !_paused;
        if (_menu != null)
            _menu.IsVisible = _paused;
        Action handler = _paused ? Pause : Unpause;
        if (handler != null)
            handler();
    }
}
