/*
 * Runs the end-of-game conclusion screen from the session's conclusion and setup data. Awake hides
 * the headline and marks the session stage. Start then calls Initialize, which starts the jingle
 * coroutine, fills the statistics columns through GenerateConclusionStats and AddRecord, shows or
 * hides the character and rocket images, and sets the localized headline; Start also begins a
 * circle fade-in and subscribes to orientation changes. Once no circle fade is active, the first
 * key press or touch calls End, which fades out the jingle and the screen and passes ExitToMenu to
 * the fade so the session can return to the main menu.
 */
using Assets.Scripts.GUI;
using Assets.Scripts.Utils;
using Loading;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Serializable value type, so Unity can edit its three private fields in the inspector; each
/// property only reads or writes its backing field.
/// </summary>
[System.Serializable]
public struct SCamParams
{
    [SerializeField]
    private Vector3 _relocation;
    [SerializeField]
    private float _time;
    [SerializeField]
    private string _easeType;
    public Vector3 Relocation
    {
        get
        {
            return this._relocation;
        }
        set
        {
            this._relocation = value;
        }
    }
    public float Time
    {
        get
        {
            return this._time;
        }
        set
        {
            this._time = value;
        }
    }
    public string EaseType
    {
        get
        {
            return this._easeType;
        }
        set
        {
            this._easeType = value;
        }
    }
}
public class ConclusionControl : MonoBehaviour
{
    [SerializeField]
    private TextCollection _texts;
    [SerializeField]
    public Wrapped _text;
    [SerializeField]
    private Image _ted;
    [SerializeField]
    private Image _mom;
    [SerializeField]
    private Image _rocket;
    [SerializeField]
    public Wrapped _conclusionLeftLabel;
    [SerializeField]
    public Wrapped _conclusionRightLabel;
    [SerializeField]
    public Wrapped _conclusionLeftValue;
    [SerializeField]
    public Wrapped _conclusionRightValue;
    /// <summary>
    /// Handle returned by GlobalTools.PlaySound; stays null until PlayJingle's delay has passed and
    /// a sound was chosen, and End only stops it when it is non-null.
    /// </summary>
    private AudioSource _jingle;
    /// <summary>
    /// Set by End so that a key held or a touch kept over several frames starts only one fade-out.
    /// </summary>
    private bool _end;
    private void Awake()
    {
        // The headline starts as black with alpha 0, that is fully transparent; Awake runs before
        // Start, so this happens before Initialize writes the text.
        _text.color = new Color(0f, 0f, 0f, 0f);
        // The stage is only recorded when a GameSessionData instance exists at Awake.
        if (GameSessionData.Instance)
        {
            GameSessionData.Instance.CurrentGameStage = ECurrentGameStage.CONCLUSION;
        }
    }
    private void Start()
    {
        Initialize();
        // Fade-in lasts 1.5 seconds; Update ignores input while CircleFader.IsActive is true.
        StartCoroutine(GUIHelper.DoCircleFade(true, 1.5f));
        // Paired with the removal in OnDestroy so the event does not keep calling a destroyed
        // component.
        DeviceChange.OnOrientationChange += DeviceChange_OnOrientationChange;
    }

    private void OnDestroy()
    {
        DeviceChange.OnOrientationChange -= DeviceChange_OnOrientationChange;
    }

    private void DeviceChange_OnOrientationChange(DeviceOrientation orientation)
    {
    }

