using UnityEngine;

/// <summary>
/// The fly in the shelter: it buzzes with a looping sound until StopSound.
/// </summary>
public class Fly : MonoBehaviour
{
    [SerializeField]
    private string _buzzSound = "FlyBuzz";

    private AudioSource _buzz;

    private void Start()
    {
        _buzz = GlobalTools.PlaySound(_buzzSound, true, 0f, float.MaxValue, float.MaxValue, gameObject);
    }

    public void StopSound()
    {
        GlobalTools.StopSound(_buzz, true, 0f);
        _buzz = null;
    }
}
