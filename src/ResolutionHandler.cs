using UnityEngine;

/// <summary>
/// Marks the scene's GUI as scaled to the device's resolution; the console has one fixed size.
/// </summary>
public class ResolutionHandler : MonoBehaviour
{
}
