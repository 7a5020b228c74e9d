/*
 * Holds one designer-configured outcome of a survival event: an action, a target string, an
 * integer value, a percent chance, an optional random delay and a list of conditions. Test
 * combines the conditions into a pass or fail for a parent event. Execute works out the target,
 * then rejects the run on character state, exclusivity or the chance roll, and dispatches on the
 * action to a private helper. These helpers change shared game state through a lazily cached
 * SurvivalControl and GameSessionData. A run that succeeds can also raise a named flag, and Show
 * and Hide depend on the scene object found earlier in the same Execute call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EventEffect
{
	/// <summary>
	/// Selects the helper Execute dispatches to; with NONE, Execute returns false before it
	/// resolves any target or rolls any delay.
	/// </summary>
	[SerializeField]
	private EEventEffectAction _action = EEventEffectAction.NONE;

	/// <summary>
	/// Read differently per action: a scene object name, a character name, one of the placeholder
	/// tokens, or the name of a flag, event, item, achievement or sound. Execute may replace a
	/// placeholder here with a resolved character name.
	/// </summary>
	[SerializeField]
	private string _target = string.Empty;

	/// <summary>
	/// Meaning depends on the action: a stat change, an amount, a boolean where any nonzero value
	/// is true, a day offset, a goal id, a death reason or an item count.
	/// </summary>
	[SerializeField]
	private int _value;

	/// <summary>
	/// Percent chance of applying. Values of 100 or more skip the roll in Execute, and 0 always
	/// fails it.
	/// </summary>
	[Range(0f, 100f)]
	[SerializeField]
	private int _chance = 100;

	/// <summary>
	/// When set, Execute rejects the run if the caller reports that other events already executed.
	/// </summary>
	[SerializeField]
	private bool _exclusive;

	[SerializeField]
	private string _description = string.Empty;

	[SerializeField]
	private string _shortDescription = string.Empty;

	/// <summary>
	/// Raised to true in the event manager only after Execute succeeds; an empty name raises
	/// nothing.
	/// </summary>
	[SerializeField]
	private string _setFlagName = string.Empty;

	[SerializeField]
	private bool _canBeRunOnExpeditionChars;

	/// <summary>
	/// Serialized, but the first switch in Execute reassigns it from the action on every run, so
	/// the stored value only shows until the first execution.
	/// </summary>
	[SerializeField]
	private bool _skipTarget;

	/// <summary>
	/// With _delayMax, bounds the random roll in InitializeDelay; the upper bound is exclusive
	/// because the int overload of Random.Range is used.
	/// </summary>
	[SerializeField]
	private int _delayMin;

	[SerializeField]
	private int _delayMax;

	[SerializeField]
	private List<EventCondition> _conditions = new List<EventCondition>();

	/// <summary>
	/// Shared by all effects and filled on first use by the SurvivalControl property.
	/// </summary>
	private static SurvivalControl _survivalControl = null;

	/// <summary>
	/// Not serialized. It is rolled at run time and feeds the scheduled day in ScheduleEvent.
	/// </summary>
	private int _delay;

	/// <summary>
	/// Text form of the value for the SET_FLAG actions; SET_FLAG falls back to _value when this is
	/// empty.
	/// </summary>
	[SerializeField]
	private string _flagValue = string.Empty;

	/// <summary>
	/// Set on each Execute by GameObject.Find; Show and Hide read it, so they only work through
	/// Execute.
	/// </summary>
	private GameObject _targetObject;

	/// <summary>
	/// Looks up the controller once and keeps it until the controller raises onDestroy, after which
	/// the next access looks it up again.
	/// </summary>
	private static SurvivalControl SurvivalControl
	{
		get
		{
			// Unity's overloaded bool check also treats a destroyed controller as missing, not
			// only a null reference.
			if (!_survivalControl)
			{
				_survivalControl = GlobalTools.GetController<SurvivalControl>();
				if (_survivalControl)
				{
					// Clears the static cache so no effect keeps a reference to a destroyed
					// controller.
					_survivalControl.onDestroy += delegate
					{
						_survivalControl = null;
					};
				}
			}
			return _survivalControl;
		}
	}

	public bool Exclusive
	{
		get
		{
			return _exclusive;
		}
	}

	public int Value
	{
		get
		{
			return _value;
		}
		set
		{
			_value = value;
		}
	}

	public int Chance
	{
		get
		{
			return _chance;
		}
		set
		{
			_chance = value;
		}
	}

	public EEventEffectAction Action
	{
		get
		{
			return _action;
		}
		set
		{
			_action = value;
		}
	}

	public string Target
	{
		get
		{
			return _target;
		}
		set
		{
			_target = value;
		}
	}

	public string Description
	{
		get
		{
			return _description;
		}
	}

	public string ShortDescription
	{
		get
		{
			return _shortDescription;
		}
	}

	public string SetFlagName
	{
		get
		{
			return _setFlagName;
		}
	}

	public List<EventCondition> Conditions
	{
		get
		{
			return _conditions;
		}
	}

	public bool CanBeRunOnExpeditionChars
	{
		get
		{
			return _canBeRunOnExpeditionChars;
		}
	}

	public int Delay
	{
		get
		{
			return _delay;
		}
		// InitializeDelay only rolls while Delay is zero or less, so assigning a positive value
		// here fixes the delay for later runs.
		set
		{
			_delay = value;
		}
	}

	public int DelayMin
	{
		get
		{
			return _delayMin;
		}
	}

	public int DelayMax
	{
		get
		{
			return _delayMax;
		}
	}

	public bool SkipTarget
	{
		get
		{
			return _skipTarget;
		}
	}

	public EventEffect()
	{
	}

	/// <summary>
	/// Rolls the random delay up front; Execute also rolls it if this was never called.
	/// </summary>
	public void Initialize()
	{
		InitializeDelay();
	}

	/// <summary>
	/// Copies every configured setting plus the current delay; a null source leaves this effect
	/// unchanged.
	/// </summary>
	public void CopyFrom(EventEffect effect)
	{
		if (effect != null)
		{
			_target = effect.Target;
			_action = effect.Action;
			_value = effect.Value;
			_chance = effect.Chance;
			_exclusive = effect.Exclusive;
			_description = effect.Description;
			_shortDescription = effect.ShortDescription;
			_setFlagName = effect.SetFlagName;
			_canBeRunOnExpeditionChars = effect.CanBeRunOnExpeditionChars;
			_skipTarget = effect.SkipTarget;
			_delayMin = effect.DelayMin;
			_delayMax = effect.DelayMax;
			_delay = effect.Delay;
			// Copied conditions are appended through AddCondition, so copying into an effect that
			// already has conditions keeps the old ones ahead of the new.
			for (int i = 0; i < effect.Conditions.Count; i++)
			{
				EventCondition eventCondition = AddCondition();
				eventCondition.CopyFrom(effect.Conditions[i]);
			}
		}
	}

	/// <summary>
	/// Rolls only when no delay is set yet and the bounds are usable. For example, min 1 and max 4
	/// give 1, 2 or 3. With min 0 a roll of 0 leaves Delay unset, so the next call rolls again.
	/// </summary>
	private void InitializeDelay()
	{
		if (Delay <= 0 && _delayMin >= 0 && _delayMax > 0)
		{
			Delay = UnityEngine.Random.Range(_delayMin, _delayMax);
		}
	}

	/// <summary>
	/// Non-exclusive conditions combine with OR. An exclusive condition that fails ends the test at
	/// once, and one that passes resets the running result to true. For example, [non-exclusive
	/// fails, non-exclusive passes] gives false then true, so the test passes. [Non-exclusive
	/// fails, exclusive passes] also passes. [Exclusive passes, exclusive fails] returns false.
	/// </summary>
	public bool Test(SurvivalEvent parentEvent, string itemUsed = null, bool itemsRemoved = false)
	{
		bool? result = default(bool?);
		for (int i = 0; i < _conditions.Count; i++)
		{
			bool passed = _conditions[i].Test(parentEvent, itemUsed, itemsRemoved);
			// The first condition seeds the result, so a lone non-exclusive condition decides the
			// test by itself.
			if (!result.HasValue)
			{
				result = passed;
			}
			if (!_conditions[i].ExclusiveCondition)
			{
				result = passed || result.GetValueOrDefault();
			}
			else
			{
				if (!passed)
				{
					return false;
				}
				result = passed;
			}
		}
		// An effect with no conditions always passes.
		return result ?? true;
	}

	/// <summary>
	/// Returns true only if the action ran and its helper reported success. Helpers that return
	/// nothing (energy, health, hunger, sanity, progress, flags, messages and similar) count as
	/// success whenever the earlier checks pass. The protection argument only reaches SET_DEAD and
	/// SET_GONE.
	/// </summary>
	public bool Execute(bool otherEventsAlreadyExecuted, bool protection = false)
	{
		if (_action == EEventEffectAction.NONE)
		{
			return false;
		}
		// The delay is rolled before any rejection below, so a run that fails the chance roll
		// still keeps its rolled delay.
		InitializeDelay();
		// These actions use _target as a flag, event, achievement, sound or message name, or
		// ignore it, so the scene and character lookup below must not reject them.
		switch (_action)
		{
		case EEventEffectAction.CHANGE_PROTECTION:
		case EEventEffectAction.CONSUME_PROTECTION:
		case EEventEffectAction.EXECUTE_EVENT:
		case EEventEffectAction.SET_NEXT_EXPEDITION_RETURN_CHANCE_BONUS:
		case EEventEffectAction.SET_NEXT_EXPEDITION_RETURN_MSG:
		case EEventEffectAction.SET_NEXT_EXPEDITION_START_MSG:
		case EEventEffectAction.UNLOCK_ACHIEVEMENT:
		case EEventEffectAction.START_COUNTDOWN:
		case EEventEffectAction.ADD_FOOD:
		case EEventEffectAction.REMOVE_FOOD:
		case EEventEffectAction.ADD_WATER:
		case EEventEffectAction.REMOVE_WATER:
		case EEventEffectAction.ACHIEVE_GOAL:
		case EEventEffectAction.FAIL_GOAL:
		case EEventEffectAction.MESSAGE:
		case EEventEffectAction.SET_CUSTOM_CONCLUSION_TEXT:
		case EEventEffectAction.SET_CUSTOM_EXPEDITION_QUESTION:
		case EEventEffectAction.FORCE_RETURN_FROM_EXPEDITION:
		case EEventEffectAction.SET_CUSTOM_CONCLUSION_AUDIO:
		case EEventEffectAction.SET_CONCLUSION_PARAM:
		case EEventEffectAction.SCHEDULE_EVENT:
		case EEventEffectAction.DESCHEDULE_EVENT:
		case EEventEffectAction.SET_FLAG:
		case EEventEffectAction.SET_FLAG_INT:
		case EEventEffectAction.SET_FLAG_FLOAT:
		case EEventEffectAction.SET_FLAG_STRING:
		case EEventEffectAction.INCREMENT_FLAG:
		case EEventEffectAction.DECREMENT_FLAG:
		case EEventEffectAction.REMOVE_ALL_ITEMS:
		case EEventEffectAction.REMOVE_RANDOM_ITEM:
		case EEventEffectAction.PLAY_SOUND_START:
		case EEventEffectAction.PLAY_GROUP_SOUND_START:
		case EEventEffectAction.PLAY_SOUND_END:
		case EEventEffectAction.PLAY_GROUP_SOUND_END:
		case EEventEffectAction.ADD_RANDOM_ITEM:
		case EEventEffectAction.PROGRESS_ACHIEVEMENT:
		case EEventEffectAction.LOCK_INTERACTION:
			_skipTarget = true;
			break;
		default:
			_skipTarget = false;
			break;
		}
		bool allowExpeditionChars = _canBeRunOnExpeditionChars;
		// A target naming an existing active scene object is accepted as is. GameObject.Find does
		// not return inactive objects, so those fall through to the placeholder checks.
		_targetObject = GameObject.Find(_target);
		// Targets not found in the scene are only accepted if they are one of the placeholder
		// tokens; any other unresolved name rejects the run.
		if (_targetObject == null && !_skipTarget)
		{
			if (_target == "CURRENT_EXPEDITION_CHAR")
			{
				// This overwrites _target permanently. Later runs of this effect target the same
				// character by name instead of resolving the placeholder again. Expedition
				// characters are allowed for this run only, through allowExpeditionChars.
				_target = SurvivalControl.TheEventManager.CurrentExpeditionChar.Name;
				allowExpeditionChars = true;
			}
			else if (_target == "ANY_CHAR_IN_SHELTER")
			{
				// Like the expedition placeholder, the chosen character's name replaces the token
				// in _target, so later runs hit the same character. If the lookup returns no
				// character, the effect fails.
				Character anyCharacter = SurvivalControl.TheCharacterManager.GetAnyCharacter(true);
				if (anyCharacter != null)
				{
					_target = anyCharacter.Name;
				}
				else
				{
					return false;
				}
			}
			else if (_target == "ALL_CHARS_IN_SHELTER")
			{
				// The token stays in _target. Only the per-character actions listed here check for
				// it themselves and loop over all characters; any other action with this target is
				// rejected.
				switch (_action)
				{
				case EEventEffectAction.SET_TIRED:
				case EEventEffectAction.SET_CRAZY:
				case EEventEffectAction.SET_DEAD:
				case EEventEffectAction.SET_SICK:
				case EEventEffectAction.SET_HURT:
				case EEventEffectAction.SET_FATIGUED:
				case EEventEffectAction.SET_GONE:
				case EEventEffectAction.SET_PROGRESS:
				case EEventEffectAction.SET_SPECIAL:
				case EEventEffectAction.CHANGE_ENERGY:
				case EEventEffectAction.CHANGE_HEALTH:
				case EEventEffectAction.CHANGE_HUNGER:
				case EEventEffectAction.CHANGE_SANITY:
				case EEventEffectAction.REMOVE_THIRST:
					break;
				default:
					return false;
				}
			}
			else
			{
				return false;
			}
		}
		CharacterManager theCharacterManager = SurvivalControl.TheCharacterManager;
		// Applies only when _target names a character. SET_ALIVE needs a dead character. HIDE and
		// SHOW are never blocked here. Every other action is refused for the dead, and for
		// characters away on an expedition unless the effect, or the CURRENT_EXPEDITION_CHAR
		// resolution above, allows it.
		Character character = theCharacterManager.GetCharacter(_target, false);
		if (character != null)
		{
			if (_action == EEventEffectAction.SET_ALIVE)
			{
				if (!character.Dead)
				{
					return false;
				}
			}
			else if ((_action != EEventEffectAction.HIDE && _action != EEventEffectAction.SHOW) && ((character.AwayOnExpedition && !allowExpeditionChars) || character.Dead))
			{
				return false;
			}
		}
		// Exclusivity and chance are checked after target resolution, so a placeholder may already
		// have been rewritten in _target even when the run is then rejected.
		if (otherEventsAlreadyExecuted && _exclusive)
		{
			return false;
		}
		// Random.Range(0, 100) gives 0 to 99. With _chance 30 the run goes ahead on rolls 0 to 29,
		// which is 30 in 100.
		if (_chance < 100 && UnityEngine.Random.Range(0, 100) >= _chance)
		{
			return false;
		}
		// Starts as true so that actions whose helpers return nothing, and actions not listed
		// below, count as success.
		bool result = true;
		switch (_action)
		{
		case EEventEffectAction.HIDE:
			result = Hide();
			break;
		case EEventEffectAction.SHOW:
			result = Show();
			break;
		case EEventEffectAction.SET_TIRED:
			result = SetTired();
			break;
		case EEventEffectAction.SET_CRAZY:
			result = SetCrazy();
			break;
		case EEventEffectAction.SET_DEAD:
			result = SetDead(protection);
			break;
		case EEventEffectAction.SET_SICK:
			result = SetSick();
			break;
		case EEventEffectAction.SET_HURT:
			result = SetHurt();
			break;
		case EEventEffectAction.SET_FATIGUED:
			result = SetFatigued();
			break;
		case EEventEffectAction.SET_GONE:
			result = SetGone(protection);
			break;
		case EEventEffectAction.SET_PROGRESS:
			SetProgress();
			break;
		case EEventEffectAction.SET_SPECIAL:
			result = SetSpecial();
			break;
		case EEventEffectAction.CHANGE_ENERGY:
			ChangeEnergy();
			break;
		case EEventEffectAction.CHANGE_HEALTH:
			ChangeHealth();
			break;
		case EEventEffectAction.CHANGE_HUNGER:
			ChangeHunger();
			break;
		case EEventEffectAction.CHANGE_SANITY:
			ChangeSanity();
			break;
		case EEventEffectAction.REMOVE_THIRST:
			result = RemoveThirst();
			break;
		case EEventEffectAction.ADD_FOOD:
			AddRation(_value, 0);
			break;
		case EEventEffectAction.REMOVE_FOOD:
			result = RemoveRation(_value, 0);
			break;
		case EEventEffectAction.ADD_WATER:
			AddRation(0, _value);
			break;
		case EEventEffectAction.REMOVE_WATER:
			result = RemoveRation(0, _value);
			break;
		case EEventEffectAction.DAMAGE_ITEM:
			result = DamageItem();
			break;
		case EEventEffectAction.USE_ITEM:
			result = UseItem();
			break;
		case EEventEffectAction.ADD_ITEM:
			result = AddItem();
			break;
		case EEventEffectAction.START_COUNTDOWN:
			result = StartCountdown();
			break;
		// The message needs no work here.
		case EEventEffectAction.MESSAGE:
			break;
		case EEventEffectAction.SEND_EXPEDITION:
			result = SendExpedition();
			break;
		case EEventEffectAction.SET_CUSTOM_EXPEDITION_QUESTION:
			SetCustomExpeditionQuestion();
			break;
		case EEventEffectAction.FORCE_RETURN_FROM_EXPEDITION:
			ForceReturnFromExpedition();
			break;
		case EEventEffectAction.SET_CUSTOM_CONCLUSION_TEXT:
			SetCustomConclusionText();
			break;
		case EEventEffectAction.SET_CUSTOM_CONCLUSION_AUDIO:
			SetCustomConclusionAudio();
			break;
		case EEventEffectAction.SET_CONCLUSION_PARAM:
			SetConclusionParam();
			break;
		case EEventEffectAction.SET_ALIVE:
			result = SetAlive();
			break;
		case EEventEffectAction.SET_ALIVE_SPECIAL:
			result = SetAliveSpecial();
			break;
		case EEventEffectAction.REMOVE_DAMAGED_ITEM:
			result = RemoveDamagedItem();
			break;
		case EEventEffectAction.ADD_DAMAGED_ITEM:
			result = AddDamagedItem();
			break;
		case EEventEffectAction.SCHEDULE_EVENT:
			result = ScheduleEvent();
			break;
		case EEventEffectAction.DESCHEDULE_EVENT:
			DescheduleEvent();
			break;
		case EEventEffectAction.SET_FLAG:
			SetFlag();
			break;
		case EEventEffectAction.SET_FLAG_INT:
			SetFlagInt();
			break;
		case EEventEffectAction.SET_FLAG_FLOAT:
			SetFlagFloat();
			break;
		case EEventEffectAction.SET_FLAG_STRING:
			SetFlagString();
			break;
		case EEventEffectAction.INCREMENT_FLAG:
			IncrementFlag();
			break;
		case EEventEffectAction.DECREMENT_FLAG:
			DecrementFlag();
			break;
		case EEventEffectAction.REMOVE_ALL_ITEMS:
			RemoveAllItems();
			break;
		case EEventEffectAction.CHANGE_PROTECTION:
			ChangeProtection();
			break;
		case EEventEffectAction.CONSUME_PROTECTION:
			// Success depends on whether the event manager could use up protection.
			result = SurvivalControl.TheEventManager.UseProtection(true);
			break;
		case EEventEffectAction.EXECUTE_EVENT:
			result = ExecuteEvent();
			break;
		case EEventEffectAction.ADD_RANDOM_ITEM:
			result = AddRandomItem();
			break;
		case EEventEffectAction.REMOVE_RANDOM_ITEM:
			result = RemoveRandomItem();
			break;
		case EEventEffectAction.PROGRESS_ACHIEVEMENT:
			SurvivalControl.ProgressAchievement(_target, _value);
			break;
		case EEventEffectAction.UNLOCK_ACHIEVEMENT:
			Settings.Data.PlayerProfile.UnlockAchievement(_target);
			break;
		case EEventEffectAction.SET_NEXT_EXPEDITION_RETURN_CHANCE_BONUS:
			SurvivalControl.TheEventManager.NextExpeditionReturnChanceBonus = _value;
			break;
		case EEventEffectAction.SET_NEXT_EXPEDITION_RETURN_MSG:
			SurvivalControl.TheEventManager.NextExpeditionReturnMsg = _target;
			break;
		case EEventEffectAction.SET_NEXT_EXPEDITION_START_MSG:
			SurvivalControl.TheEventManager.NextExpeditionStartMsg = _target;
			break;
		case EEventEffectAction.PLAY_SOUND_START:
			result = PlayStartDaySound(false);
			break;
		case EEventEffectAction.PLAY_GROUP_SOUND_START:
			result = PlayStartDaySound(true);
			break;
		case EEventEffectAction.PLAY_SOUND_END:
			result = PlayEndDaySound(false);
			break;
		case EEventEffectAction.PLAY_GROUP_SOUND_END:
			result = PlayEndDaySound(true);
			break;
		case EEventEffectAction.ACHIEVE_GOAL:
			result = AchieveGoal();
			break;
		case EEventEffectAction.FAIL_GOAL:
			result = FailGoal();
			break;
		case EEventEffectAction.LOCK_INTERACTION:
			// Any positive value locks interaction, and zero or less unlocks it.
			SurvivalControl.InteractionLock = _value > 0;
			break;
		case EEventEffectAction.SET_DEAD_SPECIAL:
			result = SetDeadSpecial();
			break;
		}
		if (!result)
		{
			return false;
		}
		// The completion flag is raised only after a successful action, never on a rejected or
		// failed run.
		if (!string.IsNullOrEmpty(_setFlagName))
		{
			SurvivalControl.TheEventManager.SetFlag(_setFlagName, true);
		}
		return true;
	}

	/// <summary>
	/// Adds an empty condition at the end of the list and returns it for the caller to fill in, as
	/// CopyFrom does.
	/// </summary>
	public EventCondition AddCondition()
	{
		EventCondition eventCondition = new EventCondition();
		_conditions.Add(eventCondition);
		return eventCondition;
	}

	public void RemoveCondition()
	{
		// Removes the last condition; on an empty list List.RemoveAt throws
		// ArgumentOutOfRangeException.
		_conditions.RemoveAt(_conditions.Count - 1);
	}

	private void SetConclusionParam()
	{
		// An empty target adds no conclusion parameter.
		if (!string.IsNullOrEmpty(_target))
		{
			GameSessionData.Instance.Conclusion.AddParameter(_target);
		}
	}

	private void SetCustomConclusionText()
	{
		if (!string.IsNullOrEmpty(_target))
		{
			GameSessionData.Instance.Conclusion.CustomConclusionText = _target;
		}
	}

	private void ForceReturnFromExpedition()
	{
		// Only sets a request on the event manager; this effect does not bring anyone back itself.
		SurvivalControl.TheEventManager.ForceReturnFromExpedition = true;
	}

	private void SetCustomExpeditionQuestion()
	{
		if (!string.IsNullOrEmpty(_target))
		{
			SurvivalControl.TheSurvivalGUI.SetExpeditionCustomLabel(_target);
		}
	}

	private void SetCustomConclusionAudio()
	{
		if (!string.IsNullOrEmpty(_target))
		{
			GameSessionData.Instance.Conclusion.CustomConclusionAudio = _target;
		}
	}

	private void PrintMessage()
	{
		// Writes to the journal only when the effect has a positive delay and a description.
		if (_delay > 0 && !string.IsNullOrEmpty(_description))
		{
			SurvivalControl.TheSurvivalGUI.AddTextEntry(_description, EJournalTextEntryType.EVENT_EFFECT, 2, 0, false);
		}
	}

	/// <summary>
	/// Records each available item and the full food and water stock as losses before clearing. The
	/// order matters: after Data.RemoveAllItems and ResetRations, the lists and totals read here
	/// would already be empty or reset.
	/// </summary>
	private void RemoveAllItems()
	{
		for (int i = 0; i < SurvivalControl.Data.GetAvailableItems().Count; i++)
		{
			Item itemTemplate = SurvivalControl.TheItemManager.GetItemTemplate(SurvivalControl.Data.GetAvailableItems()[i]);
			SurvivalControl.TheEventManager.AddRemovedItem(itemTemplate);
		}
		SurvivalControl.TheEventManager.AddFoodChange(-SurvivalControl.TheRationManager.Food);
		SurvivalControl.TheEventManager.AddWaterChange(-SurvivalControl.TheRationManager.Water);
		SurvivalControl.Data.RemoveAllItems();
		SurvivalControl.TheRationManager.ResetRations(true, true);
	}

	private void ChangeProtection()
	{
		SurvivalControl.TheEventManager.ChangeProtection(_value);
	}

	private void SetFlag()
	{
		if (string.IsNullOrEmpty(_target))
		{
			return;
		}
		// With no text value, any nonzero _value sets the flag true. Otherwise bool.Parse accepts
		// only "true" or "false" (case-insensitive) and throws on other text.
		if (string.IsNullOrEmpty(_flagValue))
		{
			SurvivalControl.TheEventManager.SetFlag(_target, Convert.ToBoolean(_value));
			return;
		}
		bool value = bool.Parse(_flagValue);
		SurvivalControl.TheEventManager.SetFlag(_target, value);
	}

	private void SetFlagInt()
	{
		if (string.IsNullOrEmpty(_target))
		{
			return;
		}
		int result;
		// An unparsable text value logs an error and leaves the flag untouched; float flags below
		// follow the same rule.
		if (int.TryParse(_flagValue, out result))
		{
			SurvivalControl.TheEventManager.SetFlag(_target, result);
		}
		else
		{
			Debug.LogError("Can't parse string value to int.");
		}
	}

	private void SetFlagString()
	{
		// An empty text value is skipped, so this action cannot set a flag to an empty string.
		if (!string.IsNullOrEmpty(_target) && !string.IsNullOrEmpty(_flagValue))
		{
			SurvivalControl.TheEventManager.SetFlag(_target, _flagValue);
		}
	}

	private void SetFlagFloat()
	{
		if (string.IsNullOrEmpty(_target))
		{
			return;
		}
		float result;
		if (float.TryParse(_flagValue, out result))
		{
			SurvivalControl.TheEventManager.SetFlag(_target, result);
		}
		else
		{
			Debug.LogError("Can't parse string value to float.");
		}
	}

	private void IncrementFlag()
	{
		if (!string.IsNullOrEmpty(_target))
		{
			SurvivalControl.TheEventManager.IncrementFlag(_target);
		}
	}

	private void DecrementFlag()
	{
		if (!string.IsNullOrEmpty(_target))
		{
			SurvivalControl.TheEventManager.DecrementFlag(_target);
		}
	}

	private bool AchieveGoal()
	{
		return SurvivalControl.TheEventManager.AchieveGoal(_value);
	}

	private bool FailGoal()
	{
		return SurvivalControl.TheEventManager.FailGoal(_value);
	}

	private bool SendExpedition()
	{
		// Works only when no expedition is running, the target names a character and an event is
		// current. The event's custom expedition time is passed as both of the first two
		// arguments.
		if (!SurvivalControl.TheEventManager.IsExpeditionRunning())
		{
			Character character = SurvivalControl.TheCharacterManager.GetCharacter(_target, false);
			if (character != null && SurvivalControl.TheEventManager.CurrentEvent != null)
			{
				int expeditionTime = SurvivalControl.TheEventManager.CurrentEvent.CustomExpeditionTime;
				character.GoOnExpedition(expeditionTime, expeditionTime, SurvivalControl.TheEventManager.CurrentEvent.IgnoreExpeditionEvent, SurvivalControl.TheEventManager.CurrentEvent.IgnoreExpeditionRisks, true);
				return true;
			}
		}
		return false;
	}

	private bool ExecuteEvent()
	{
		if (!string.IsNullOrEmpty(_target))
		{
			SurvivalEvent survivalEvent = SurvivalControl.TheEventManager.FindEvent(_target, false);
			if (survivalEvent != null)
			{
				// Counts as success when the manager reports more than zero for the run of the
				// named event.
				return SurvivalControl.TheEventManager.ExecuteEvent(survivalEvent, SurvivalControl.Data.DaysSurvived, false, false, false, true) > 0;
			}
		}
		return false;
	}

	private bool ScheduleEvent()
	{
		// An already scheduled event is left alone and the action fails, so it is never scheduled
		// twice.
		if (!string.IsNullOrEmpty(_target) && !SurvivalControl.TheEventManager.IsEventScheduled(_target))
		{
			// For example, 10 days survived, _value 2 and a delay of 3 schedule the event for day
			// 15.
			int day = SurvivalControl.Data.DaysSurvived + _value + Delay;
			return SurvivalControl.TheEventManager.ScheduleEvent(_target, day);
		}
		return false;
	}

	private bool DescheduleEvent()
	{
		if (!string.IsNullOrEmpty(_target))
		{
			return SurvivalControl.TheEventManager.DescheduleEvent(_target);
		}
		return false;
	}

	private bool StartCountdown()
	{
		EventManager theEventManager = SurvivalControl.TheEventManager;
		// Fails while a countdown is already running, so the countdown is never restarted.
		if (!theEventManager.IsCountdownActive())
		{
			theEventManager.StartCountdown();
			return true;
		}
		return false;
	}

	private bool Show()
	{
		// Succeeds only if visibility actually changes; Hide below is the mirror case.
		if (!SurvivalControl.IsItemVisible(_targetObject))
		{
			SurvivalControl.ShowItem(_targetObject, true);
			return true;
		}
		return false;
	}

	private bool Hide()
	{
		if (SurvivalControl.IsItemVisible(_targetObject))
		{
			SurvivalControl.ShowItem(_targetObject, false);
			return true;
		}
		return false;
	}

	private void AddRation(int food, int water)
	{
		SurvivalControl.TheRationManager.AddSupplies(food, water);
		// Supplies added outside a current event are also counted as brought back, food and water
		// summed, for the conclusion.
		if (SurvivalControl.TheEventManager.CurrentEvent == null)
		{
			GameSessionData.Instance.Conclusion.AddItemsBroughtBack(food + water);
		}
	}

	private bool RemoveRation(int food, int water)
	{
		return SurvivalControl.TheRationManager.ConsumeSupplies(food, water);
	}

	/// <summary>
	/// Succeeds or fails as the game data reports for using the named item with the damage flag
	/// set; UseItem below passes it cleared.
	/// </summary>
	private bool DamageItem()
	{
		return SurvivalControl.Data.UseAvailableItem(_target, true);
	}

	private bool UseItem()
	{
		return SurvivalControl.Data.UseAvailableItem(_target, false);
	}

	private bool AddItem()
	{
		// Adds one copy only when the item is not already available, so repeated runs do not stack
		// it.
		if (!SurvivalControl.Data.IsAvailable(_target, true))
		{
			if (SurvivalControl.TheEventManager.CurrentEvent == null)
			{
				GameSessionData.Instance.Conclusion.AddItemsBroughtBack(1);
			}
			SurvivalControl.Data.AddAvailableItem(_target, 1, false);
			return true;
		}
		return false;
	}

	private bool AddDamagedItem()
	{
		// Adds the item and then uses it with the damage flag set, so it is left in its damaged
		// state. It needs neither an available nor a damaged copy beforehand.
		if (!SurvivalControl.Data.IsAvailable(_target, false) && !SurvivalControl.Data.IsDamaged(_target))
		{
			SurvivalControl.Data.AddAvailableItem(_target, 1, false);
			SurvivalControl.Data.UseAvailableItem(_target, true);
			return true;
		}
		return false;
	}

	private bool AddRandomItem()
	{
		return SurvivalControl.TheItemManager.AddRandomItem(true, true) != null;
	}

	private bool RemoveRandomItem()
	{
		GameSessionData data = SurvivalControl.Data;
		EventManager theEventManager = SurvivalControl.TheEventManager;
		ItemManager theItemManager = SurvivalControl.TheItemManager;
		int removedCount = 0;
		// Removes up to _value items and stops early once none are left. For example, _value 3
		// with two items removes both and succeeds; _value 0 always fails.
		for (int i = 0; i < _value; i++)
		{
			string itemName = data.RemoveRandomItem();
			if (string.IsNullOrEmpty(itemName))
			{
				break;
			}
			removedCount++;
			theEventManager.AddRemovedItem(theItemManager.GetItemTemplate(itemName));
		}
		return removedCount > 0;
	}

	private bool RemoveDamagedItem()
	{
		// Acts only when the item exists in damaged form and not as an available copy.
		if (!SurvivalControl.Data.IsAvailable(_target, false) && SurvivalControl.Data.IsDamaged(_target))
		{
			return SurvivalControl.Data.RemoveDamagedItem(_target);
		}
		return false;
	}

	private bool SetAliveSpecial()
	{
		// Same as SetAlive except for the true flag passed to the character lookup; both revive
		// only dead characters.
		Character character = SurvivalControl.TheCharacterManager.GetCharacter(_target, true);
		if (character != null && character.Dead)
		{
			character.SetAlive(50, 50, 50, 0);
			return true;
		}
		return false;
	}

	private bool SetAlive()
	{
		Character character = SurvivalControl.TheCharacterManager.GetCharacter(_target, false);
		if (character != null && character.Dead)
		{
			character.SetAlive(50, 50, 50, 0);
			return true;
		}
		return false;
	}

	private bool SetTired()
	{
		// For all characters the action reports success even if nobody changed. For a single
		// character it succeeds only when the state actually flips; any nonzero _value means
		// tired. The crazy, hurt, fatigued, special and sick helpers follow this same pattern.
		if (_target == "ALL_CHARS_IN_SHELTER")
		{
			bool tired = Convert.ToBoolean(_value);
			for (int i = 0; i < SurvivalControl.TheCharacterManager.GetCharacters(false).Count; i++)
			{
				Character character = SurvivalControl.TheCharacterManager.GetCharacters(false)[i];
				if (tired != character.Tired)
				{
					character.SetTired(tired, true, true);
				}
			}
			return true;
		}
		Character targetCharacter = SurvivalControl.TheCharacterManager.GetCharacter(_target, false);
		if (targetCharacter != null)
		{
			bool tired = Convert.ToBoolean(_value);
			if (tired != targetCharacter.Tired)
			{
				targetCharacter.SetTired(tired, true, true);
				return true;
			}
		}
		return false;
	}

	private bool SetCrazy()
	{
		if (_target == "ALL_CHARS_IN_SHELTER")
		{
			bool crazy = Convert.ToBoolean(_value);
			for (int i = 0; i < SurvivalControl.TheCharacterManager.GetCharacters(false).Count; i++)
			{
				Character character = SurvivalControl.TheCharacterManager.GetCharacters(false)[i];
				if (crazy != character.Crazy)
				{
					character.SetCrazy(crazy, true, true);
				}
			}
			return true;
		}
		Character targetCharacter = SurvivalControl.TheCharacterManager.GetCharacter(_target, false);
		if (targetCharacter != null)
		{
			bool crazy = Convert.ToBoolean(_value);
			if (crazy != targetCharacter.Crazy)
			{
				targetCharacter.SetCrazy(crazy, true, true);
				return true;
			}
		}
		return false;
	}

	private bool SetDeadSpecial()
	{
		Character character = SurvivalControl.TheCharacterManager.GetCharacter(_target, true);
		// The death reason is fixed at NONE. IgnoreNextStatusUpdate is set only once SetDead
		// confirms the death.
		if (character != null && !character.Dead && character.SetDead(EDeathReason.NONE))
		{
			character.IgnoreNextStatusUpdate = true;
			return true;
		}
		return false;
	}

	private bool SetDead(bool protection)
	{
		// Protection blocks this death outright, before any lookup.
		if (protection)
		{
			return false;
		}
		Character character = SurvivalControl.TheCharacterManager.GetCharacter(_target, false);
		if (character != null && !character.Dead)
		{
			EDeathReason deathReason = EDeathReason.KILLED;
			// A positive _value is cast straight to a death reason; zero or less falls back to
			// KILLED.
			if (_value > 0)
			{
				deathReason = (EDeathReason)_value;
			}
			if (character.SetDead(deathReason))
			{
				character.IgnoreNextStatusUpdate = true;
				return true;
			}
		}
		return false;
	}

	private bool SetGone(bool protection)
	{
		bool gone = Convert.ToBoolean(_value);
		// Protection only blocks making a character gone; clearing the gone state still goes
		// ahead.
		if (protection && gone)
		{
			return false;
		}
		if (_target == "ALL_CHARS_IN_SHELTER")
		{
			for (int i = 0; i < SurvivalControl.TheCharacterManager.GetCharacters(false).Count; i++)
			{
				Character character = SurvivalControl.TheCharacterManager.GetCharacters(false)[i];
				// Dead, already gone and away characters are skipped, yet the shelter-wide case
				// still reports success.
				if (!character.Dead && !character.Gone && !character.AwayOnExpedition)
				{
					character.SetGone(gone);
				}
			}
			return true;
		}
		Character targetCharacter = SurvivalControl.TheCharacterManager.GetCharacter(_target, false);
		if (targetCharacter != null && !targetCharacter.Dead && !targetCharacter.AwayOnExpedition && gone != targetCharacter.Gone)
		{
			targetCharacter.SetGone(gone);
			return true;
		}
		return false;
	}

	private bool SetSick()
	{
		bool sick = Convert.ToBoolean(_value);
		if (_target == "ALL_CHARS_IN_SHELTER")
		{
			for (int i = 0; i < SurvivalControl.TheCharacterManager.GetCharacters(false).Count; i++)
			{
				Character character = SurvivalControl.TheCharacterManager.GetCharacters(false)[i];
				if (sick != character.Sick)
				{
					character.SetSick(sick, true, true);
				}
			}
			return true;
		}
		Character targetCharacter = SurvivalControl.TheCharacterManager.GetCharacter(_target, false);
		if (targetCharacter != null && sick != targetCharacter.Sick)
		{
			targetCharacter.SetSick(sick, true, true);
			return true;
		}
		return false;
	}

	private bool RemoveThirst()
	{
		// Resets days without water for every character and always succeeds in the shelter-wide
		// case. For a named target, success depends only on the character being found.
		if (_target == "ALL_CHARS_IN_SHELTER")
		{
			for (int i = 0; i < SurvivalControl.TheCharacterManager.GetCharacters(false).Count; i++)
			{
				SurvivalControl.TheCharacterManager.GetCharacters(false)[i].DaysSinceWater = 0;
			}
			return true;
		}
		Character character = SurvivalControl.TheCharacterManager.GetCharacter(_target, false);
		if (character != null)
		{
			character.DaysSinceWater = 0;
		}
		return character != null;
	}

	private bool SetHurt()
	{
		if (_target == "ALL_CHARS_IN_SHELTER")
		{
			bool hurt = Convert.ToBoolean(_value);
			for (int i = 0; i < SurvivalControl.TheCharacterManager.GetCharacters(false).Count; i++)
			{
				Character character = SurvivalControl.TheCharacterManager.GetCharacters(false)[i];
				if (hurt != character.Hurt)
				{
					character.Hurt = hurt;
				}
			}
			return true;
		}
		Character targetCharacter = SurvivalControl.TheCharacterManager.GetCharacter(_target, false);
		if (targetCharacter != null)
		{
			bool hurt = Convert.ToBoolean(_value);
			if (hurt != targetCharacter.Hurt)
			{
				targetCharacter.Hurt = hurt;
				return true;
			}
		}
		return false;
	}

	private bool SetFatigued()
	{
		if (_target == "ALL_CHARS_IN_SHELTER")
		{
			bool fatigued = Convert.ToBoolean(_value);
			for (int i = 0; i < SurvivalControl.TheCharacterManager.GetCharacters(false).Count; i++)
			{
				Character character = SurvivalControl.TheCharacterManager.GetCharacters(false)[i];
				if (fatigued != character.Fatigued)
				{
					character.Fatigued = fatigued;
				}
			}
			return true;
		}
		Character targetCharacter = SurvivalControl.TheCharacterManager.GetCharacter(_target, false);
		if (targetCharacter != null)
		{
			bool fatigued = Convert.ToBoolean(_value);
			if (fatigued != targetCharacter.Fatigued)
			{
				targetCharacter.Fatigued = fatigued;
				return true;
			}
		}
		return false;
	}

	private void SetProgress()
	{
		// Sets every character's progress index to _value. Because the method returns nothing,
		// Execute counts it as success even when no character matches; the four Change methods
		// below behave the same way.
		if (_target == "ALL_CHARS_IN_SHELTER")
		{
			for (int i = 0; i < SurvivalControl.TheCharacterManager.GetCharacters(false).Count; i++)
			{
				SurvivalControl.TheCharacterManager.GetCharacters(false)[i].ProgressIndex = _value;
			}
			return;
		}
		Character character = SurvivalControl.TheCharacterManager.GetCharacter(_target, false);
		if (character != null)
		{
			character.ProgressIndex = _value;
		}
	}

	private bool SetSpecial()
	{
		if (_target == "ALL_CHARS_IN_SHELTER")
		{
			bool special = Convert.ToBoolean(_value);
			for (int i = 0; i < SurvivalControl.TheCharacterManager.GetCharacters(false).Count; i++)
			{
				Character character = SurvivalControl.TheCharacterManager.GetCharacters(false)[i];
				if (special != character.Special)
				{
					character.Special = special;
				}
			}
			return true;
		}
		Character targetCharacter = SurvivalControl.TheCharacterManager.GetCharacter(_target, false);
		if (targetCharacter != null)
		{
			bool special = Convert.ToBoolean(_value);
			if (special != targetCharacter.Special)
			{
				targetCharacter.Special = special;
				return true;
			}
		}
		return false;
	}

	private void ChangeEnergy()
	{
		if (_target == "ALL_CHARS_IN_SHELTER")
		{
			for (int i = 0; i < SurvivalControl.TheCharacterManager.GetCharacters(false).Count; i++)
			{
				SurvivalControl.TheCharacterManager.GetCharacters(false)[i].ChangeEnergy(_value);
			}
			return;
		}
		Character character = SurvivalControl.TheCharacterManager.GetCharacter(_target, false);
		if (character != null)
		{
			character.ChangeEnergy(_value);
		}
	}

	private void ChangeHealth()
	{
		if (_target == "ALL_CHARS_IN_SHELTER")
		{
			for (int i = 0; i < SurvivalControl.TheCharacterManager.GetCharacters(false).Count; i++)
			{
				SurvivalControl.TheCharacterManager.GetCharacters(false)[i].ChangeHealth(_value);
			}
			return;
		}
		Character character = SurvivalControl.TheCharacterManager.GetCharacter(_target, false);
		if (character != null)
		{
			character.ChangeHealth(_value);
		}
	}

	private void ChangeHunger()
	{
		if (_target == "ALL_CHARS_IN_SHELTER")
		{
			for (int i = 0; i < SurvivalControl.TheCharacterManager.GetCharacters(false).Count; i++)
			{
				SurvivalControl.TheCharacterManager.GetCharacters(false)[i].ChangeHunger(_value);
			}
			return;
		}
		Character character = SurvivalControl.TheCharacterManager.GetCharacter(_target, false);
		if (character != null)
		{
			character.ChangeHunger(_value);
		}
	}

	private void ChangeSanity()
	{
		if (_target == "ALL_CHARS_IN_SHELTER")
		{
			for (int i = 0; i < SurvivalControl.TheCharacterManager.GetCharacters(false).Count; i++)
			{
				SurvivalControl.TheCharacterManager.GetCharacters(false)[i].ChangeSanity(_value);
			}
			return;
		}
		Character character = SurvivalControl.TheCharacterManager.GetCharacter(_target, false);
		if (character != null)
		{
			character.ChangeSanity(_value);
		}
	}

	private bool PlayStartDaySound(bool group)
	{
		if (group)
		{
			// The start-of-day setters receive _value as their number argument, while
			// PlayEndDaySound below always passes 0.
			return SurvivalControl.SetStartDayGroupSound(_target, _value);
		}
		return SurvivalControl.SetStartDaySound(_target, _value);
	}

	private bool PlayEndDaySound(bool group)
	{
		if (group)
		{
			return SurvivalControl.SetEndDayGroupSound(_target, 0);
		}
		return SurvivalControl.SetEndDaySound(_target, 0);
	}
}