    /// <summary>
    /// Both checks test _end, so a key and a touch in the same frame still call End only once.
    /// </summary>
    private void Update()
    {
        if (!CircleFader.IsActive)
        {
            if (Input.anyKey && !_end)
            {
                End();
            }
            if (Input.touchCount > 0 && !_end)
            {
                End();
            }
        }
    }
    /// <summary>
    /// Custom conclusion audio overrides everything; otherwise the branches are tried in order.
    /// Example: a non-scavenge, non-challenge game with no absence failure, controlled characters
    /// alive, goal achieved and Resolution CATS gives "JingleCat". A resolution not listed in the
    /// switch leaves soundToPlay null, so nothing plays.
    /// </summary>
    private IEnumerator PlayJingle()
    {
        // Started from Initialize during Start, so the jingle begins 0.75 seconds after the screen
        // opens, while the 1.5 second fade-in is still running.
        yield return new WaitForSeconds(0.75f);
        string soundToPlay = null;
        if (string.IsNullOrEmpty(GameSessionData.Instance.Conclusion.CustomConclusionAudio))
        {
            if (GameSessionData.Instance.Setup.GameType == EGameType.SCAVENGE)
            {
                soundToPlay = "JingleDeath";
            }
            else if (GameSessionData.Instance.Conclusion.AbsenceFail)
            {
                soundToPlay = "JingleAbsence";
            }
            else if (GameSessionData.Instance.Setup.IsChallengeGame() && GameSessionData.Instance.Conclusion.GoalAchieved)
            {
                soundToPlay = "JingleArmy";
            }
            else if (GameSessionData.Instance.Conclusion.ControlCharsAlive)
            {
                if (GameSessionData.Instance.Conclusion.GoalAchieved)
                {
                    switch (GameSessionData.Instance.Conclusion.Resolution)
                    {
                        case EGameResolution.ARMY_RESCUE:
                            soundToPlay = "JingleArmy";
                            break;
                        case EGameResolution.RECONSTRUCTION:
                            soundToPlay = "JinglePeople";
                            break;
                        case EGameResolution.ROCKET:
                            soundToPlay = "JingleDoc";
                            break;
                        case EGameResolution.VIPBUNKER:
                            soundToPlay = "JingleAgents";
                            break;
                        case EGameResolution.CATS:
                            soundToPlay = "JingleCat";
                            break;
                    }
                }
                else if (GameSessionData.Instance.Conclusion.GoalFailed)
                {
                    EGameResolution resolution = GameSessionData.Instance.Conclusion.Resolution;
                    if (resolution == EGameResolution.RAIDERS)
                    {
                        soundToPlay = "JingleRaiders";
                    }
                    else
                    {
                        // A failed goal plays a jingle only for the RAIDERS resolution; any other
                        // resolution stays silent.
                        soundToPlay = null;
                    }
                }
                else
                {
                    soundToPlay = "JingleDeath";
                }
            }
            else
            {
                soundToPlay = "JingleDeath";
            }
        }
        else
        {
            soundToPlay = GameSessionData.Instance.Conclusion.CustomConclusionAudio;
        }
        if (!string.IsNullOrEmpty(soundToPlay))
        {
            // The handle is kept so End can fade the sound out over one second.
            _jingle = GlobalTools.PlaySound(soundToPlay, false, 0f, float.MaxValue, float.MaxValue, null);
        }
    }
    private void Initialize()
    {
        StartCoroutine(PlayJingle());
        GenerateConclusionStats();
        // Counts as survived only when the bunker was reached and the controlled characters are
        // alive.
        bool survived = GameSessionData.Instance.GotToBunker && GameSessionData.Instance.Conclusion.ControlCharsAlive;
        if (this._ted != null)
        {
            // Dad and mom appear only if they personally survived, and never in the rocket ending,
            // where only the rocket image can show.
            this._ted.enabled = (survived && GameSessionData.Instance.Conclusion.HasSurvived("dad") && GameSessionData.Instance.Conclusion.Resolution != EGameResolution.ROCKET);
        }
        if (this._mom != null)
        {
            this._mom.enabled = (survived && GameSessionData.Instance.Conclusion.HasSurvived("mom") && GameSessionData.Instance.Conclusion.Resolution != EGameResolution.ROCKET);
        }
        if (this._rocket != null)
        {
            this._rocket.enabled = (GameSessionData.Instance.Conclusion.GoalAchieved && GameSessionData.Instance.Conclusion.Resolution == EGameResolution.ROCKET);
        }
        bool goalFailed = GameSessionData.Instance.Conclusion.GoalFailed;
        bool goalAchieved = GameSessionData.Instance.Conclusion.GoalAchieved;
        // Used for the alive/dead headline in non-challenge games; a failed goal counts as dead
        // even when the characters survived.
        bool isControlCharsAlive = survived && !goalFailed;
        if (_text != null)
        {
            string conclusionType = string.Empty;
            if (GameSessionData.Instance.Conclusion.AbsenceFail)
            {
                conclusionType = "absence";
            }
            else if (GameSessionData.Instance.Setup.IsChallengeGame())
            {
                if (GameSessionData.Instance.Setup.GameType == EGameType.CHALLENGE_SURVIVAL)
                {
                    // In survival challenges, survival is recomputed from the survivor list alone
                    // and ignores whether the bunker was reached. For example, with only "mom" in
                    // the list and the goal achieved, the headline type becomes "win".
                    List<string> survivedChars = GameSessionData.Instance.Conclusion.SurvivedChars;
                    survived = (survivedChars.Contains("dad") || survivedChars.Contains("mom"));
                }
                conclusionType = (survived && goalAchieved) ? "win" : "fail";
            }
            else
            {
                conclusionType = (isControlCharsAlive ? "alive" : "dead");
            }
            // Any game type not listed below keeps "full".
            string gameType = "full";
            switch (GameSessionData.Instance.Setup.GameType)
            {
                case EGameType.SCAVENGE:
                    gameType = "scavenge";
                    break;
                case EGameType.SURVIVAL:
                    gameType = "survival";
                    break;
                case EGameType.CHALLENGE_SCAVENGE:
                case EGameType.CHALLENGE_SURVIVAL:
                    gameType = "challenge";
                    break;
            }
            // The entry is requested with the parameters [gameType, conclusionType], for example
            // ["survival", "dead"], and the result is shown in upper case.
            _text.text = (_texts.GetParametrisedEntry(null, null, new string[]
            {
                gameType,
                conclusionType
            }, true)).ToUpper();
        }
    }
    public void End()
    {
        // Set first so that Update stops calling End on the following frames.
        _end = true;
        if (_jingle != null)
        {
            GlobalTools.StopSound(this._jingle, false, 1f);
        }
        // Fades the screen out over 1.5 seconds and passes ExitToMenu to the fade as its Concluder
        // callback.
        StartCoroutine(GUIHelper.DoCircleFade(false, 1.5f, 0f, false, false, new GUIHelper.Concluder(ExitToMenu), false, null));
    }
    /// <summary>
    /// The flag is not read. The conclusion data is cleared and NextLevelName is set before
    /// GoToLoading runs.
    /// </summary>
    public void ExitToMenu(bool flag)
    {
        GameSessionData.Instance.Conclusion.ClearConclusionData();
        Loader.NextLevelName = "main_menu";
        Loader.GoToLoading(false);
    }
    public void GenerateConclusionStats()
    {
        // All four columns must be assigned; if any is missing, no layout change, record or font
        // cap is applied.
        if (this._conclusionLeftLabel != null && this._conclusionLeftValue != null && this._conclusionRightLabel != null && this._conclusionRightValue != null)
        {
            // Japanese and Chinese get their own sizes and positions for the four columns; every
            // other language keeps the layout from the scene.
            switch (Settings.Data.CurrentLanguageCode)
            {
                case "JA":
                case "ZH":
                    this._conclusionLeftLabel.rectTransform.sizeDelta = new Vector2(190f, 350f);
                    _conclusionLeftLabel.rectTransform.anchoredPosition = new Vector3(170f, 270f);
                    _conclusionRightLabel.rectTransform.sizeDelta = new Vector2(180f, 350f);
                    _conclusionRightLabel.rectTransform.anchoredPosition = new Vector3(-855f, 270f);
                    _conclusionLeftValue.rectTransform.sizeDelta = new Vector2(650f, 350f);
                    _conclusionLeftValue.rectTransform.anchoredPosition = new Vector3(600f, 270f);
                    _conclusionRightValue.rectTransform.anchoredPosition = new Vector3(-440f, 270f);
                    _conclusionRightValue.rectTransform.sizeDelta = new Vector2(650f, 350f);
                    break;
            }
            // AddRecord appends with +=, so the columns are emptied before they are filled.
            this._conclusionLeftLabel.text = string.Empty;
            this._conclusionRightLabel.text = string.Empty;
            this._conclusionLeftValue.text = string.Empty;
            this._conclusionRightValue.text = string.Empty;
            // Statistics are written only for survival games; for other types the four columns
            // stay empty.
            if (GameSessionData.Instance.Setup.IsSurvivalGame())
            {
                this.AddRecord(Settings.Data.LocalizationManager.GetValue("conclusion_score_days_survived"), new object[]
				{
					GameSessionData.Instance.Conclusion.DaysSurvived.ToString()
				}, 0);
                this.AddRecord(Settings.Data.LocalizationManager.GetValue("conclusion_score_water_consumed"), new object[]
				{
					GameSessionData.Instance.Conclusion.WaterConsumed.ToString()
				}, 0);
                this.AddRecord(Settings.Data.LocalizationManager.GetValue("conclusion_score_soup_consumed"), new object[]
				{
					GameSessionData.Instance.Conclusion.FoodConsumed.ToString()
				}, 0);
                this.AddRecord(Settings.Data.LocalizationManager.GetValue("conclusion_score_times_defended_bunker"), new object[]
				{
					GameSessionData.Instance.Conclusion.TimesDefendedBunker.ToString()
				}, 0);
                // Column 1 is the right-hand column. The counts are passed without ToString, and
                // string.Format formats them the same way.
                this.AddRecord(Settings.Data.LocalizationManager.GetValue("conclusion_score_yes_decisions"), new object[]
				{
					GameSessionData.Instance.Conclusion.YesCount
				}, 1);
                this.AddRecord(Settings.Data.LocalizationManager.GetValue("conclusion_score_no_decisions"), new object[]
				{
					GameSessionData.Instance.Conclusion.NoCount
				}, 1);
                // Successful expeditions fill placeholder {0} of the localized text and the total
                // count fills {1}.
                this.AddRecord(Settings.Data.LocalizationManager.GetValue("conclusion_score_expedition_slash_successful_expedition"), new object[]
				{
					GameSessionData.Instance.Conclusion.SuccessfulExpeditions,
					GameSessionData.Instance.Conclusion.ExpeditionCount
				}, 1);
                this.AddRecord(Settings.Data.LocalizationManager.GetValue("conclusion_score_items_brought_back"), new object[]
				{
					GameSessionData.Instance.Conclusion.ItemsBroughtBack.ToString()
				}, 1);
            }
            // Runs after filling, so in Japanese all four columns share a best-fit maximum text
            // size of 43.
            switch (Settings.Data.CurrentLanguageCode)
            {
                case "JA":
                    int maxTextSize = 43;
                    this._conclusionRightValue.resizeTextMaxSize = maxTextSize;
                    this._conclusionRightLabel.resizeTextMaxSize = maxTextSize;
                    this._conclusionLeftValue.resizeTextMaxSize = maxTextSize;
                    this._conclusionLeftLabel.resizeTextMaxSize = maxTextSize;
                    break;
            }
        }
    }
    /// <summary>
    /// Formats the title with the values, then splits the result two characters past the last
    /// colon, after the colon and a space. Example: "Days survived: {0}" with "12" gives "Days
    /// survived: 12"; the colon is at index 13, so the split is at 15, the label is "Days survived:
    /// " and the value is "12". With no colon the split is at 1, and the text must run at least two
    /// characters past the last colon.
    /// </summary>
    private void AddRecord(string title, object[] val, int column)
    {
        if (!string.IsNullOrEmpty(title) && val != null)
        {
            if (val.Length > 0)
            {
                string finalStr = string.Format(title, val);
                int splitIndex = finalStr.LastIndexOf(':') + 2;
                string value = finalStr.Substring(splitIndex, finalStr.Length - splitIndex);
                finalStr = finalStr.Substring(0, splitIndex);
                Text labelField = null;
                Text valueField = null;
                // Column 0 fills the left pair; any other value fills the right pair.
                if (column == 0)
                {
                    labelField = _conclusionLeftLabel;
                    valueField = _conclusionLeftValue;
                }
                else
                {
                    labelField = _conclusionRightLabel;
                    valueField = _conclusionRightValue;
                }
                // Each record adds exactly one line to both its label column and its value column,
                // which keeps labels and values aligned row by row.
                labelField.text += finalStr;
                labelField.text += "\n";
                valueField.text += value;
                valueField.text += "\n";
            }
        }
    }
}
