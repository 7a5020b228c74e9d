using UnityEngine;

/// <summary>
/// A part of a character's picture (body, head, eyelids, hair, hat...) and the states in which it
/// fits: Character.Show picks the parts that fit the character best.
/// </summary>
public class CharBodyPartData : MonoBehaviour
{
    public enum EBodyPartType
    {
        BODY,
        EYELIDS,
        HEAD,
        LAYER,
        SPECIAL,
        HAT,
        HAIR
    }

    [SerializeField]
    private EBodyPartType _bodyPartType;

    [SerializeField]
    private int _variant;

    [SerializeField]
    private bool _sick;

    [SerializeField]
    private bool _hurt;

    [SerializeField]
    private bool _tired;

    [SerializeField]
    private bool _fatigued;

    [SerializeField]
    private bool _crazy;

    [SerializeField]
    private bool _dead;

    [SerializeField]
    private int _progressIndex;

    [SerializeField]
    private string _tag = string.Empty;

    [Range(0f, 1f)]
    [SerializeField]
    private float _chanceToShow = 1f;

    [SerializeField]
    private string _decorSuffix = string.Empty;

    public EBodyPartType BodyPartType
    {
        get { return _bodyPartType; }
    }

    public string BodyPartName
    {
        get { return gameObject.name; }
    }

    public GameObject Handle
    {
        get { return gameObject; }
    }

    public int Variant
    {
        get { return _variant; }
    }

    public bool Sick
    {
        get { return _sick; }
    }

    public bool Hurt
    {
        get { return _hurt; }
    }

    public bool Tired
    {
        get { return _tired; }
    }

    public bool Fatigued
    {
        get { return _fatigued; }
    }

    public bool Crazy
    {
        get { return _crazy; }
    }

    public bool Dead
    {
        get { return _dead; }
    }

    public int ProgressIndex
    {
        get { return _progressIndex; }
    }

    public string Tag
    {
        get { return _tag; }
    }

    public float ChanceToShow
    {
        get { return _chanceToShow; }
    }

    public string DecorSuffix
    {
        get { return _decorSuffix; }
    }

    /// <summary>
    /// How well the part fits the character, worked out while choosing parts.
    /// </summary>
    public int Weight { get; set; }

    /// <summary>
    /// The states the part shows, as CharacterManager.CalculateCharFlags gives them.
    /// </summary>
    public int Flags { get; set; }
}
