/*
 * Defines serializable interaction entries that an interactor runs when the player clicks
 * something in the survival screen. Each entry has a type that selects one static handler in Run,
 * string parameters whose count each handler checks through ValidateParameters, and run counters.
 * CanRun gates a run by primary or secondary click, per-day and total limits, the active flag and
 * a cooldown. Run updates the counters, calls the handler, sets the next allowed time from Delay
 * and adds any text result to the second builder. A static SurvivalControl reference is shared by
 * all entries and looked up again once the cached object is gone.
 */
using UnityEngine;
using System;
using System.Runtime.CompilerServices;
using System.Text;

public enum ESurvivalInteractionType
{
	NONE,
	PLAY_SOUND,
	PLAY_SOUND_GROUP,
	SHOW_OBJECT,
	REPORT_WATER,
	REPORT_FOOD,
	REPORT_CHARACTER,
	FLICKER_LIGHTS,
	TOGGLE_FAN,
	MAP_MARK,
	PLAY_RADIO,
	KILL_FLY,
	GET_RANDOM_TEXT,
    CHANGE_HAT,
}

[Serializable]
public class SurvivalInteraction
{
    private static SurvivalControl _survivalControl = null;

    private static SurvivalControl SurvivalControl
    {
        get
        {
            // A destroyed Unity object compares false, so a reference left over from an unloaded
            // scene triggers a new lookup.
            if (!_survivalControl || !_survivalControl.gameObject)
            {
                _survivalControl = GlobalTools.GetController<SurvivalControl>();
            }

            return _survivalControl;
        }
    }

	[SerializeField]
	private ESurvivalInteractionType _interactionType = ESurvivalInteractionType.NONE;

	[SerializeField]
	private string[] _parameters;

	[SerializeField]
	private float _delay;

	[SerializeField]
	private int _dayRunLimit;

	[SerializeField]
	private int _runLimit;

	[SerializeField]
	private TextCollection _textData;

	[SerializeField]
	private bool _standardProcessing = true;

	[SerializeField]
	private bool _active = true;

    [SerializeField]
    private bool _primaryInteraction = true;

    private string _lastResult = string.Empty;

	private float _nextRunTime;
	private int _timesRan;
	private int _lastDayRan;
	private int _timesRanToday;

	public float Delay
	{
		set
		{
			this._delay = value;
		}
		get
		{
			return this._delay;
		}
	}

	public int TimesRan
	{
		get
		{
			return this._timesRan;
		}
	}

	public int TimesRanToday
	{
		get
		{
			return this._timesRanToday;
		}
	}

	public TextCollection TextData
	{
		get
		{
			return this._textData;
		}
	}

    public string LastResult
    {
        get { return this._lastResult; }
    }

    public bool PrimaryInteraction
    {
        get { return this._primaryInteraction; }
    }

	/// <summary>
	/// A sound case below overwrites Delay with its clip length, so the next run waits until the
	/// sound has played.
	/// </summary>
	public void Run(StringBuilder s1, StringBuilder s2)
	{
		string result = string.Empty;

		// Counters are updated before the handler runs, so handlers such as PlayRadio see this run
		// already counted in TimesRanToday.
		this._timesRan++;

		int daysSurvived = SurvivalControl.Data.DaysSurvived;
		// The daily counter starts again at 1 on the first run of a new survived day, and in the
		// same call _lastDayRan moves to that day.
		if (daysSurvived == this._lastDayRan)
		{
			this._timesRanToday++;
		}
		else
		{
			this._lastDayRan = daysSurvived;
			this._timesRanToday = 1;
		}

		switch (this._interactionType)
		{
			case ESurvivalInteractionType.PLAY_SOUND:
				PlaySound(this, this._parameters);
				break;
			case ESurvivalInteractionType.SHOW_OBJECT:
				ShowObject(this, this._parameters);
				break;
			case ESurvivalInteractionType.REPORT_FOOD:
				ReportFood(this, this._parameters, s1, s2);
				break;
			case ESurvivalInteractionType.REPORT_WATER:
				ReportWater(this, this._parameters, s1, s2);
				break;
			case ESurvivalInteractionType.REPORT_CHARACTER:
				ReportCharacter(this, this._parameters, s2);
				break;
			case ESurvivalInteractionType.PLAY_SOUND_GROUP:
				PlaySoundGroup(this, this._parameters);
				break;
			case ESurvivalInteractionType.FLICKER_LIGHTS:
				FlickerLights(this);
				break;
            case ESurvivalInteractionType.TOGGLE_FAN:
				ToggleFan(this);
				break;
			case ESurvivalInteractionType.MAP_MARK:
				MakeMapMark(this);
				break;
			case ESurvivalInteractionType.PLAY_RADIO:
				PlayRadio(this, this._parameters);
				break;
			case ESurvivalInteractionType.KILL_FLY:
				KillFly(this);
				break;
			case ESurvivalInteractionType.GET_RANDOM_TEXT:
				result = GetRandomText(this);
				break;
            case ESurvivalInteractionType.CHANGE_HAT:
                ChangeHat(this, this._parameters);
                break;

			default:
				break;
		}

		// The cooldown is set after the handler runs, so a sound handler that has just changed
		// Delay to its clip length already affects this run's next allowed time.
		this._nextRunTime = Time.time + this._delay;

        // Empty results leave LastResult unchanged, so the interactor can still show the last text
        // while the entry is on cooldown.
        if (!string.IsNullOrEmpty(result))
        {
            this._lastResult = result;
        }

		if (this._standardProcessing && !string.IsNullOrEmpty(result))
		{
			s2.Append(result);
		}
	}

