/*
 * Models one survivor in a day-based survival game. It keeps four 0–100 stats (health, energy,
 * hunger, sanity) and derives boolean conditions by comparing each stat to a threshold rolled per
 * character. It also runs death, expeditions, a string inventory and the choice of visible
 * body-part sprites. Update takes the elapsed day count, moves stats, counts down sickness, injury
 * and insanity timeouts, and raises "changed" flags. GenerateStatusConfiguration later consumes
 * those flags one at a time to fill journal parameter lists. SaveGame and LoadGame stream the
 * persistent fields in one matching order, and expeditions run from GoOnExpedition through
 * UpdateExpedition to ComeBackFromExpedition.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using UnityEngine;
using dfGUIEnums;

[Serializable()]
public class Character : ISaveable {
	#region const
	/// <summary>
	/// Upper bound for every stat. Each ChangeX clamps into [PARAM_MIN_VALUE, PARAM_MAX_VALUE], and
	/// SetAlive uses it as the exclusive top of its percentage rolls, which therefore yield 0..99.
	/// </summary>
	public const int  PARAM_MAX_VALUE     = 100;
	public const int  PARAM_MIN_VALUE     = 0;
	/// <summary>
	/// Lower bound of the threshold rolls in InitializeLevels. It is also the health floor applied
	/// when expedition sickness would otherwise leave health at 0.
	/// </summary>
	public const int  PARAM_MIN_RAND_VALUE= 15;
	/// <summary>
	/// Default for the four thresholds, and also the exclusive upper bound when they are rolled. A
	/// rolled threshold therefore lands in 15..49.
	/// </summary>
	public const int  PARAM_LEVEL_DEFAULT = 50;
	#endregion

	#region Private members
		[SerializeField]
	private string _name = string.Empty;
	/// <summary>
	/// The four stats start at the maximum. Their setters zero the field and then apply ChangeX, so
	/// assigned values are clamped the same way deltas are.
	/// </summary>
	private int _health = PARAM_MAX_VALUE;
	private int _energy = PARAM_MAX_VALUE;
	private int _hunger = PARAM_MAX_VALUE;
	private int _sanity = PARAM_MAX_VALUE;
	[SerializeField]
	private string _tag = null;
	private GameObject _object = null;
	/// <summary>
	/// Update reads this as the day count that drives the hunger loss; it is assigned elsewhere
	/// through DaysSinceFood, and after an expedition it becomes the trip length.
	/// </summary>
	private int _daysSinceFood = 0;
	/// <summary>
	/// Drives IsThirsty, IsDehydrated and the thirst death check in Update.
	/// </summary>
	private int _daysSinceWater = 0;
	[SerializeField]
	private bool _updateAllowed = true;
	[SerializeField]
	private int _progressIndex = 0;
	[SerializeField]
	private bool _sick = false;
	[SerializeField]
	private bool _hurt = false;
	[SerializeField]
	private bool _tired = false;
	[SerializeField]
	private bool _fatigued = false;
	[SerializeField]
	private bool _crazy = false;
	[SerializeField]
	private bool _dead = false;
	[SerializeField]
	private bool _gone = false;
	[SerializeField]
	private bool _special = false;
	[SerializeField]
	private int _hungerLevel = PARAM_LEVEL_DEFAULT;
	[SerializeField]
	private int _energyLevel = PARAM_LEVEL_DEFAULT;
	[SerializeField]
	private int _sickLevel = PARAM_LEVEL_DEFAULT;
	[SerializeField]
	private int _sanityLevel = PARAM_LEVEL_DEFAULT;
	[SerializeField]
	private int _sanityDeathPenaltyMin = 20;
	[SerializeField]
	private int _sanityDeathPenaltyMax = 50;
	/// <summary>
	/// Show draws nothing for a dead character when this is false.
	/// </summary>
	private bool _gotToBunker = true;
	/// <summary>
	/// Holds item survival names and may contain duplicates. Removal by name takes out only the
	/// first occurrence.
	/// </summary>
	private List<string> _inventory = new List<string>();

	[SerializeField]
	private int _progressMin = 5;
	[SerializeField]
	private int _progressMax = 8;
	[SerializeField]
	private int _fatigueBarrierMin = 20;
	[SerializeField]
	private int _fatigueBarrierMax = 30;

	/// <summary>
	/// Cached controller shared by all characters. The SurvivalControl property fetches it again
	/// when the cached one is missing or destroyed.
	/// </summary>
	private static SurvivalControl _survivalControl = null;

	/// <summary>
	/// Parts currently shown for this character. Hide and Show clear it, and OpenEyelids,
	/// GetActiveBodyPart(s) and ShowBodyPart search it.
	/// </summary>
	private List<CharBodyPartData> _activeParts = new List<CharBodyPartData>();

	/// <summary>
	/// Candidate parts grouped by type and filled by AddBodyPart. The Show methods pick from these
	/// lists.
	/// </summary>
	private List<CharBodyPartData> _heads = new List<CharBodyPartData>();
	private List<CharBodyPartData> _bodies = new List<CharBodyPartData>();
	private List<CharBodyPartData> _layers = new List<CharBodyPartData>();
	private List<CharBodyPartData> _specials = new List<CharBodyPartData>();
	private List<CharBodyPartData> _eyelids = new List<CharBodyPartData>();
	private List<CharBodyPartData> _hats = new List<CharBodyPartData>();
	private List<CharBodyPartData> _hair = new List<CharBodyPartData>();

	/// <summary>
	/// Reused scratch list for ShowAllThatMatch. Its contents are only meaningful until the next
	/// call.
	/// </summary>
	private List<CharBodyPartData> _matchList = new List<CharBodyPartData>();

	/// <summary>
	/// Parameter arrays passed to EventManager lookups for the journal text.
	/// </summary>
	private readonly string[] _expeditionNoticedParams = new string[] {"countdown","expedition"};
	private readonly string[] _expeditionEndParams = new string[] {"expedition","end"};
	/// <summary>
	/// Built in Initialize when full is true, because it includes the name. Until then it stays
	/// null.
	/// </summary>
	private string[] _expeditionReturnParams;
	#endregion
	#region Constructor
	/// <summary>
	/// Leaves every field at its declared default. Thresholds remain 50 and timeouts remain 0 until
	/// Initialize runs.
	/// </summary>
	public Character() {}

	/// <summary>
	/// Sets only the four given fields. Thresholds, timeouts, the scene object and hats come later
	/// from Initialize.
	/// </summary>
	public Character(string name, bool dead, bool gotToBunker, bool updateAllowed=true) {
		_updateAllowed = updateAllowed;
		_gotToBunker = gotToBunker;
		_dead = dead;
		_name = name;
	}
	#endregion

	#region Properties

	private static SurvivalControl SurvivalControl {
		get {
			// UnityEngine.Object overloads the bool conversion, so this test is also true for a
			// destroyed controller, not only a null reference.
			if (!_survivalControl || !_survivalControl.gameObject)
				_survivalControl = GlobalTools.GetController<SurvivalControl>();
			return _survivalControl;
		}
	}

	public string Name {
		get {
			return _name;
		}
		set {
			_name = value;
		}
	}

	public string Tag {
		get {
			return _tag;
		}
	}

	public bool AwayOnExpedition {
		get {
			return _awayOnExpedition;
		}
	}

	public bool ForcedExpedition {
		get {
			return _forcedExpedition;
		}
	}

	public int ExpeditionCount {
		get {
			return _expeditionCount;
		}
	}

	public bool Dead {
		get {
			return _dead;
		}
	}

	public EDeathReason DeathReason {
		get {
			return _deathReason;
		}
	}


	public bool Special {
		get {
			return _special;
		}
		set {
			_special = value;
			// Setting true forces the "mutant" tag and clears four conditions by writing the
			// fields directly. No changed flags are raised, and the achievement unlock runs again
			// on every true assignment. Setting false clears only the flag and leaves the tag and
			// cleared conditions as they are.
			if (_special) {
				_tag			= "mutant";
				_crazy			= false;
				_sick			= false;
				_tired			= false;
				_fatigued		= false;
				Settings.Data.PlayerProfile.UnlockAchievement("ACH_MUTANT");
			}
		}
	}

	public int ProgressIndex {
		get {
			return _progressIndex;
		}
		set {
			_progressIndex = value;
		}
	}

	public bool Sick {
		get {
			return _sick;
		}
		set {
			// Ignored when the value is unchanged or the character is special. Otherwise it raises
			// _sicknessChanged so the next GenerateStatusConfiguration reports the new state.
			if (_sick != value && !_special) {
				_sick = value;
				_sicknessChanged = true;
			}
		}
	}

	public bool Hurt {
		get {
			return _hurt;
		}
		set {
			// Unlike the other condition setters, this one does not check _special, so special
			// characters can still become hurt.
			if (_hurt != value) {
				_hurt = value;
				_injuryChanged = true;
			}
		}
	}

	public bool Tired {
		get {
			return _tired;
		}
		set {
			// Same pattern as Sick: special characters and unchanged values are ignored, and a
			// real change raises _tirednessChanged.
			if (_tired != value && !_special) {
				_tired = value;
				_tirednessChanged = true;
			}
		}
	}

	public bool Fatigued {
		get {
			return _fatigued;
		}
		set {
			// A real change raises _fatigueChanged. Update sets this once the day count passes the
			// fatigue barrier.
			if (_fatigued != value && !_special) {
				_fatigued = value;
				_fatigueChanged = true;
			}
		}
	}

	public bool Crazy {
		get {
			return _crazy;
		}
		set {
			// A real change raises _sanityChanged. Update drives it from CanGetCrazy each day.
			if (_crazy != value && !_special) {
				_crazy = value;
				_sanityChanged = true;
			}
		}
	}

	public bool Gone {
		get {
			return _gone;
		}
		set {
			_gone = value;
		}
	}

	public int DaysSinceFood {
		get {
			return _daysSinceFood;
		}
		set {
			_daysSinceFood = value;
		}
	}

	public int DaysSinceWater {
		get {
			return _daysSinceWater;
		}
		set {
			_daysSinceWater = value;
		}
	}

	public bool DeadChanged {
		get {
			return _deathChanged;
		}
	}

	public bool GotToBunker {
		get {
			return _gotToBunker;
		}
	}

	public bool ReportInventory {
		get {
			return _reportInventory;
		}
		set {
			_reportInventory = value;
		}
	}

	public bool ReportReturnInventory {
		get {
			return _reportReturnInventory;
		}
		set {
			_reportReturnInventory = value;
		}
	}

	public List<string> Inventory {
		get {
			// Returns the live list, so callers that modify it change this character's inventory
			// directly.
			return _inventory;
		}
	}

	public bool IgnoreNextStatusUpdate {
		get {
			return _ignoreNextStatusUpdate;
		}
		set {
			_ignoreNextStatusUpdate = value;
		}
	}

	public int Sanity {
		get {
			return _sanity;
		}
		set {
			// Zeroing first makes ChangeSanity act as a clamped assignment. For example Sanity =
			// 130 stores 100 and Sanity = -5 stores 0.
			_sanity = 0;
			ChangeSanity(value);
		}
	}

	public int Hunger {
		get {
			return _hunger;
		}
		set {
			_hunger = 0;
			ChangeHunger(value);
		}
	}

	public int Health {
		get {
			return _health;
		}
		set {
			_health = 0;
			ChangeHealth(value);
		}
	}

	public int Energy {
		get {
			return _energy;
		}
		set {
			_energy = 0;
			ChangeEnergy(value);
		}
	}

	public int HungerLevel {
		get {
			return _hungerLevel;
		}
		set {
			_hungerLevel = value;
		}
	}

	public int EnergyLevel {
		get {
			return _energyLevel;
		}
		set {
			_energyLevel = value;
		}
	}

	public int SanityLevel {
		get {
			return _sanityLevel;
		}
		set {
			_sanityLevel = value;
		}
	}

	public int SickLevel {
		get {
			return _sickLevel;
		}
		set {
			_sickLevel = value;
		}
	}

	public bool UpdateAllowed {
		get {
			return _updateAllowed;
		}
	}

	public int SanityDeathPenaltyMin {
		get {
			return _sanityDeathPenaltyMin;
		}
	}

	public int SanityDeathPenaltyMax {
		get {
			return _sanityDeathPenaltyMax;
		}
	}

	public bool IgnoreExpeditionEvent {
		get {
			return _ignoreExpeditionEvent;
		}
	}

	public bool IgnoreExpeditionRisks {
		get {
			return _ignoreExpeditionRisks;
		}
	}

	public int ReturnInDays {
		get {
			return _returnInDays;
		}
	}

	public int ExpeditionTime {
		get {
			return _expeditionTime;
		}
	}

	public int LastExpeditionReturnDay {
		get {
			return _lastExpeditionReturnDay;
		}
	}

	public int FatigueBarrier {
		get {
			return _fatigueBarrier;
		}
		set {
			_fatigueBarrier = value;
		}
	}

	public int NextProgressDay {
		get {
			return _nextProgressDay;
		}
	}

	public int SicknessTimeout {
		get {
			return _sicknessTimeout;
		}
	}

	public int HurtTimeout {
		get {
			return _hurtTimeout;
		}
	}

	public int CrazySabotageTimeout {
		get {
			return _crazySabotageTimeout;
		}
	}

	public int CrazyDeathTimeout {
		get {
			return _crazyDeathTimeout;
		}
	}

	public bool ShowHair
	{
		get
		{
			return _showHair;
		}
	}

	public string CurrentHat
	{
		get
		{
			return _currentHat;
		}
	}

	public int FatigueBarrierMin {
		get {
			return _fatigueBarrierMin;
		}
	}

	public int FatigueBarrierMax {
		get {
			return _fatigueBarrierMax;
		}
	}
	#endregion

	#region Save / Load

	public void CopyFrom(Character c)
	{
		// Copies state through the public getters. The scene object, body-part lists, active
		// parts, hat list, expedition return params, changed flags and progress or fatigue ranges
		// are not copied.
		_name = c.Name;
		_tag = c.Tag;
		_health = c.Health;
		_energy = c.Energy;
		_hunger = c.Hunger;
		_sanity = c.Sanity;
		_daysSinceFood = c.DaysSinceFood;
		_daysSinceWater = c.DaysSinceWater;
		_updateAllowed = c.UpdateAllowed;
		_progressIndex = c.ProgressIndex;
		_sick = c.Sick;
		_hurt = c.Hurt;
		_tired = c.Tired;
		_fatigued = c.Fatigued;
		_crazy = c.Crazy;
		_dead = c.Dead;
		_gone = c.Gone;
		_special = c.Special;
		_hungerLevel = c.HungerLevel;
		_energyLevel = c.EnergyLevel;
		_sickLevel = c.SickLevel;
		_sanityLevel = c.SanityLevel;
		_sanityDeathPenaltyMin = c.SanityDeathPenaltyMin;
		_sanityDeathPenaltyMax = c.SanityDeathPenaltyMax;
		_gotToBunker = c.GotToBunker;
		_deathReason = c.DeathReason;
		// A new list is made, so later inventory changes on either character do not affect the
		// other.
		_inventory = new List<string>(c.Inventory);
		_awayOnExpedition = c.AwayOnExpedition;
		_forcedExpedition = c.ForcedExpedition;
		_ignoreExpeditionEvent = c.IgnoreExpeditionEvent;
		_ignoreExpeditionRisks = c.IgnoreExpeditionRisks;
		_expeditionCount = c.ExpeditionCount;
		_returnInDays = c.ReturnInDays;
		_expeditionTime = c.ExpeditionTime;
		_lastExpeditionReturnDay = c.LastExpeditionReturnDay;
		_reportInventory = c.ReportInventory;
		_reportReturnInventory = c.ReportReturnInventory;
		_ignoreNextStatusUpdate = c.IgnoreNextStatusUpdate;
		_fatigueBarrier = c.FatigueBarrier;
		_nextProgressDay = c.NextProgressDay;
		_sicknessTimeout = c.SicknessTimeout;
		_hurtTimeout = c.HurtTimeout;
		_crazySabotageTimeout = c.CrazySabotageTimeout;
		_crazyDeathTimeout = c.CrazyDeathTimeout;
		_showHair = c.ShowHair;
		_currentHat = c.CurrentHat;
	}

	/// <summary>
	/// Initializes the random state levels and the fatigue barrier.
	/// </summary>
	private void InitializeLevels()
	{
		int randLevel = PARAM_LEVEL_DEFAULT;

		// The integer Random.Range excludes its maximum, so each threshold lands in 15..49.
		_hungerLevel = UnityEngine.Random.Range(PARAM_MIN_RAND_VALUE,randLevel);
		_sanityLevel = UnityEngine.Random.Range(PARAM_MIN_RAND_VALUE,randLevel);
		_energyLevel = UnityEngine.Random.Range(PARAM_MIN_RAND_VALUE,randLevel);
		_sickLevel   = UnityEngine.Random.Range(PARAM_MIN_RAND_VALUE,randLevel);

		// The +1 makes the maximum inclusive, so the defaults give a barrier day of 20..30.
		_fatigueBarrier = UnityEngine.Random.Range(_fatigueBarrierMin,_fatigueBarrierMax + 1);
	}

	/// <summary>
	/// Initialize this instance from it's default values.
	/// </summary>
	public void Initialize(bool standard=true,bool full=true,bool levels = true)
	{
		// standard resets the sickness countdown and schedules the first progress step counted
		// from day 0.
		if (standard) {
			ResetSicknessTimeout();
			UpdateNextProgress(0);
		}
		if (full) {
			// attempt to find character object
			_object = GameObject.Find(string.Format("Scene/{0}", _name));
			_expeditionReturnParams = new string[] { "expedition", "return", _name };
			// Fills _availableHats through the out parameter. GetCurrentHat, GetNextAvailableHat
			// and ChangeHat depend on it.
			Settings.Data.PlayerProfile.GetUnlocks(EGameUnlockType.HAT, _name, out _availableHats);
			// SetHat also writes the hat back to the profile unless the game type is
			// CHALLENGE_SCAVENGE.
			SetHat(Settings.Data.PlayerProfile.GetCurrentHat(Name));
		}
		if (levels) {
			InitializeLevels();
		}
	}

	/// <summary>
	/// Save this instance to file using the specified binary formatter writing to the specified file.
	/// </summary>
	/// <param name="bf">The binary formatter.</param>
	/// <param name="file">The target file.</param>
	public void SaveGame(BinaryFormatter bf, FileStream file) {
		// The write order must match LoadGame exactly, because the values are read back by
		// position. Any field added, removed or reordered here must change there too, or every
		// later value is misread.
		bf.Serialize(file, _name);
		bf.Serialize(file, _health);
		bf.Serialize(file, _energy);
		bf.Serialize(file, _hunger);
		bf.Serialize(file, _sanity);
		bf.Serialize(file, _daysSinceFood);
		bf.Serialize(file, _daysSinceWater);
		bf.Serialize(file, _progressIndex);
		bf.Serialize(file, _sick);
		bf.Serialize(file, _hurt);
		bf.Serialize(file, _tired);
		bf.Serialize(file, _fatigued);
		bf.Serialize(file, _crazy);
		bf.Serialize(file, _dead);
		bf.Serialize(file, _gone);
		bf.Serialize(file, _gotToBunker);
		// Stored as an int. LoadGame unboxes it straight to EDeathReason, which works because the
		// enum's underlying type is int.
		bf.Serialize(file, (int)_deathReason);
		bf.Serialize(file, _special);
		bf.Serialize(file, _hungerLevel);
		bf.Serialize(file, _energyLevel);
		bf.Serialize(file, _sickLevel);
		bf.Serialize(file, _sanityLevel);
		// The count prefix tells LoadGame how many item strings follow.
		bf.Serialize(file, _inventory.Count);
		for (int pp = 0; pp < _inventory.Count;pp++)
			bf.Serialize(file, _inventory[pp]);
		bf.Serialize(file, _awayOnExpedition);
		bf.Serialize(file, _forcedExpedition);
		bf.Serialize(file, _ignoreExpeditionEvent);
		bf.Serialize(file, _ignoreExpeditionRisks);
		bf.Serialize(file, _expeditionCount);
		bf.Serialize(file, _returnInDays);
		bf.Serialize(file, _expeditionTime);
		bf.Serialize(file, _lastExpeditionReturnDay);

		bf.Serialize(file, _fatigueBarrier);
		bf.Serialize(file, _nextProgressDay);
		bf.Serialize(file, _sicknessTimeout);
		bf.Serialize(file, _hurtTimeout);
		bf.Serialize(file, _crazyDeathTimeout);
		bf.Serialize(file, _crazySabotageTimeout);

		bf.Serialize(file, _hungerChanged);
		bf.Serialize(file, _thirstChanged);
		bf.Serialize(file, _sicknessChanged);
		bf.Serialize(file, _sanityChanged);
		bf.Serialize(file, _fatigueChanged);
		bf.Serialize(file, _injuryChanged);
		bf.Serialize(file, _tirednessChanged);
		bf.Serialize(file, _deathChanged);

		// A null tag is written as an empty string. LoadGame then keeps whatever tag the instance
		// already has.
		bf.Serialize(file, (string.IsNullOrEmpty(_tag) ? string.Empty : _tag));
	}
	
	/// <summary>
	/// Load this instance from file using the specified binary formatter reading from the specified file.
	/// </summary>
	/// <param name="bf">The binary formatter.</param>
	/// <param name="file">The target file.</param>
	public void LoadGame(BinaryFormatter bf, FileStream file) {
		_name = bf.Deserialize(file) as string;
		_health = (int)bf.Deserialize(file);
		_energy = (int)bf.Deserialize(file);
		_hunger = (int)bf.Deserialize(file);
		_sanity = (int)bf.Deserialize(file);
		_daysSinceFood = (int)bf.Deserialize(file);
		_daysSinceWater = (int)bf.Deserialize(file);
		_progressIndex = (int)bf.Deserialize(file);
		_sick = (bool)bf.Deserialize(file);
		_hurt = (bool)bf.Deserialize(file);
		_tired = (bool)bf.Deserialize(file);
		_fatigued = (bool)bf.Deserialize(file);
		_crazy = (bool)bf.Deserialize(file);
		_dead = (bool)bf.Deserialize(file);
		_gone = (bool)bf.Deserialize(file);
		_gotToBunker = (bool)bf.Deserialize(file);
		_deathReason = (EDeathReason)bf.Deserialize(file);
		_special = (bool)bf.Deserialize(file);
		_hungerLevel = (int)bf.Deserialize(file);
		_energyLevel = (int)bf.Deserialize(file);
		_sickLevel = (int)bf.Deserialize(file);
		_sanityLevel = (int)bf.Deserialize(file);
		// The loaded items are appended to the existing _inventory without clearing it first.
		int inventoryCount = (int)bf.Deserialize(file);
		for (int pp = 0; pp < inventoryCount;pp++)
			_inventory.Add(bf.Deserialize(file) as string);
		_awayOnExpedition = (bool)bf.Deserialize(file);
		_forcedExpedition = (bool)bf.Deserialize(file);
		_ignoreExpeditionEvent = (bool)bf.Deserialize(file);
		_ignoreExpeditionRisks = (bool)bf.Deserialize(file);
		_expeditionCount = (int)bf.Deserialize(file);
		_returnInDays = (int)bf.Deserialize(file);
		_expeditionTime = (int)bf.Deserialize(file);
		_lastExpeditionReturnDay = (int)bf.Deserialize(file);

		_fatigueBarrier = (int)bf.Deserialize(file);
		_nextProgressDay = (int)bf.Deserialize(file);
		_sicknessTimeout = (int)bf.Deserialize(file);
		_hurtTimeout = (int)bf.Deserialize(file);
		_crazyDeathTimeout = (int)bf.Deserialize(file);
		_crazySabotageTimeout = (int)bf.Deserialize(file);

		_hungerChanged = (bool)bf.Deserialize(file);
		_thirstChanged = (bool)bf.Deserialize(file);
		_sicknessChanged = (bool)bf.Deserialize(file);
		_sanityChanged = (bool)bf.Deserialize(file);
		_fatigueChanged = (bool)bf.Deserialize(file);
		_injuryChanged = (bool)bf.Deserialize(file);
		_tirednessChanged = (bool)bf.Deserialize(file);
		_deathChanged = (bool)bf.Deserialize(file);

		string savedTag = bf.Deserialize(file) as string;
		// An empty stored tag leaves the current _tag untouched.
		if (!string.IsNullOrEmpty(savedTag))
			_tag = savedTag;

		// Rebuilds the scene object, return params and hat data that the stream does not hold.
		// Timeouts, progress and thresholds are not touched because they were just loaded.
		Initialize(false,true,false);
	}
	#endregion
	
	#region Methods

	// stop standard death
	public void ForceAlive() {
		// Clears death without touching _deathChanged, so a pending death report is still
		// produced.
		_dead = false;
		_deathReason = EDeathReason.NONE;
	}


	/// <summary>
	/// Full revival. Each chance is a percentage checked against Random.Range(0, 100): 0 never
	/// triggers and 100 always does.
	/// </summary>
	public void SetAlive(int chanceToBeSick, int chanceToBeHurt, int chanceToBeCrazy, int chanceToBeHungry) {
		_dead = false;
		_gotToBunker = true;
		_awayOnExpedition = false;
		_forcedExpedition = false;
		_inventory.Clear();
		_health = PARAM_MAX_VALUE;
		_energy = PARAM_MAX_VALUE;
		_hunger = PARAM_MAX_VALUE;
		_sanity = PARAM_MAX_VALUE;

		ResetSicknessTimeout();
		ResetHurtTimeout();
		ResetCrazyDeathTimeout();
		ResetCrazySabotageTimeout();

		_hungerChanged = false;
		_thirstChanged = false;
		_sicknessChanged = false;
		_sanityChanged = false;
		_fatigueChanged = false;
		_injuryChanged = false;
		_tirednessChanged = false;
		_deathChanged = false;

		_daysSinceFood = 0;
		_daysSinceWater = 0;

		// If not already tired, this sets energy to 0 (ChangeEnergy(false)), while the _tired flag
		// itself is left for the next Update to set through CanGetTired. If already tired, energy
		// stays at 100.
		SetTired(true, true, true);

		if (UnityEngine.Random.Range(PARAM_MIN_VALUE, PARAM_MAX_VALUE) < chanceToBeSick) {
			// Sets health to 0 without setting _sick. Update then turns sickness on through
			// CanGetSick.
			SetSick(true, true, true);
		}
		
		if (UnityEngine.Random.Range(PARAM_MIN_VALUE, PARAM_MAX_VALUE) < chanceToBeHungry) {
			// Puts hunger at 20 directly, so whether the character counts as very hungry depends
			// on the rolled _hungerLevel.
			_hunger = 20;
		}
		
		if (UnityEngine.Random.Range(PARAM_MIN_VALUE, PARAM_MAX_VALUE) < chanceToBeHurt) {
			// Written to the field, bypassing the Hurt setter, so no injury change is reported.
			_hurt = true;
		}
		
		if (UnityEngine.Random.Range(PARAM_MIN_VALUE, PARAM_MAX_VALUE) < chanceToBeCrazy) {
			// Sets sanity to 0 without setting _crazy. The next Update turns the flag on through
			// CanGetCrazy.
			SetCrazy(true, true, true);
		}
	}

	/// <summary>
	/// Clears all eight changed flags at once, discarding any reports that
	/// GenerateStatusConfiguration has not consumed yet.
	/// </summary>
	public void ResetChanges() {
		_deathChanged = false;
		_fatigueChanged = false;
		_sanityChanged = false;
		_hungerChanged = false;
		_injuryChanged = false;
		_thirstChanged = false;
		_sicknessChanged = false;
		_tirednessChanged = false;
	}

	private void UpdateNextProgress(int daysElapsed)
	{
		int min = _progressMin;
		int max = _progressMax;

		if (this.Name == "dad")
		{
			min += 10;
			max += 10;
		}
		// Schedules the next step relative to the given day. For example day 12 gives 17..19, or
		// 27..29 for "dad".
		_nextProgressDay = daysElapsed + UnityEngine.Random.Range(min,max);
	}

	/// <summary>
	/// Runs one day of the simulation. The order matters: progress and fatigue first, then hunger,
	/// thirst, sickness, insanity and injury timeouts, then health and energy changes. The
	/// conditions are re-derived last from the updated stats. runExpeditionEvent is assigned only
	/// while the character is away, and otherwise keeps the caller's value.
	/// </summary>
	public void Update(int daysElapsed, CharacterManager manager, ref bool runExpeditionEvent)
	{
		if (!_dead && _updateAllowed)
		{
			if (_nextProgressDay <= daysElapsed)
			{
				_progressIndex++;
				UpdateNextProgress(daysElapsed);
				if (!_awayOnExpedition && !_gone)
					SurvivalControl.ShowItem(manager.GetRandomCharDecor(_name), true);
			}

			// Compares the barrier with the absolute day count. Nothing in this class sets
			// Fatigued back to false.
			if (_fatigueBarrier < daysElapsed && !_fatigued)
			{
				Fatigued = true;
			}

			if (_awayOnExpedition)
			{
				// While away, only the return countdown runs. Stats and timeouts are frozen until
				// the character comes back.
				runExpeditionEvent = UpdateExpedition();
			}
			else
			{
				if (_gone) {
					// Gone characters skip all stat processing, although progress and fatigue
					// above still advance.
					return;
				}
				
				bool ate = !_hurt; 
				// Combined with the clearing below, health only regenerates when the character is
				// not sick, not hurt and health is at or above _sickLevel at the start of the day.
				bool drank = (!CanGetSick() || _sick) && !_hurt;
 				
				// update hunger
				if (this._daysSinceFood <= 1) {
					// Days 0 and 1 count as fed. From day 2 the loss grows linearly: for example 3
					// days with a modifier of 4 subtract 12.
					ChangeHunger(manager.HungerIncreasePerMeal);
				} else {
					ChangeHunger(-(_daysSinceFood * manager.HungerFoodModifier));
				}

				// hungry
				if (IsVeryHungry() || IsStarving()) {
					// The health change is negative whenever hunger sits below the threshold. For
					// example hunger 20 with level 35 takes 15 health.
					ChangeHealth(_hunger - _hungerLevel);
					// Hunger death needs both hunger and health at 0. Tutorial games never kill
					// here.
					if (_hunger == 0 && _health == 0 && !_dead)
					{
						if (GameSessionData.Instance.Setup.GameType != EGameType.TUTORIAL)
							SetDead(EDeathReason.HUNGER);
					}
					else
					{
						_hungerChanged = true;
					}
				}
				else if (IsHungry())
				{
					_hungerChanged = true;
				}

				// thirsty
				if (IsThirsty() || IsDehydrated()) {
					_thirstChanged = true;
					
					// Death comes only once days without water exceed ThirstDeathTimeout. Reaching
					// it only raises the thirst report.
					if (_daysSinceWater > SurvivalControl.TheCharacterManager.ThirstDeathTimeout && GameSessionData.Instance.Setup.GameType != EGameType.TUTORIAL) {
						SetDead(EDeathReason.THIRST);
					}
				}

				// sick
				if (_sick && _health == 0) {
					// Counts down only while the character is sick and health is 0, and resets
					// otherwise. Death therefore needs SicknessTimeout consecutive days in that
					// state.
					_sicknessTimeout--;

					if (_sicknessTimeout <= 0 && GameSessionData.Instance.Setup.GameType != EGameType.TUTORIAL)
					{
						SetDead(EDeathReason.SICKNESS);
					}
					else if (IsVerySick())
					{
						_sicknessChanged = true;
					}
				}
				else 
				{
					ResetSicknessTimeout();
				}

				// crazy
				if (!_special && _crazy) {
					
					// The sabotage event fires only when the counter is exactly 0. It keeps going
					// negative afterwards without firing again until a reset.
					_crazySabotageTimeout--;
					
					if (_crazySabotageTimeout == 0 && GameSessionData.Instance.Setup.GameType != EGameType.TUTORIAL) {
						
						string eventName = string.Empty;
						
						switch (Name) {
							case "dad":
								eventName = "CrazySabotageDad";
								break;
							case "mom":
								eventName = "CrazySabotageMom";
								break;
							case "son":
								eventName = "CrazySabotageSon";
								break;
							case "daughter":
								eventName = "CrazySabotageDaughter";
								break;
						}
						
						SurvivalEvent se = SurvivalControl.TheEventManager.FindEvent(eventName, false);

						if (se != null) {
							SurvivalControl.TheEventManager.ExecuteEvent(se, SurvivalControl.Data.DaysSurvived, false, true);
						}
						
					}
					
					// Runs alongside the sabotage counter. Reaching 0 kills the character unless
					// the postponement below applies.
					_crazyDeathTimeout--;
					
					if (_crazyDeathTimeout <= 0 && GameSessionData.Instance.Setup.GameType != EGameType.TUTORIAL) {
						// While the character is away, or on the day of a return and the day
						// after, the decrement is undone. The death waits a day each time this
						// runs.
						if (_awayOnExpedition || (!_awayOnExpedition && (_lastExpeditionReturnDay == SurvivalControl.Data.DaysSurvived 
						    || _lastExpeditionReturnDay + 1 == SurvivalControl.Data.DaysSurvived)))
						{
							_crazyDeathTimeout++;
						}
						else if (SetDead(EDeathReason.INSANITY))
						{
							SurvivalControl.ShowItem(Name, false, null);
						}
					}
					else if (IsVeryCrazy())
					{
						_sanityChanged = true;
					}
				}
				else 
				{
					ResetCrazySabotageTimeout();
					ResetCrazyDeathTimeout();
				}

				// hurt
				if (_hurt && _health == 0) {
					// Mirrors the sickness countdown, with HurtTimeout as the start value.
					_hurtTimeout--;

					if (_hurtTimeout <= 0 && GameSessionData.Instance.Setup.GameType != EGameType.TUTORIAL) {
						SetDead(EDeathReason.INJURIES);
					}
					else if (IsVeryHurt())
					{
						_injuryChanged = true;
					}
				}
				else 
				{
					ResetHurtTimeout();
				}

				// health
				if (!Dead) {
					
					// decrease health if sick or hurt
					if (_sick) {
						// ChangeHealth adds the rolled value as given, so the manager's bounds
						// carry their own sign. The maximum is exclusive.
						ChangeHealth(UnityEngine.Random.Range(manager.SickHealthDropMin, manager.SickHealthDropMax));
						drank = false;
					}
					
					if (_hurt) {
						ChangeHealth(UnityEngine.Random.Range(manager.HurtHealthDropMin, manager.HurtHealthDropMax));
						drank = false;
					}
					
					// increase health if nothing else hurts it
					if (drank) {
						ChangeHealth(UnityEngine.Random.Range(manager.HealthIncreaseMin, manager.HealthIncreaseMax));
					}

					// energy
					if (ate) {
						// Energy gains happen only on days when the character is not hurt.
						ChangeEnergy(UnityEngine.Random.Range( manager.EnergyIncreaseMin, manager.EnergyIncreaseMax));
					}

					// sanity
					if (CanGetCrazy()) {
						if (!_crazy) {
							Crazy = true;
						}
					} else if (_crazy) {
						Crazy = false;
					}
					
					// tired
					if (CanGetTired()) {
						if (!_tired) {
							Tired = true;
						}
					} else if (_tired) {
						Tired = false;
					}
					
					// sick
					if (CanGetSick()) {
						if (!_sick) {
							
							Sick = true;
						}
					} else if (_sick) {
						Sick = false;
					}
				}
			}
		}
	}

	private void ResetCrazyDeathTimeout()
	{
		CharacterManager cm = SurvivalControl.TheCharacterManager;
		// Integer Random.Range, so the maximum timeout itself is never chosen.
		_crazyDeathTimeout = UnityEngine.Random.Range(cm.MinInsanityDeathTimeout,cm.MaxInsanityDeathTimeout);
	}
	
	private void ResetCrazySabotageTimeout()
	{
		CharacterManager cm = SurvivalControl.TheCharacterManager;
		_crazySabotageTimeout = UnityEngine.Random.Range(cm.MinInsanitySabotageTimeout,cm.MaxInsanitySabotageTimeout);	
	}
	
	private void ResetHurtTimeout()
	{
		CharacterManager cm = SurvivalControl.TheCharacterManager;
		// Fixed value from the manager, unlike the two random insanity timeouts.
		_hurtTimeout = cm.HurtTimeout;
	}
	
	private void ResetSicknessTimeout()
	{
		CharacterManager cm = SurvivalControl.TheCharacterManager;
		_sicknessTimeout = cm.SicknessTimeout;
	}

  private bool CanGetCrazy() {
		// Strict comparison: sanity equal to the threshold does not count.
		bool crazyState = (_sanity < _sanityLevel);
		return crazyState;
  }
  
  private bool CanGetTired() {
		bool tiredState = (_energy < _energyLevel);
		return tiredState;
  }
  
  private bool CanGetSick() {
		bool sickState = (_health < _sickLevel);
		return sickState;
  }

	public void ReactToDeath(Character character) 
	{	
		// The dead character argument is not used. Each call removes 20..49 sanity with the
		// default bounds.
		ChangeSanity(-UnityEngine.Random.Range(_sanityDeathPenaltyMin,_sanityDeathPenaltyMax));
	}

	/// <summary>
	/// Appends the name plus "no" when tired, "yes" or "maybe" from a fresh return roll, or just
	/// "null" when the character is unavailable. This roll is separate from the one made on the
	/// actual return.
	/// </summary>
	public void GenerateStatusConfigurationExpedition(List<string> parameters)
	{
		if (!Dead && !AwayOnExpedition && !Gone)
		{
			parameters.Add(Name);
			if (Tired)
			{
				parameters.Add("no");
			}
			else
			{
				bool success = IsComingBackFromExpedition(SurvivalControl.TheEventManager.NextExpeditionReturnChanceBonus);
				if (success)
					parameters.Add("yes");
				else
				{	
					parameters.Add("maybe");
				}
			}
		}
		else
			parameters.Add("null");
	}

	/// <summary>
	/// Returns false once it has consumed a pending death change, which tells
	/// GenerateStatusConfiguration to stop. It returns true when there was nothing to report. The
	/// flag is cleared before reporting, and the reason words and story entry are added only when
	/// the character is really dead.
	/// </summary>
	public bool GenerateStatusConfigurationDead(List<string> parameters)
	{
		if (_deathChanged)
		{
			_deathChanged = false;
			if (_dead)
			{
				parameters.Add("dead");
				switch (_deathReason)
				{
					case EDeathReason.THIRST:
					{
						parameters.Add("thirsty");
						break;
					}
					case EDeathReason.HUNGER:
					{
						parameters.Add("hungry");
						break;
					}
					case EDeathReason.SICKNESS:
					{
						parameters.Add("sick");
						break;
					}
					case EDeathReason.INJURIES:
					{
						parameters.Add("hurt");
						break;
					}
					case EDeathReason.INSANITY:
					{
						parameters.Add("crazy");
						break;
					}
					case EDeathReason.KILLED:
					{
						parameters.Add("killed");
						break;
					}
					case EDeathReason.KILLED_BY_PEOPLE:
					{
						parameters.Add("killed");
						parameters.Add("people");
						break;
					}
					case EDeathReason.KILLED_BY_CREATURES:
					{
						parameters.Add("killed");
						parameters.Add("creatures");
						break;
					}
					case EDeathReason.LOST_ON_EXPEDITION:
					{
						parameters.Add("expedition");
						break;
					}
					case EDeathReason.CAPTURED_ON_EXPEDITION:
					{
						parameters.Add("expedition");
						parameters.Add("captured");
						break;
					}
				}
				// Records the story with PARAM_MAX_VALUE as the last argument, where the crazy
				// entry below passes 5.
				SurvivalControl.TheEventManager.RecordStory(SurvivalControl.TheEventManager.GetParametrisedShortStoryEntry(parameters),SurvivalControl.Data.DaysSurvived,PARAM_MAX_VALUE);
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Reports at most one change per call, in the fixed order hunger, thirst, sickness, sanity,
	/// fatigue, injury, tiredness. It clears only the flag it reported and returns true when a
	/// status word was added, so repeated calls drain the flags.
	/// </summary>
	public bool GenerateStatusConfiguration(List<string> parameters,bool checkDead = true)
	{
		if (checkDead)
		{
			if (!GenerateStatusConfigurationDead(parameters))
				return false;
		}
		if (_awayOnExpedition)
		{	
			// While away, no flag is cleared. "expedition" is added only on the first day out, and
			// only when no start message is queued.
			if (_expeditionTime - _returnInDays == 1 && SurvivalControl.TheEventManager.NextExpeditionStartMsg == null)
				parameters.Add("expedition");
			return false;
		}
		else if (_hungerChanged)
		{
			_hungerChanged = false;
			if (IsStarving())
				parameters.Add("starvation");
			else if (IsHungry())
				parameters.Add("hungry");
			else
				parameters.Add("nothungry");
			return true;
		}
		else if (_thirstChanged)
		{
			_thirstChanged = false;
			if (IsDehydrated())
				parameters.Add("dehydration");
			else if (IsThirsty())
				parameters.Add("thirsty");
			else
				parameters.Add("notthirsty");
			return true;
		} 
		else if (_sicknessChanged)
		{
			_sicknessChanged = false;
			if (_sick)
			{
				if (IsVerySick())
					parameters.Add("verysick");
				else
					parameters.Add("sick");
			}
			else
				parameters.Add("notsick");
			return true;
		} 
		else if (_sanityChanged)
		{
			_sanityChanged = false;
			if (_crazy)
			{
				if (IsVeryCrazy())
					parameters.Add("verycrazy");
				else
				{
					parameters.Add("crazy");
					// Becoming crazy also records a short story entry. "verycrazy" does not.
					SurvivalControl.TheEventManager.RecordStory(SurvivalControl.TheEventManager.GetParametrisedShortStoryEntry(parameters),SurvivalControl.Data.DaysSurvived,5);
				}
			}
			else
				parameters.Add("notcrazy");
			return true;
		} 
		else if (_fatigueChanged)
		{
			_fatigueChanged = false;
			if (_fatigued)
				parameters.Add("fatigued");
			else
				parameters.Add("notfatigued");
			return true;
		} 
		else if (_injuryChanged)
		{
			_injuryChanged = false;
			if (_hurt)
			{
				if (IsVeryHurt())
					parameters.Add("veryhurt");
				else
					parameters.Add("hurt");
			}
			else
				parameters.Add("nothurt");
			return true;
		} 
		else if (_tirednessChanged)
		{
			_tirednessChanged = false;
			if (_tired)
				parameters.Add("tired");
			else
				parameters.Add("nottired");
			return true;
		}
		return false;
	}


	public void ClearInventory() {
		_inventory.Clear();
	}
	
	public void AddToInventory(Item item) {
		_inventory.Add(item.SurvivalName);
	}
	
	public void RemoveFromInventory(string name) {
		// Removes only the first entry with that name, the same as the overload that takes an
		// Item.
		for (int qq = 0; qq < _inventory.Count;qq++) {
			if (_inventory[qq] == name) {
				_inventory.RemoveAt(qq);
				break;
			}
		}
	}


	public void RemoveFromInventory(Item item) {
		_inventory.Remove(item.SurvivalName);
	}
	
	public bool HasInInventory(string name) {
		for (int qq = 0; qq < _inventory.Count;qq++) {
			if (_inventory[qq] == name) {
				return true;
			}
		}
		return false;
	}


	public bool HasInInventory(Item item) {
		return HasInInventory(item.SurvivalName);
	}

	/// <summary>
	/// Hides every active part on the scene object and forgets them. It does not pick new ones.
	/// </summary>
	public void Hide() {
		for (int qq = 0; qq < _activeParts.Count;qq++)
			SurvivalControl.ShowItem(_activeParts[qq].BodyPartName, false, _object);
		_activeParts.Clear();
	}

	/// <summary>
	/// Rebuilds the visible appearance. It hides the current parts and returns early for absent
	/// states. A special match, when one exists, replaces body, head, eyelids and layers. Otherwise
	/// the chosen body's Variant is forced onto head, eyelids, layers, hair and hat, with variant 0
	/// when no body is chosen.
	/// </summary>
	public void Show() {

		if (_object == null){
			// Searches by the bare name, unlike Initialize, which uses the "Scene/" path.
			_object = GameObject.Find(_name);
		}
		
		if (_activeParts == null) 
		{
			_activeParts = new List<CharBodyPartData>();
		}

		// hide all
		for (int qq = 0; qq < _activeParts.Count;qq++)
			SurvivalControl.ShowItem(_activeParts[qq].BodyPartName, false, _object);
		
		_activeParts.Clear();

		// Absent, away and gone characters, characters who died outside the bunker, and characters
		// with an absence death reason show nothing at all.
		if (_gone || _awayOnExpedition || (_dead && !_gotToBunker) || (_dead && IsDeathReasonAbsence()))
			return;

		CharBodyPartData body = null;

		// special
		if (!ShowBestSpecialMatch(_specials)) {
			
			if (!_dead) {


				body = ShowBestMatch(_bodies);
				ShowBestMatch(_heads, body == null ? 0 : body.Variant);
				ShowBestMatch(_eyelids, body == null ? 0 : body.Variant);

				// Eyelids are shown as closed art, so opening them hides the sprite.
				OpenEyelids(true);

				ShowAllThatMatch(_layers, body == null ? 0 : body.Variant);
			}
		}
		// hair
		if (!_dead) {
			// Hair is chosen only for living characters, even when a special part is showing.
			ShowBestMatch(_hair, body == null ? 0 : body.Variant);
		}

		ShowBestMatch(_hats, body == null ? 0 : body.Variant);

		// May hide the hair just chosen if the current hat sets showhair to false.
		UpdateHat();
	}


	public void OpenEyelids(bool open) {
		for (int qq = 0; qq < _activeParts.Count;qq++)
			if (_activeParts[qq].BodyPartType == CharBodyPartData.EBodyPartType.EYELIDS) {
				SurvivalControl.ShowItem(_activeParts[qq].Handle, !open);
				break;
			}
	}

	public CharBodyPartData GetActiveBodyPart(CharBodyPartData.EBodyPartType bodyPart) {
		
		for (int pp = 0; pp < _activeParts.Count; pp++)
		{
			if (_activeParts[pp].BodyPartType == bodyPart)
				return _activeParts[pp];
		}
		return null;
	}

	public CharBodyPartData[] GetActiveBodyParts(CharBodyPartData.EBodyPartType bodyPart) {
		
		List<CharBodyPartData> result = null;
		for (int pp = 0; pp < _activeParts.Count; pp++)
		{
			if (_activeParts[pp].BodyPartType == bodyPart) {
				
				if (result == null)
					result = new List<CharBodyPartData>();
				
				result.Add(_activeParts[pp]);
			}
		}
		
		// Returns null instead of an empty array when nothing matches.
		return (result == null ? null : result.ToArray());
	}

	/// <summary>
	/// Shows every part that passes, not just one. For each condition a match adds 1, a condition
	/// the character has but the part lacks subtracts 1, and a part that shows a condition the
	/// character lacks is skipped. For example a sick and hurt character with a sick-only part
	/// scores 1 - 1 + 1 + 1 + 1 = 3.
	/// </summary>
	private bool ShowAllThatMatch(List<CharBodyPartData> parts, int forceVariant = -1) {
		if (parts == null)
			return false;
		List<CharBodyPartData> match = this._matchList;
		match.Clear();
		for (int i = 0; i < parts.Count;i++)
		{
			int weight = 0;
			
			// -1 turns the variant filter off. Any other value drops parts of other variants.
			if (forceVariant >= 0 && forceVariant != parts[i].Variant)
				continue;
			
			if (_sick && parts[i].Sick || !_sick && !parts[i].Sick) {
				weight++;
			}
			else if (_sick && !parts[i].Sick){
				weight--;
			}
			else if (!_sick && parts[i].Sick) {
				continue;
			}
			
			if (_hurt && parts[i].Hurt || !_hurt && !parts[i].Hurt) {
				weight++;
			}
			else if (_hurt && !parts[i].Hurt){
				weight--;
			}
			else if (!_hurt && parts[i].Hurt) {
				continue;
			}
			
			
			if (_tired && parts[i].Tired || !_tired && !parts[i].Tired) {
				weight++;
			}
			else if (_tired && !parts[i].Tired){
				weight--;
			}
			else if (!_tired && parts[i].Tired){
				continue;
			}
			
			if (_fatigued && parts[i].Fatigued || !_fatigued && !parts[i].Fatigued) {
				weight++;
			}
			else if (_fatigued && !parts[i].Fatigued){
				weight--;
			}
			else if (!_fatigued && parts[i].Fatigued){
				continue;
			}
			
			if (_crazy && parts[i].Crazy || !_crazy && !parts[i].Crazy) {
				weight++;
			}
			else if (_crazy && !parts[i].Crazy){
				weight--;
			}
			else if (!_crazy && parts[i].Crazy){
				continue;
			}
			
			// The score is stored on the shared part object and overwritten by the next call.
			parts[i].Weight = weight;
			match.Add(parts[i]);
		}
		
		if (match.Count > 0) {
			// Sorts by weight, highest first. List.Sort is not stable, so the order of equal
			// weights is not fixed.
			match.Sort(delegate(CharBodyPartData x, CharBodyPartData y) {
				if (x.Weight < y.Weight)
					return 1;
				else if (x.Weight > y.Weight)
					return -1;
				else
					return 0;
			});
			
			// show multiple layers
			for (int pp = 0; pp < (99 < match.Count ? 99 : match.Count);pp++) {
				SurvivalControl.ShowItem(match[pp].BodyPartName, true, _object);
				this._activeParts.Add(match[pp]);
			}
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Each part gets its own float roll in 0..1 and is skipped when the roll exceeds ChanceToShow.
	/// Dead-only parts are allowed only for dead characters, and any other passing part is allowed
	/// only for living special characters. The first allowed part wins, so living non-special
	/// characters never get one.
	/// </summary>
	private bool ShowBestSpecialMatch(List<CharBodyPartData> parts)
	{
		if (parts == null)
			return false;
		int index = -1;
		
		for (int i = 0; i < parts.Count; i++) {
			float chance = UnityEngine.Random.Range(0f, 1.0f);
			if (chance > parts[i].ChanceToShow)
				continue;
			if (parts[i].Dead) {
				if (_dead) {
					index = i;
					break;
				}
				continue;
			}
			
			if (_special && !_dead) {
				index = i;
				break;
			}
			
		}
		
		if (index >= 0) {
			SurvivalControl.ShowItem(parts[index].BodyPartName, true, _object);
			this._activeParts.Add(parts[index]);
			return true;
		}
		return false;
	}

	private CharBodyPartData ShowBestMatch(List<CharBodyPartData> parts, int forceVariant = -1) {
		if (parts == null)
			return null;
		int index = -1;
		// Starting at -999 means the first scored part is always taken.
		int weight = -999;
		
		for (int i = 0; i < parts.Count;i++)
		{
			int pweight = 0;
			
			// For dead characters the last Dead part in the list is picked, because there is no
			// break. For special characters the last part with a matching tag is picked.
			if (_dead) {
				if (parts[i].Dead)
					index = i;
			}
			else if (_special) {
				if (parts[i].Tag == _tag)
					index = i;
			}
			else {
				// In normal scoring, dead and tagged parts are never chosen.
				if (parts[i].Dead || !string.IsNullOrEmpty(parts[i].Tag))
					continue;

				// Unlike ShowAllThatMatch, a mismatch in either direction costs 1 and nothing is
				// excluded.
				if (_sick && parts[i].Sick || !_sick && !parts[i].Sick) {
					pweight++;
				}
				else {
					pweight--;
				}
				
				if (_hurt && parts[i].Hurt || !_hurt && !parts[i].Hurt) {
					pweight++;
				}
				else {
					pweight--;
				}
				
				if (_tired && parts[i].Tired || !_tired && !parts[i].Tired) {
					pweight++;
				}
				else {
					pweight--;
				}
				
				if (_fatigued && parts[i].Fatigued || !_fatigued && !parts[i].Fatigued) {
					pweight++;
				}
				else {
					pweight--;
				}
				
				if (_crazy && parts[i].Crazy || !_crazy && !parts[i].Crazy) {
					pweight++;
				}
				else {
					pweight--;
				}
				
				// An equal stage adds 5 and a later stage subtracts 5. An earlier stage reduces to
				// adding the part's own ProgressIndex: at progress 4, a stage-4 part gets +5, a
				// stage-2 part +2 and a stage-6 part -5.
				if (_progressIndex == parts[i].ProgressIndex)
					pweight+=5;
				else if (_progressIndex > parts[i].ProgressIndex)
					pweight += _progressIndex - (_progressIndex - parts[i].ProgressIndex);
				else
					pweight-=5;

				// The +100 outweighs every other term, so any eligible part of the forced variant
				// beats all other parts.
				if (forceVariant >= 0 && forceVariant == parts[i].Variant)
					pweight += 100;

				bool takeIt = false;
				
				if (pweight > weight) {
					takeIt = true;
				}
				else if (pweight == weight) {
					if (parts[i].Sick && _sick) {
						takeIt = true;
					}
					else if (UnityEngine.Random.Range(0, 2) == 0) {
						takeIt = true;
					}
				}
				
				if (takeIt) {
					index = i;
					weight = pweight;
				}
			}
		}
		
		if (index >= 0) {
			SurvivalControl.ShowItem(parts[index].BodyPartName, true, _object);
			this._activeParts.Add(parts[index]);
			return parts[index];
		}
		
		return null;
	}
	
	public void AddBodyPart(CharBodyPartData data)
	{
		// Precomputes the part's flags from its condition fields before filing it.
		data.Flags = CharacterManager.CalculateCharFlags(data.Crazy, data.Dead, data.Fatigued, data.Hurt, data.Sick, data.Tired, data.ProgressIndex);
		
		// Parts whose type is not handled here are silently ignored.
		switch (data.BodyPartType) {
			case CharBodyPartData.EBodyPartType.BODY:
			{
				// The lists start non-null. These checks only recreate one if it was set to null.
				if (_bodies == null)
					_bodies = new List<CharBodyPartData>();
				_bodies.Add(data);
				break;
			}
			case CharBodyPartData.EBodyPartType.EYELIDS:
			{
				if (_eyelids == null)
					_eyelids = new List<CharBodyPartData>();
				_eyelids.Add(data);
				break;
			}
			case CharBodyPartData.EBodyPartType.HEAD:
			{				
				if (_heads == null)
					_heads = new List<CharBodyPartData>();
				_heads.Add(data);
				break;
			}
			case CharBodyPartData.EBodyPartType.LAYER:
			{
				if (_layers == null)
					_layers = new List<CharBodyPartData>();
				_layers.Add(data);
				break;
			}
			case CharBodyPartData.EBodyPartType.SPECIAL:
			{
				if (_specials == null)
					_specials = new List<CharBodyPartData>();
				_specials.Add(data);
				break;
			}
			case CharBodyPartData.EBodyPartType.HAT:
			{
				if (_hats == null)
					_hats = new List<CharBodyPartData>();
				_hats.Add(data);
				break;
			}
			case CharBodyPartData.EBodyPartType.HAIR:
			{
				if (_hair == null)
					_hair = new List<CharBodyPartData>();
				_hair.Add(data);
				break;
			}
		}
	}

	private void ShowBodyPart(CharBodyPartData.EBodyPartType bodyPartType,bool show)
	{
		for (int pp = 0; pp < this._activeParts.Count; pp++)
		{
			// Toggles every active part of the type through its Handle. It does not change
			// _activeParts.
			if(this._activeParts[pp].BodyPartType == bodyPartType) 
				SurvivalControl.ShowItem(this._activeParts[pp].Handle, show);
		}
	}
	#endregion

	#region Expedition methods

	/// <summary>
	/// Ends the expedition if the character is already away on one.
	/// </summary>
	public void TerminateExpedition()
	{
		// Does nothing unless away. It clears the expedition state and, if this character is the
		// current expedition character, unregisters it from the event manager.
		if (this._awayOnExpedition)
		{
			if (SurvivalControl.TheEventManager.CurrentExpeditionChar == this)
				SurvivalControl.TheEventManager.CurrentExpeditionChar = null;
			this._awayOnExpedition = false;
			this._forcedExpedition = false;
			this._returnInDays = 0;
			// _returnInDays is already 0 here, so both counters end at 0.
			this._expeditionTime = _returnInDays;
		}
	}

	/// <summary>
	/// Letting the character go on an expedition.
	/// </summary>
	/// <param name="minDays">Minimum days that the expedition will last.</param>
	/// <param name="maxDays">Maximum days that the expedition will last.</param>
	/// <param name="ignoreExpeditionEvent">If set to <c>true</c> the event will be ignored.</param>
	/// <param name="ignoreExpeditionRisks">If set to <c>true</c> the risks will be ignored.</param>
	public void GoOnExpedition(int minDays, int maxDays, bool ignoreExpeditionEvent,bool ignoreExpeditionRisks,bool forcedExpedition)
	{
		GameSessionData.Instance.Conclusion.AddExpeditionCount(1);
		Settings.Data.PlayerProfile.AddRecord("ExpeditionsUndertaken",1);

		// The door sound is queued only for voluntary expeditions.
		if (!forcedExpedition)
			SurvivalControl.SetEndDaySound("BunkerDoorClose",999);

		SurvivalControl.TheEventManager.CurrentExpeditionChar = this;
		this._forcedExpedition = forcedExpedition;
		this._awayOnExpedition = true;
		this._ignoreExpeditionEvent = ignoreExpeditionEvent;
		this._ignoreExpeditionRisks = ignoreExpeditionRisks;
		_expeditionCount++;
		// +1 makes maxDays inclusive. For example 2 and 4 give a trip of 2..4 days.
		_returnInDays = UnityEngine.Random.Range(minDays,maxDays + 1);
		_expeditionTime = _returnInDays;
		
		if (!string.IsNullOrEmpty(SurvivalControl.TheEventManager.NextExpeditionStartMsg) && SurvivalControl.TheEventManager.NextExpeditionStartMsg != "none")
			SurvivalControl.TheSurvivalGUI.InsertTextEntry(SurvivalControl.TheEventManager.NextExpeditionStartMsg,EJournalTextEntryType.EXPEDITION_START_MESSAGE, 2,0, EJournalTextEntryType.NONE, EJournalTextEntryType.WILDCARD, false);

		// remove items from inventory
		for (int i = 0; i < SurvivalControl.TheSurvivalGUI.InventoryItems.Length; i++)
		{
			Item item = SurvivalControl.TheSurvivalGUI.InventoryItems[i].ItemObject;
			if (item != null)
			{
				AddToInventory(item);
				SurvivalControl.Data.UseAvailableItem(item.SurvivalName,false);
				SurvivalControl.TheSurvivalGUI.InventoryItems[i].Clear();
			}
		}

		// An expedition with items flags the outgoing inventory for reporting and clears the
		// return report flag.
		if (_inventory.Count > 0)
		{
			_reportInventory = true;
			_reportReturnInventory = false;
		}

		switch (Name) {
			case "dad":
			{
				Settings.Data.PlayerProfile.AddRecord("DadExpeditions", Settings.Data.PlayerProfile.GetRecord<int>("DadExpeditions", false)+1);
				break;
			}
			case "mom":
			{
				Settings.Data.PlayerProfile.AddRecord("MomExpeditions", Settings.Data.PlayerProfile.GetRecord<int>("MomExpeditions", false)+1);
				break;
			}
			case "son":
			{
				Settings.Data.PlayerProfile.AddRecord("SonExpeditions", Settings.Data.PlayerProfile.GetRecord<int>("SonExpeditions", false)+1);
				break;
			}
			case "daughter":
			{	
				Settings.Data.PlayerProfile.AddRecord("DaughterExpeditions", Settings.Data.PlayerProfile.GetRecord<int>("DaughterExpeditions", false)+1);
				break;
			}
		}
	}

	/// <summary>
	/// calling the character back from an expedition with a delay of given days. Use this method in your expedition-start event.
	/// </summary>
	/// <returns><c>true</c>, if succeeded, <c>false</c> otherwise.</returns>
	/// <param name="delay">Delay in days.</param>
	public bool ComeBackFromExpedition(int delay)
	{
		// Overrides the remaining days. UpdateExpedition decrements before it checks, so a delay
		// of 1 returns on the next daily update.
		if (this._awayOnExpedition)
		{
			this._returnInDays = delay;
			return true;
		}
		return false;
	}
	/// <summary>
	/// Calling the character back from an expedition.
	/// </summary>
	public void ComeBackFromExpedition(bool autoFail = false)
	{
		if (this._awayOnExpedition)
		{
			this._returnInDays = 0;
			// Insanity death in Update is postponed on this day and the next.
			this._lastExpeditionReturnDay = SurvivalControl.Data.DaysSurvived;

			SurvivalControl.TheEventManager.PrevExpeditionChar = this;

			CharacterManager cm = SurvivalControl.TheCharacterManager;
			EventManager em = SurvivalControl.TheEventManager;

			bool checkReturnValue = true;
			
			// The bonus and messages are one-shot values: each is read and then cleared on the
			// event manager.
			int chanceBonus = SurvivalControl.TheEventManager.NextExpeditionReturnChanceBonus;
			SurvivalControl.TheEventManager.NextExpeditionReturnChanceBonus = 0;
			
			string returnMsg = SurvivalControl.TheEventManager.NextExpeditionReturnMsg;
			SurvivalControl.TheEventManager.NextExpeditionReturnMsg = string.Empty;
			SurvivalControl.TheEventManager.NextExpeditionStartMsg = null;
			
			bool cantBeCaptured = SurvivalControl.TheEventManager.CanUseProtection();
			
			// calculate chance boni
			if (SurvivalControl.TheEventManager.ExpeditionChanceIncreasers != null) {
				// Each listed item held adds ExpeditionChanceIncrease. For example two such items
				// with an increase of 10 add 20.
				for (int pp = 0; pp < SurvivalControl.TheEventManager.ExpeditionChanceIncreasers.Length; pp++) {
					if (HasInInventory(SurvivalControl.TheEventManager.ExpeditionChanceIncreasers[pp])) 
						chanceBonus += SurvivalControl.TheEventManager.ExpeditionChanceIncrease;
				}
			}

			// A capture needs a non-special character, an expired countdown, risks not ignored, a
			// failed dodge roll and no protection. If SetDead refuses because the goal is
			// achieved, the normal return check still runs.
			if (!_special && em.IsCountdownUp() && !_ignoreExpeditionRisks && !em.CanExpeditionDodgeBandits(chanceBonus) && !cantBeCaptured) {
				if (SetDead(EDeathReason.CAPTURED_ON_EXPEDITION))
				{
					checkReturnValue = false;
				}
			}
			
			if (checkReturnValue) {
				
				// autoFail forces a loss. Ignored risks guarantee success even when the roll
				// fails.
				bool success = !autoFail && (IsComingBackFromExpedition(chanceBonus) || _ignoreExpeditionRisks);
				
				// return from expedition
				if (success) {
					
					// journal
					string retMsg = returnMsg;
					// An empty message falls back to generated text, and "none" suppresses the
					// entry entirely.
					if (string.IsNullOrEmpty(retMsg))
					{
						retMsg = SurvivalControl.TheEventManager.GetStatusInfo(_expeditionReturnParams);
					}
					else if (retMsg == "none")
						retMsg = null;

					if (!string.IsNullOrEmpty(retMsg))
						SurvivalControl.TheSurvivalGUI.AddTextEntry(retMsg,EJournalTextEntryType.EXPEDITION_RETURN_MESSAGE, 2,0);

					if (SurvivalControl.TheEventManager.IsProtectorItemActive())
					{
						Item protector = SurvivalControl.TheItemManager.GetItemTemplate(SurvivalControl.TheEventManager.CurrentProtectorItem);
						if (protector != null)
						{
							string protectMsg = SurvivalControl.TheEventManager.GetExpeditionInfo(new string[] {"absence","padlock"});
							
							SurvivalControl.TheSurvivalGUI.AddTextEntry(protectMsg, EJournalTextEntryType.EXPEDITION_REPORT, 1, 0);

							// The protector is consumed and reset only when it was still in stock.
							if (SurvivalControl.Data.UseAvailableItem(protector.SurvivalName, false)) {
								SurvivalControl.TheSurvivalGUI.AddTextEntry(string.Format("{0}<img color=\"white\" src=\"{1}\" height=\"40\"> <img color=\"white\" src=\"{2}\" height=\"40\">",
	                                     "<img color=\"white\" src=\"minus\" height=\"40\">",
	                                     "1",
	                                     protector.IconName), EJournalTextEntryType.SUPPLY_INFO, 3, 0);
								SurvivalControl.TheEventManager.ResetCurrentProtectorItem();
							}
						}
					}

					// check if countdown needs to be start because of this expedition
					if (!_ignoreExpeditionRisks && SurvivalControl.TheEventManager.TryToStartCountdown()) {
						
						string noticedMsg = SurvivalControl.TheEventManager.GetStatusInfo(_expeditionNoticedParams);
						
						SurvivalControl.TheSurvivalGUI.AddTextEntry(noticedMsg,EJournalTextEntryType.EXPEDITION_REPORT, 2,0);

						SurvivalControl.TheEventManager.RecordStory(SurvivalControl.TheEventManager.GetParametrisedShortStoryEntry(_expeditionNoticedParams),SurvivalControl.Data.DaysSurvived,PARAM_MAX_VALUE);
					}
					
					// Cleared before the end events execute, so they run with the character
					// already back.
					_awayOnExpedition = false;
					
					// run expedition end event if available
					if (!_ignoreExpeditionEvent) {
						int result = em.ExecuteEvent(em.SelectNextExpeditionEvent(), SurvivalControl.Data.DaysSurvived, false, true,cantBeCaptured);
						em.ExecuteEvent(em.FindEvent("PostExpedition", false),SurvivalControl.Data.DaysSurvived, false, true,cantBeCaptured);

						// A result of 0 adds the generic expedition end text instead.
						if (result == 0)
						{
							string expEndMsg = SurvivalControl.TheEventManager.GetExpeditionEndInfo(_expeditionEndParams);
							SurvivalControl.TheSurvivalGUI.AddTextEntry(expEndMsg,EJournalTextEntryType.EXPEDITION_REPORT, 2,0);
						}
					}
					_ignoreExpeditionEvent = false;
					
					// reset character states
					if (!_dead) {
						if (!_forcedExpedition)
							SurvivalControl.SetStartDaySound("BunkerDoorOpen",999);

						if (!_ignoreExpeditionRisks)
						{
							ChangeEnergy(UnityEngine.Random.Range(SurvivalControl.TheEventManager.ExpeditionEnergyDropMin, SurvivalControl.TheEventManager.ExpeditionEnergyDropMax));
						
							bool gasmask = HasInInventory("gasmask");
							// The fallout check uses the day the trip started, DaysSurvived minus
							// the trip length. A gas mask in the inventory cancels the sickness
							// chance.
							int chance2BeSick = SurvivalControl.TheEventManager.IsFallout(SurvivalControl.Data.DaysSurvived - _expeditionTime ) ?
								SurvivalControl.TheEventManager.ChanceToGetSickOnFallout : SurvivalControl.TheEventManager.ChanceToGetSickAfterFallout;
							if (gasmask)
								chance2BeSick = 0;
							
							bool sick = UnityEngine.Random.Range(0,100) < chance2BeSick;
							if (sick)
							{
								ChangeHealth(UnityEngine.Random.Range(SurvivalControl.TheCharacterManager.ExpeditionSickHealthDecreaseMin, SurvivalControl.TheCharacterManager.ExpeditionSickHealthDecreaseMax));
								// Expedition sickness can lower health to 0, but not leave it
								// there: it is lifted to PARAM_MIN_RAND_VALUE.
								if (_health == 0)
									_health = PARAM_MIN_RAND_VALUE;
							}
							// Counts the whole trip as days without food and drops hunger to the
							// threshold. Water is reset for every surviving return.
							_daysSinceFood = _expeditionTime;
							_hunger = _hungerLevel;
						}
						DaysSinceWater = 0;

						// check if items broke and remove from inventory
						string[] itemBrokenEventParams = new string[2]{ "broken", null };
						
						// Iterates backwards so removals do not shift entries still to be visited.
						// Only items not already in stock can break.
						for (int pp = _inventory.Count-1; pp >= 0; pp--)
						{
							if (UnityEngine.Random.Range(0,100) < SurvivalControl.TheEventManager.ChanceToBreakExpeditionInventory )
							{
								Item it = SurvivalControl.TheItemManager.GetItemTemplate(_inventory[pp]);
								if (it != null && !SurvivalControl.Data.IsAvailable(it.SurvivalName, false))
								{
									em.CurrentExpeditionChar.RemoveFromInventory(it.SurvivalName);
									if (SurvivalControl.Data.CanBeDamaged(it.SurvivalName))
										SurvivalControl.Data.AddDamagedItem(it.SurvivalName,1);
									
									itemBrokenEventParams[1] = it.SurvivalName; 
									
									string brokenMsg = SurvivalControl.TheEventManager.GetStatusInfo(itemBrokenEventParams);
									
									SurvivalControl.TheSurvivalGUI.AddTextEntry(brokenMsg,EJournalTextEntryType.EXPEDITION_DAMAGED_INVENTORY, 1,0);
									SurvivalControl.TheSurvivalGUI.AddTextEntry(string.Format("{0}<img color=\"white\" src=\"{1}\" height=\"40\"> <img color=\"white\" src=\"{2}\" height=\"40\">",
	                             "<img color=\"white\" src=\"minus\" height=\"40\">",
	                             "1",
	                             it.IconName), EJournalTextEntryType.SUPPLY_INFO, 3, 0);
								}
							}
						}
						
						for (int p = 0; p < _inventory.Count; p++) {
							// Items already in stock are not added again. All remaining entries
							// are then cleared from the inventory.
							if (!SurvivalControl.Data.IsAvailable(_inventory[p], false)) {
								SurvivalControl.Data.AddAvailableItem(_inventory[p], 1, false);
								string retObtained = string.Format("{0}<img color=\"white\" src=\"{1}\" height=\"40\"> <img color=\"white\" src=\"{2}\" height=\"40\">",
	                       "<img color=\"white\" src=\"plus\" height=\"40\">",
	                       "1",
	                       SurvivalControl.TheItemManager.GetItemTemplate(_inventory[p]).IconName);
								SurvivalControl.TheSurvivalGUI.InsertTextEntry(retObtained, EJournalTextEntryType.SUPPLY_INFO,0,"  ".Length,EJournalTextEntryType.EXPEDITION_RETURN_MESSAGE);
							}
						}
						if (_inventory.Count > 0) 
							ClearInventory();

						GameSessionData.Instance.Conclusion.AddSuccessfulExpeditions(1);
					}
				} else {
					// A failed return kills the character as lost.
					SetDead(EDeathReason.LOST_ON_EXPEDITION);
					_awayOnExpedition = false;
				}
			}
			
			if (!_dead)
			{
				bool runExpeditionEvent = false;
				// Runs one daily update immediately with the current day count.
				Update(SurvivalControl.Data.DaysSurvived, cm, ref runExpeditionEvent);
			}

			// These reset on every return, whatever the outcome.
			_ignoreExpeditionRisks = false;
			_forcedExpedition = false;
		    em.CurrentExpeditionChar = null;
		}
	}

	public bool IsComingBackFromExpedition(int chanceBonus)
	{
		CharacterManager cm = SurvivalControl.TheCharacterManager;
		
		// calculate current chance
		int baseLine = ( _energy + _health + _sanity ) / 3;
		// Tutorial games start at 100, so the roll always passes before any bonus is added.
		int chanceOfReturn = GameSessionData.Instance.Setup.GameType == EGameType.TUTORIAL ? PARAM_MAX_VALUE :
			baseLine + UnityEngine.Random.Range(cm.ExpeditionChanceMin,cm.ExpeditionChanceMax);
		
		chanceOfReturn += chanceBonus;
		
		bool success = _special || UnityEngine.Random.Range(0,100) < chanceOfReturn || SurvivalControl.TheEventManager.CanUseProtection();
		
		return success;
	}

	public bool UpdateExpedition()
	{
		// Decrements before checking, so a fresh trip of N days reports its return on the N-th
		// call.
		--_returnInDays;
		if (_returnInDays <= 0)
		{
			return true;
		}
		return false;
	}
	
	private bool IsDeathReasonAbsence()
	{
		// Deaths with these reasons leave no visible body in Show.
		return _deathReason == EDeathReason.LOST_ON_EXPEDITION 
			|| _deathReason == EDeathReason.CAPTURED_ON_EXPEDITION
				|| _deathReason == EDeathReason.INSANITY || _deathReason == EDeathReason.KILLED_BY_CREATURES || _deathReason == EDeathReason.KILLED_BY_PEOPLE;
	}
	
	public bool CanDie()
	{
		EventManager em = SurvivalControl.TheEventManager;
		
		// Once the goal is achieved, every SetDead call is refused.
		if (em.GoalAchieved) {
			return false;
		}
		return true;
	}

	private bool _showHair = true;

	/// <summary>
	/// Set by SetDead and cleared by ForceAlive. Save files store it as an int.
	/// </summary>
	private EDeathReason _deathReason;

	private bool _awayOnExpedition;

	private bool _forcedExpedition;

	private bool _ignoreExpeditionEvent;

	private bool _ignoreExpeditionRisks;

	private int _expeditionCount;

	/// <summary>
	/// Days left until return. UpdateExpedition counts it down and ComeBackFromExpedition(int) can
	/// override it.
	/// </summary>
	private int _returnInDays;

	/// <summary>
	/// Length rolled at departure. It is used to detect the first day away and the departure day
	/// for the fallout check.
	/// </summary>
	private int _expeditionTime;

	private int _lastExpeditionReturnDay;

	private bool _reportInventory;

	private bool _reportReturnInventory;

	private bool _ignoreNextStatusUpdate;

	/// <summary>
	/// Absolute day after which Update sets Fatigued.
	/// </summary>
	private int _fatigueBarrier;

	private int _nextProgressDay;

	private int _sicknessTimeout;

	private int _hurtTimeout;

	private int _crazySabotageTimeout;

	private int _crazyDeathTimeout;

	/// <summary>
	/// Pending-report flags, consumed one per call by GenerateStatusConfiguration and saved with
	/// the game.
	/// </summary>
	private bool _hungerChanged;

	private bool _thirstChanged;

	private bool _sicknessChanged;

	private bool _sanityChanged;

	private bool _fatigueChanged;

	private bool _injuryChanged;

	private bool _tirednessChanged;

	private bool _deathChanged;

	public bool SetDead(EDeathReason reason = EDeathReason.KILLED)
	{
		// Refusing leaves the state completely untouched.
		if (!CanDie())
			return false;
		
		// Ends any expedition first, then marks the death for reporting and clears the away and
		// gone states.
		TerminateExpedition();
		_dead = true;
		_deathChanged = true;
		_deathReason = reason;
		_awayOnExpedition = false;
		_forcedExpedition = false;
		_gone = false;
		// Profile records count only some reasons. The KILLED variants add nothing.
		switch (reason) {	
			case EDeathReason.HUNGER: {
				Settings.Data.PlayerProfile.AddRecord("HungerPerished",1);
				break;
			}
			case EDeathReason.THIRST: {
				Settings.Data.PlayerProfile.AddRecord("ThirstPerished",1);
				break;
			}
			case EDeathReason.SICKNESS: {
				Settings.Data.PlayerProfile.AddRecord("SicknessPerished",1);
				break;
			}
			case EDeathReason.INJURIES: {
				Settings.Data.PlayerProfile.AddRecord("InjuryPerished",1);
				break;
			}
			case EDeathReason.INSANITY: {
				Settings.Data.PlayerProfile.AddRecord("InsanityPerished",1);
				break;
			}
			case EDeathReason.CAPTURED_ON_EXPEDITION: {
				Settings.Data.PlayerProfile.AddRecord("ExpeditionsPerished",1);
				break;
			}
			case EDeathReason.LOST_ON_EXPEDITION: {
				Settings.Data.PlayerProfile.AddRecord("ExpeditionsPerished",1);
				break;
			}
			case EDeathReason.KILLED: {
				break;
			}
			case EDeathReason.KILLED_BY_CREATURES: {
				break;
			}
			case EDeathReason.KILLED_BY_PEOPLE:	{
				break;
			}	
		}
		
		return true;
	}

	public bool IsVeryHungry() {
		// Always false for dead characters.
		bool veryHungry = (!_dead && _hunger < _hungerLevel);
		return veryHungry;
	}

	public bool IsHungry() {
		// Uses the midpoint between the threshold and 100. For example a threshold of 30 gives
		// hunger below 65.
		int hungerLevel = _hungerLevel + ((PARAM_MAX_VALUE - _hungerLevel)/2);
		bool hungry = (_hunger < hungerLevel);
		return hungry;
	}
	
	
	public bool IsStarving() {
		bool starving = (_hunger <= SurvivalControl.TheCharacterManager.StarvationLevel);
		return starving;
	}
	
	
	public bool IsDehydrated() {
		// Never true for special characters. With a timeout of 6, dehydration starts at 5 days,
		// thirst at 3 days (6/2), and death in Update after more than 6 days.
		bool dehydrated = (_special ? false : !(_daysSinceWater + 1 < SurvivalControl.TheCharacterManager.ThirstDeathTimeout));
		return dehydrated;
	}
	
	public bool IsThirsty() {
		bool thirsty = (_special ? false : !(_daysSinceWater < SurvivalControl.TheCharacterManager.ThirstDeathTimeout/2));
		return thirsty;
	}
		
	public bool IsVerySick() {
		// True only while the countdown is above 0 and at or below VerySickLevel.
		bool verySick = (_sicknessTimeout > 0 && (!(_sicknessTimeout > SurvivalControl.TheCharacterManager.VerySickLevel)));
		return verySick;
	}
	
	
	public bool IsVeryHurt() {
		// Same window as IsVerySick, using the hurt countdown.
		bool veryHurt = (_hurtTimeout > 0 && (!(_hurtTimeout > SurvivalControl.TheCharacterManager.VeryHurtLevel)));
		return veryHurt;
	}

	public bool IsVeryCrazy() {
		// Needs the character crazy and the death countdown not negative. It is then true when
		// that countdown is at or below VeryCrazyLevel or the sabotage countdown has run out.
		bool veryCrazy = ( (_crazy) && (_crazyDeathTimeout >= 0 && (_crazyDeathTimeout <= SurvivalControl.TheCharacterManager.VeryCrazyLevel || _crazySabotageTimeout <= 0) ) );
		return veryCrazy;
	}

	///
	/// Sets an additive amount of energy
	///
	public void ChangeEnergy(int delta)
	{
		// increases or decreases amount of energy
		this._energy += delta;
		// Results clamp into 0..100, so large deltas saturate instead of overflowing the range.
		this._energy = Mathf.Clamp(this._energy, PARAM_MIN_VALUE, PARAM_MAX_VALUE);
	}
	
	///
	/// Alters energy maximally or minimally
	///
	public void ChangeEnergy(bool max)
	{
		// Sets energy to an end of the range instead of adding to it.
		_energy = max ? PARAM_MAX_VALUE : PARAM_MIN_VALUE;
	}
	
	///
	/// Sets an additive amount of health
	///
	public void ChangeHealth(int delta)
	{
		// increases or decreases amount of health
		this._health += delta;
		// Every health change in this class passes through this clamp.
		this._health = Mathf.Clamp(this._health, PARAM_MIN_VALUE, PARAM_MAX_VALUE);
	}
	
	///
	/// Alters health maximally or minimally
	///
	public void ChangeHealth(bool max)
	{
		// SetSick and SetAlive call this to push health to an end of the range.
		_health = max ? PARAM_MAX_VALUE : PARAM_MIN_VALUE;
	}
		
	///
	/// Sets an additive amount of hunger
	///
	public void ChangeHunger(int delta)
	{
		// increases or decreases amount of hunger
		this._hunger += delta;
		// Update relies on this clamp for the hunger check that requires hunger at exactly 0.
		this._hunger = Mathf.Clamp(this._hunger, PARAM_MIN_VALUE, PARAM_MAX_VALUE);
	}

	///
	/// Alters hunger maximally or minimally
	///
	public void ChangeHunger(bool max)
	{
		// Jumps hunger to an end of the range without a delta.
		_hunger = max ? PARAM_MAX_VALUE : PARAM_MIN_VALUE;
	}

	///
	/// Sets an additive amount of sanity
	///
	public void ChangeSanity(int delta)
	{
		// increases or decreases amount of sanity
		this._sanity += delta;
		// ReactToDeath losses stop at 0 here.
		this._sanity = Mathf.Clamp(this._sanity, PARAM_MIN_VALUE, PARAM_MAX_VALUE);
	}
	
	///
	/// Alters sanity maximally or minimally
	///
	public void ChangeSanity(bool max)
	{
		// SetCrazy with maxedLevel passes the current flag, so sanity lands at the opposite end.
		_sanity = max ? PARAM_MAX_VALUE : PARAM_MIN_VALUE;
	}

	#region state manip methods
	
	/// <summary>
	/// Sets the crazy state of the character and if forceLevel then either minimal or maximal crazy level is set 
	/// </summary>
	public void SetCrazy(bool crazy,bool forceLevel,bool maxedLevel = false)
	{
		// Acts only when the requested state differs. With forceLevel, it moves sanity instead of
		// the flag and leaves the flip to the next Update. The maxed form passes the current
		// _crazy, so going crazy sets sanity 0 and recovering sets 100. The other form places
		// sanity just below the threshold (crazy) or just above it (sane). Without forceLevel, the
		// Crazy setter applies the change.
		if (_crazy != crazy) {
			if (forceLevel) {
				if (forceLevel) {
					if (maxedLevel) {
						ChangeSanity(_crazy);
					} else {
						// this way the next update should give the first status added message
						_sanity = _sanityLevel + (this._crazy ? 1 : -1);
					}
				}
			} else {
				Crazy = crazy;
			}
		}
	}
	
	/// <summary>
	/// Sets the tired state of the character and if forceLevel then either minimal or maximal tired level is set 
	/// </summary>
	public void SetTired(bool tired,bool forceLevel,bool maxedLevel = false)
	{
		// Same scheme with energy: going tired sets energy to 0 or to the threshold minus 1, and
		// recovering sets 100 or the threshold plus 1.
		if (_tired != tired) {
			if (forceLevel) {
				if (maxedLevel) {
					ChangeEnergy(_tired);
				} else {
					// this way the next update should give the first status added message
					_energy = _energyLevel + (_tired ? 1 : -1);
				}
			} else {
				Tired = tired;
			}
		}
	}

	/// <summary>
	/// Sets the hungry state of the character and if forceLevel then either minimal or maximal hunger level is set 
	/// </summary>
	public void SetHungry(bool hungry)
	{
		// Asking for hunger sets it to 0 and asking for the opposite sets it to 100. Nothing
		// happens when IsVeryHungry already matches. For dead characters IsVeryHungry is always
		// false, so only a request for hunger acts.
		if (IsVeryHungry() != hungry) {
			if (IsVeryHungry()) {
				_hunger = PARAM_MAX_VALUE;
			} else {
				_hunger = 0;
			}
		}
		
	}
	
	/// <summary>
	/// Sets the sick state of the character and if forceLevel then either minimal or maximal sick level is set 
	/// </summary>
	public void SetSick(bool sick,bool forceLevel,bool maxedLevel = false)
	{
		// Same scheme with health against _sickLevel: going sick sets health to 0 or to the
		// threshold minus 1.
		if (_sick != sick) {
			if (forceLevel) {
				if (maxedLevel) {
					ChangeHealth(_sick);
				} else {
					// this way the next update should give the first status added message
					_health = _sickLevel + (_sick ? 1 : -1);
				}
			} else {
				Sick = sick;
			}
		}
	}

	public void SetGone(bool val) {
		Gone = val;
	}
	
	#endregion
	#region hat methods

	/// <summary>
	/// Id of the worn hat. An empty value or null means no hat.
	/// </summary>
	private string _currentHat;
	
	/// <summary>
	/// Filled by Initialize from the profile's hat unlocks. When it is null or empty, hat changes
	/// are refused.
	/// </summary>
	private GameUnlock[] _availableHats;
	
	private void UpdateHat()
	{
		// update hat
		bool hasHat = !string.IsNullOrEmpty(_currentHat);
		GameUnlock currentHat = hasHat ? GetCurrentHat() : null;
		if (currentHat == null)
		{
			_showHair = true;
		}
		else
		{
			bool showHair = true;
			// When the parameter call returns false, the previous _showHair stays in effect.
			// Removing the hat always restores hair.
			if (currentHat.GetParameterBool("showhair", ref showHair))
				_showHair = showHair;
		}
		ShowBodyPart(CharBodyPartData.EBodyPartType.HAIR, _showHair);
		SurvivalControl.TheSurvivalGUI.UpdateHat(hasHat,_hats, currentHat, _name);
	}

	private GameUnlock GetCurrentHat()
	{
		if (!string.IsNullOrEmpty(_currentHat) && _availableHats != null && _availableHats.Length > 0)
		{
			for (int i = 0; i < _availableHats.Length; i++)
			{
				if (_availableHats[i].Id == _currentHat)
					return _availableHats[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Walks forward from the current hat to the next unlocked one. When none follows, it clears
	/// the hat and returns null. For example with hats a, b, c, where c is locked and b is worn,
	/// the call removes the hat, and the next call starts again at a.
	/// </summary>
	private GameUnlock GetNextAvailableHat()
	{
		if (_availableHats != null && _availableHats.Length > 0)
		{
			int index = -1;
			
			if (!string.IsNullOrEmpty(_currentHat))
			{
				for (int i = 0; i < _availableHats.Length; i++)
				{
					if (_availableHats[i].Id == _currentHat)
					{
						index = i;
						break;
					}
				}
			}
			
			int next = index;
			
			for (int i = index+1; i < _availableHats.Length; i++)
			{
				if (_availableHats[i].Unlocked)
				{
					next = i;
					break;
				}
				
			}
			if (next == index)
			{
				SetHat();
			}
			else
				return _availableHats[next];
			
		}

		return null;
	}

	/// <summary>
	/// Sets the hat to the given id or unsets it if undefined
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void SetHat(string id = null)
	{
		// The id is not checked against the available hats. It is stored and, outside
		// CHALLENGE_SCAVENGE games, written to the profile.
		_currentHat = id;
		if (GameSessionData.Instance.Setup.GameType != EGameType.CHALLENGE_SCAVENGE)
			Settings.Data.PlayerProfile.SetCurrentHat(this.Name, _currentHat);
	}

	/// <summary>
	/// An empty id cycles to the next hat, and the achievement unlocks only when that lands on a
	/// hat. Returns true only when the worn hat actually changed, which also refreshes hair and the
	/// GUI.
	/// </summary>
	public bool ChangeHat(string id = null)
	{
		if (_availableHats != null && _availableHats.Length > 0)
		{
			string prevHat = _currentHat;
			
			if (string.IsNullOrEmpty(id))
			{
				GameUnlock next = GetNextAvailableHat();
				if (next != null)
				{
					Settings.Data.PlayerProfile.UnlockAchievement("ACH_MADHATTER");
					SetHat(next.Id);
				}
			}
			else
			{
				SetHat(id);
			}
			
			if (_currentHat != prevHat)
			{
				UpdateHat();
				return true;
			}
		}

		return false;
	}

	#endregion
	#endregion
}