	public bool CanRun(bool primaryInteraction)
	{
        // An entry answers only to the click kind it is marked for: primary entries to primary
        // activation, the rest to secondary activation.
        if (primaryInteraction && !this._primaryInteraction)
            return false;
        if (!primaryInteraction && this._primaryInteraction)
            return false;

		// The day limit counts only runs on the current day; runs from an earlier day never block,
		// because the counter is reset on the next Run.
		if (this._dayRunLimit > 0 && this._lastDayRan == SurvivalControl.Data.DaysSurvived && this._dayRunLimit <= this._timesRanToday)
		{
			return false;
		}
		if (this._runLimit > 0 && this._timesRan >= this._runLimit)
		{
			return false;
		}
		// With Delay 2 and a run at time 10, Time.time must reach 12 before the entry can run
		// again.
		return this._active && Time.time >= this._nextRunTime;
	}

	/// <summary>
	/// When nullParams is true, the array must be null or empty; otherwise it must be non-null with
	/// a length from minCount to maxCount inclusive.
	/// </summary>
	private static bool ValidateParameters(string[] parameters, bool nullParams = false, int minCount = 1, int maxCount = 3)
	{
		if (nullParams)
		{
			if (parameters != null && parameters.Length > 0)
			{
				return false;
			}
		}
		else
		{
			if (parameters == null)
			{
				return false;
			}
			if (parameters.Length < minCount)
			{
				return false;
			}
			if (parameters.Length > maxCount)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Draws again until the localized text differs from the last result, so one line is not shown
	/// twice in a row while the collection has another. A null collection gives an empty string,
	/// which Run treats as no result.
	/// </summary>
	private static string GetRandomText(SurvivalInteraction interaction)
	{
		if (interaction.TextData != null)
		{
			TextEntry randomText = interaction.TextData.GetRandomText();
			string localizedText = Settings.Data.LocalizationManager.GetValue(randomText.Text);
            if (localizedText == interaction.LastResult && interaction.TextData.HasOtherText(localizedText))
                return GetRandomText(interaction);
            return localizedText;
		}
		return string.Empty;
	}

	private static void KillFly(SurvivalInteraction interaction)
	{
		// Only one Fly found in the scene is affected; with none present nothing happens.
		Fly fly = UnityEngine.Object.FindObjectOfType<Fly>();
		if (fly != null)
		{
			fly.StopSound();
		}
	}

	private static void MakeMapMark(SurvivalInteraction interaction)
	{
		SurvivalControl.TheSurvivalGUI.MakeMapMark();
	}

	private static void ChangeHat(SurvivalInteraction interaction, string[] parameters)
	{
		// Takes a character name and an optional sound name; the sound plays only when ChangeHat
		// returns true.
		if (ValidateParameters(parameters, false, 1, 2))
		{
			Character character = SurvivalControl.TheCharacterManager.GetCharacter(parameters[0], false);
			if (character != null && character.ChangeHat(null) && parameters.Length == 2)
			{
				GlobalTools.PlaySound(parameters[1], false, 0f, float.MaxValue, float.MaxValue, null);
			}
		}
	}

	private static void ToggleFan(SurvivalInteraction interaction)
	{
        SurvivalControl.ToggleFan();
	}

	private static void FlickerLights(SurvivalInteraction interaction)
	{
		SurvivalControl.FlickerLightsGo();
	}

    /// <summary>
    /// The intro goes into the first builder as a label, and the outro into the second builder as
    /// "text: amount", with the localized text first because of the {1} {0} order.
    /// </summary>
    private const string SUPPLY_REPORT_FORMAT_INTRO = "{0}:";

    private const string SUPPLY_REPORT_FORMAT_OUTRO = "{1}: {0}";
    private const string SUPPLY_REPORT_FORMAT_OUTRO_ARGS = "{0}\n";

	/// <summary>
	/// Needs exactly one parameter, the character name; dead or unknown characters add nothing.
	/// </summary>
	private static void ReportCharacter(SurvivalInteraction interaction, string[] parameters, StringBuilder s2)
	{
		if (ValidateParameters(parameters, false, 1, 1))
		{
			Character character = SurvivalControl.TheCharacterManager.GetCharacter(parameters[0], false);
			if (character != null && !character.Dead)
			{
				// Each pair adds at most one line, the stronger state winning, for example
				// dehydrated instead of thirsty; tired and fatigued are checked separately and can
				// both appear.
				if (character.IsDehydrated())
				{
                    s2.AppendFormat(SUPPLY_REPORT_FORMAT_OUTRO_ARGS, Settings.Data.LocalizationManager.GetValue("srv_info_dehydration"));
				}
				else if (character.IsThirsty())
				{
                    s2.AppendFormat(SUPPLY_REPORT_FORMAT_OUTRO_ARGS, Settings.Data.LocalizationManager.GetValue("srv_info_thirsty"));
				}
				if (character.IsStarving())
				{
                    s2.AppendFormat(SUPPLY_REPORT_FORMAT_OUTRO_ARGS, Settings.Data.LocalizationManager.GetValue("srv_info_starvation"));
				}
				else if (character.IsHungry())
				{
                    s2.AppendFormat(SUPPLY_REPORT_FORMAT_OUTRO_ARGS, Settings.Data.LocalizationManager.GetValue("srv_info_hungry"));
				}
				if (character.IsVerySick())
				{
                    s2.AppendFormat(SUPPLY_REPORT_FORMAT_OUTRO_ARGS, Settings.Data.LocalizationManager.GetValue("srv_info_verysick"));
				}
				else if (character.Sick)
				{
                    s2.AppendFormat(SUPPLY_REPORT_FORMAT_OUTRO_ARGS, Settings.Data.LocalizationManager.GetValue("srv_info_sick"));
				}
				if (character.IsVeryHurt())
				{
                    s2.AppendFormat(SUPPLY_REPORT_FORMAT_OUTRO_ARGS, Settings.Data.LocalizationManager.GetValue("srv_info_veryhurt"));
				}
				else if (character.Hurt)
				{
                    s2.AppendFormat(SUPPLY_REPORT_FORMAT_OUTRO_ARGS, Settings.Data.LocalizationManager.GetValue("srv_info_hurt"));
				}
				if (character.IsVeryCrazy())
				{
                    s2.AppendFormat(SUPPLY_REPORT_FORMAT_OUTRO_ARGS, Settings.Data.LocalizationManager.GetValue("srv_info_verycrazy"));
				}
				else if (character.Crazy)
				{
                    s2.AppendFormat(SUPPLY_REPORT_FORMAT_OUTRO_ARGS, Settings.Data.LocalizationManager.GetValue("srv_info_crazy"));
				}
				if (character.Tired)
				{
                    s2.AppendFormat(SUPPLY_REPORT_FORMAT_OUTRO_ARGS, Settings.Data.LocalizationManager.GetValue("srv_info_tired"));
				}
				if (character.Fatigued)
				{
                    s2.AppendFormat(SUPPLY_REPORT_FORMAT_OUTRO_ARGS, Settings.Data.LocalizationManager.GetValue("srv_info_fatigued"));
				}
			}
		}
	}

	private static void ReportFood(SurvivalInteraction interaction, string[] parameters, StringBuilder s1, StringBuilder s2)
	{
		// Expects exactly two localization keys: the first becomes the label in s1, and the second
		// is the text shown before the food amount in s2.
		if (ValidateParameters(parameters, false, 2, 2))
		{
			s1.AppendFormat(SUPPLY_REPORT_FORMAT_INTRO, Settings.Data.LocalizationManager.GetValue(parameters[0]));
			s2.AppendFormat(SUPPLY_REPORT_FORMAT_OUTRO, SurvivalControl.TheRationManager.FoodWithConsumption, Settings.Data.LocalizationManager.GetValue(parameters[1]));
		}
	}

	private static void ReportWater(SurvivalInteraction interaction, string[] parameters, StringBuilder s1, StringBuilder s2)
	{
		// Same layout as ReportFood, but the amount comes from WaterWithConsumption.
		if (ValidateParameters(parameters, false, 2, 2))
		{
			s1.AppendFormat(SUPPLY_REPORT_FORMAT_INTRO, Settings.Data.LocalizationManager.GetValue(parameters[0]));
			s2.AppendFormat(SUPPLY_REPORT_FORMAT_OUTRO, SurvivalControl.TheRationManager.WaterWithConsumption, Settings.Data.LocalizationManager.GetValue(parameters[1]));
		}
	}

	private static void PlaySound(SurvivalInteraction interaction, string[] parameters)
	{
		if (ValidateParameters(parameters, false, 1, 1))
		{
			AudioSource audioSource = GlobalTools.PlaySound(parameters[0], false, 0f, float.MaxValue, float.MaxValue, null);
			if (audioSource != null)
			{
				// The new Delay stays on the entry, so later runs also wait the length of this
				// clip unless another sound changes it.
				interaction.Delay = audioSource.clip.length;
			}
		}
	}

	private static void PlaySoundGroup(SurvivalInteraction interaction, string[] parameters)
	{
		if (ValidateParameters(parameters, false, 1, 1))
		{
			AudioEntry audioEntry = SoundManager.Instance.LoadFromGroup(parameters[0]);
			// The delay uses the clip of the entry loaded from the group, and only when playback
			// returned a source.
			if (GlobalTools.PlaySound(audioEntry, false, 0f, float.MaxValue, float.MaxValue, null) != null)
			{
				interaction.Delay = audioEntry.Clip.length;
			}
		}
	}

	private static void PlayRadio(SurvivalInteraction interaction, string[] parameters)
	{
		// Parameter 0 is the default clip, followed by triples of clip name, day divisor and
		// required run count today, starting at index 1.
		if (ValidateParameters(parameters, false, 1, 9999))
		{
			string clipName = parameters[0];
			int daysSurvived = SurvivalControl.Data.DaysSurvived;
			int tripleIndex = 0;
			int divisorIndex = 2;
			int tripleSize = 3;
			// The loop goes on while the run-count field of the current triple exists, so a
			// trailing triple that is not complete is ignored.
			while (parameters.Length > divisorIndex + 1)
			{
				int divisor = 0;
				// For the triple ("news", "3", "2") on day 6 at the second run today, 6 % 3 == 0
				// and TimesRanToday == 2, so "news" plays instead of parameter 0.
				if (int.TryParse(parameters[divisorIndex], out divisor) && divisor > 0 && daysSurvived % divisor == 0)
				{
					int requiredRuns = 0;
					if (int.TryParse(parameters[divisorIndex + 1], out requiredRuns) && interaction.TimesRanToday == requiredRuns)
					{
						clipName = parameters[divisorIndex - 1];
						// The triple's index is recorded only the first time that broadcast plays.
						if (!Settings.Data.PlayerProfile.TestRecordBitfield("Pankrowa", tripleIndex))
						{
							Settings.Data.PlayerProfile.AddRecordBitfield("Pankrowa", tripleIndex);
							int allBroadcastsDigits = 0;
							// With 1 + 3k parameters this is k. For 7 parameters, 7 / 3 = 2, so
							// allBroadcastsDigits = 1 + 10 = 11.
							int tripleCount = parameters.Length / tripleSize;
							for (int i = 0; i < tripleCount; i++)
							{
								allBroadcastsDigits += (int)Mathf.Pow(10f, i);
							}
							// allBroadcastsDigits is passed to the profile's test, and the
							// achievement is unlocked when that test passes.
							if (Settings.Data.PlayerProfile.TestRecordBitfieldValue("Pankrowa", allBroadcastsDigits))
							{
								Settings.Data.PlayerProfile.UnlockAchievement("ACH_PAN_KROWA");
							}
						}
						// The first matching triple wins, and later triples are not checked.
						break;
					}
				}
				divisorIndex += tripleSize;
				tripleIndex++;
			}
			// An empty clip name, whether the default or one from a triple, plays nothing and
			// leaves Delay unchanged.
			if (!string.IsNullOrEmpty(clipName))
			{
				AudioSource audioSource = GlobalTools.PlaySound(clipName, false, 0f, float.MaxValue, float.MaxValue, null);
				if (audioSource != null)
				{
					interaction.Delay = audioSource.clip.length;
				}
			}
		}
	}

	private static void ShowObject(SurvivalInteraction interaction, string[] parameters)
	{
		if (ValidateParameters(parameters, false, 2, 2))
		{
			// Needs an object name and a boolean text; bool.Parse throws a FormatException for
			// anything other than "true" or "false", ignoring case.
			SurvivalControl.ShowItem(parameters[0], bool.Parse(parameters[1]), null);
		}
	}
}
