/*
 * A serializable rule that event data uses to ask a yes/no question about the current survival
 * game state. Test first makes an optional random roll against _chance. It then switches on _type
 * to one private checker, which reads the character, event, ration or item data reached through a
 * shared SurvivalControl instance. Last, it flips the answer when _negate is set. Every instance
 * shares one static cache of that controller, found on first use and cleared when the controller
 * reports its destruction. CopyFrom and GetStr copy and print the six configured fields.
 */
using UnityEngine;

/// <summary>
/// The fields are meant to be edited in the Unity inspector. Their meaning depends on _type:
/// _target may be a character name, an item, an event, a flag or the literal "ANY_CHAR_IN_SHELTER",
/// and _value is the threshold or count the checker compares against.
/// </summary>
[System.Serializable]
public class EventCondition
{

    /// <summary>
    /// Only read through ExclusiveCondition and copied by CopyFrom; Test never looks at it, so the
    /// caller decides what it means. It defaults to true for new conditions.
    /// </summary>
    [SerializeField]
    private bool _exclusionCondition = true;

    [SerializeField]
    private string _target = string.Empty;

    [SerializeField]
    private EEventCondition _type;

    [SerializeField]
    private bool _negate;

    /// <summary>
    /// Comparisons against it are strict for the ABOVE and BELOW types, so a value equal to _value
    /// passes neither. For WAS_EVENT it is passed on as the second argument of WasEventRun, and for
    /// HAS_EVENT_REQUIRED_ITEMS it is how many of the event's items must be satisfied.
    /// </summary>
    [SerializeField]
    private int _value;

    /// <summary>
    /// Percent chance that the condition is evaluated at all; 100 skips the roll and 0 makes Test
    /// always return false.
    /// </summary>
    [Range( 0, 100 )]
    [SerializeField]
    private int _chance = 100;

    //-----------------------------------------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------------------------

    #region C#
    //-----------------------------------------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------------------------

    static SurvivalControl _survivalControl = null;
    /// <summary>
    /// Lazily finds the controller and caches it for all conditions. The test uses the object's
    /// implicit bool conversion, so a destroyed or missing controller triggers another lookup on
    /// the next access.
    /// </summary>
    static SurvivalControl SurvivalControl
    {
        get
        {
            if ( !_survivalControl )
            {
                _survivalControl = GlobalTools.GetController<SurvivalControl>();
                if ( _survivalControl )
                {
                    // The handler is attached only when a new controller was just fetched, so each
                    // controller gets one handler. When it is destroyed the cache is emptied and
                    // the next access looks up its replacement.
                    _survivalControl.onDestroy += delegate
                    {
                        _survivalControl = null;
                    };
                }

            }

            // Can be null if no controller was found; the checkers dereference it without a test,
            // so Test should only run while a controller exists.
            return _survivalControl;
        }
    }

    public EEventCondition ConditionType
    {
        get { return _type; }
        // The type can be changed at runtime; the next Test call dispatches on the new value.
        set { _type = value; }
    }

    /// <summary>
    /// A null source is ignored and leaves this instance unchanged. Otherwise all six configured
    /// fields are copied through the source's public properties.
    /// </summary>
    public void CopyFrom( EventCondition condition )
    {

        if ( condition != null )
        {
            _exclusionCondition = condition.ExclusiveCondition;
            _target = condition.Target;
            _type = condition.ConditionType;
            _negate = condition.Negate;
            _value = condition.Value;
            _chance = condition.Chance;
        }
    }

    public string GetStr()
    {
        // Tab-separated, one bracketed value per field, in the same order that CopyFrom copies
        // them.
        return string.Format("ExclusiveCondition: [{0}]\t Target: [{1}]\t ConditionType: [{2}]\t Negate: [{3}]\t Value: [{4}]\t Chance: [{5}]", ExclusiveCondition, Target, ConditionType, Negate, Value, Chance);
    }

    /// <summary>
    /// itemUsed is only read by WAS_ITEM_USED, itemsRemoved only by WERE_ITEMS_REMOVED_BY_DECISION,
    /// and parentEvent only by HAS_EVENT_REQUIRED_ITEMS, so callers may leave them at their
    /// defaults for every other type.
    /// </summary>
    public bool Test( SurvivalEvent parentEvent, string itemUsed = null, bool itemsRemoved = false )
    {

        // IF we have a chance below 100, roll

        if ( _chance < 100 )
        {
            // The integer Range overload returns 0 to 99. With _chance 30, rolls 0 to 29 go on and
            // rolls 30 to 99 fail, which gives 30 percent. This early false return comes before
            // the negation, so a failed roll yields false even for a negated condition.
            if ( UnityEngine.Random.Range( 0, 100 ) >= _chance )
            {
                return false;
            }
        }

        //---

        bool value = false;

        // A type with no case here leaves value false, so after negation it would report true.
        switch ( _type )
        {
            // CHANCE has no state check of its own: it is decided only by the roll above.
            case EEventCondition.CHANCE: value = true; break;
           

            case EEventCondition.IS_END_SOUND: value = IsEndSound(); break;
            case EEventCondition.IS_START_SOUND: value = IsStartSound(); break;

            // Strict comparison: with _value 2, three yes decisions pass and two do not. The NO
            // line below works the same way on NoDecisions.
            case EEventCondition.YES_DECISIONS_ABOVE: value = SurvivalControl.TheEventManager.YesDecisions > _value; break;
            case EEventCondition.NO_DECISIONS_ABOVE: value = SurvivalControl.TheEventManager.NoDecisions > _value; break;

            case EEventCondition.IS_CHAR_STARVING: value = IsCharStarving(); break;
            case EEventCondition.IS_CHAR_DEHYDRATED: value = IsCharDehydrated(); break;

            case EEventCondition.CAN_USE_PROTECTION: value = SurvivalControl.TheEventManager.CanUseProtection(); break;

            case EEventCondition.IS_COUNTDOWN_OVER: value = IsCountdownOver(); break;
            case EEventCondition.IS_CHAR_GONE: value = IsCharGone(); break;
            case EEventCondition.IS_ITEM_ON_EXPEDITION: value = IsItemOnExpedition(); break;

            case EEventCondition.IS_DIFFICULTY_EASY: value = IsDifficulty(EGameDifficulty.EASY ); break;
            case EEventCondition.IS_DIFFICULTY_NORMAL: value = IsDifficulty(EGameDifficulty.NORMAL); break;
            case EEventCondition.IS_DIFFICULTY_HARD: value = IsDifficulty(EGameDifficulty.HARD); break;

            case EEventCondition.IS_EVENT_SCHEDULED: value = IsEventScheduled(); break;
            // Reports only the flag the caller passed in; no game state is read.
            case EEventCondition.WERE_ITEMS_REMOVED_BY_DECISION: value = itemsRemoved; break;

            case EEventCondition.ARE_CONTROL_CHARS_AVAILABLE: value = AreControlCharsAvailable(); break;

            case EEventCondition.ITEM_COUNT_BELOW: value = ItemCountBelow(); break;
            case EEventCondition.ITEM_COUNT_ABOVE: value = ItemCountAbove(); break;

            case EEventCondition.IS_COUNTDOWN_ACTIVE: value = IsCountdownActive(); break;

            case EEventCondition.WAS_ITEM_USED: value = WasItemUsed(itemUsed); break;

            case EEventCondition.WAS_EVENT_SUCCESFUL: value = WasEventSuccesful(); break;
            case EEventCondition.WAS_EVENT_FAILED: value = WasEventFailed(); break;
            case EEventCondition.WAS_EVENT: value = WasEvent(); break;

            case EEventCondition.WATER_EQUALS: value = WaterEquals(); break;
            case EEventCondition.FOOD_EQUALS: value = FoodEquals(); break;

            case EEventCondition.WATER_ABOVE: value = IsWaterAbove(); break;
            case EEventCondition.WATER_BELOW: value = IsWaterBelow(); break;

            case EEventCondition.FOOD_ABOVE: value = IsFoodAbove(); break;
            case EEventCondition.FOOD_BELOW: value = IsFoodBelow(); break;

            case EEventCondition.IS_CHAR_DEAD: value = IsCharDead(); break;
            case EEventCondition.IS_CHAR_SICK: value = IsCharSick(); break;
            case EEventCondition.IS_CHAR_TIRED: value = IsCharTired(); break;
            case EEventCondition.IS_CHAR_FATIGUED: value = IsCharFatigued(); break;
            case EEventCondition.IS_CHAR_CRAZY: value = IsCharCrazy(); break;
            case EEventCondition.IS_CHAR_HURT: value = IsCharHurt(); break;

            case EEventCondition.WAS_CHAR_RESCUED: value = WasCharRescued(); break;

            case EEventCondition.HAS_ITEM_INCLUDING_EXPLORER: value = HasItemIncludingExplorers(); break;
            case EEventCondition.HAS_ITEM_EXCLUDING_EXPLORER: value = HasItemExcludingExplorers(); break;
            case EEventCondition.HAS_EVENT_REQUIRED_ITEMS: value = HasEventRequiredItems( parentEvent ); break;

            case EEventCondition.IS_ITEM_DAMAGED: value = IsItemDamaged(); break;

            case EEventCondition.IS_SHOWN: value = IsShown(); break;
            case EEventCondition.IS_HIDDEN: value = IsHidden(); break;

            case EEventCondition.IS_CHAR_HUNGRY: value = IsCharHungry(); break;
            case EEventCondition.IS_CHAR_THIRSTY: value = IsCharThirsty(); break;

            case EEventCondition.IS_CHAR_ON_EXPEDITION: value = IsCharOnExpedition(); break;
            case EEventCondition.WAS_CHAR_ON_EXPEDITION: value = WasCharOnExpedition(); break;

            case EEventCondition.WAS_CHAR_ON_PREV_EXPEDITION: value = WasCharOnPrevExpedition(); break;

            case EEventCondition.WAS_GOAL_ACHIEVED: value = WasGoalAchieved(); break;
            case EEventCondition.WAS_GOAL_FAILED: value = WasGoalFailed(); break;

            case EEventCondition.IS_THERE_ANY_EXPEDITION: value = IsThereAnyExpedition(); break;

            case EEventCondition.IS_CHAR_SPECIAL: value = IsCharSpecial(); break;

            case EEventCondition.CHAR_PROGRESS_ABOVE: value = CharProgressAbove(); break;
            case EEventCondition.CHAR_PROGRESS_BELOW: value = CharProgressBelow(); break;

            case EEventCondition.HEADCOUNT_ABOVE: value = HeadcountAbove(); break;
            case EEventCondition.HEADCOUNT_BELOW: value = HeadcountBelow(); break;

            case EEventCondition.IS_CHAR_AVAILABLE: value = IsCharAvailable(); break;
            case EEventCondition.IS_SPECIAL_CHAR_AVAILABLE: value = IsSpecialCharAvailable(); break;

            case EEventCondition.DAYS_PASSED_ABOVE: value = DaysPassedAbove(); break;
            case EEventCondition.DAYS_PASSED_BELOW: value = DaysPassedBelow(); break;

            case EEventCondition.TEST_FLAG: value = TestFlag(); break;

        }

        // Negation applies to whatever the checker returned, including false from a missing
        // character or item. A negated IS_CHAR_SICK on an unknown name therefore returns true.
        if ( _negate )
        {
            return !value;
        }

        return value;
    }

    bool IsStartSound()
    {
        return SurvivalControl.IsStartSound();
    }

    bool IsEndSound()
    {
        return SurvivalControl.IsEndSound();
    }

    bool ItemCountAbove()
    {
        // Both item-count checks read the same count, taken with argument true, and compare
        // strictly. With _value 5 and a count of 5, neither ITEM_COUNT_ABOVE nor ITEM_COUNT_BELOW
        // passes.
        int count = SurvivalControl.Data.GetAvailableItemCount( true );
        return count > _value;
    }

    bool ItemCountBelow()
    {
        int count = SurvivalControl.Data.GetAvailableItemCount( true );
        return count < _value;
    }

    bool IsCountdownActive()
    {
        return SurvivalControl.TheEventManager.EndCountdownActive;
    }

    bool IsCountdownOver()
    {
        return SurvivalControl.TheEventManager.IsCountdownUp();
    }

    bool IsItemOnExpedition()
    {

        // Looks only at the character on the current expedition; with no expedition running the
        // result is false.
        Character theChar = SurvivalControl.TheEventManager.CurrentExpeditionChar;
        if ( theChar != null )
        {
            return theChar.HasInInventory( _target );
        }

        return false;

    }

    bool WasItemUsed( string itemUsed)
    {
       // An empty or null target never matches, even when the caller passes no item, so an
       // unconfigured WAS_ITEM_USED is always false.
       return !string.IsNullOrEmpty( _target ) && itemUsed == _target; 
    }

    bool WasEventSuccesful()
    {
        return SurvivalControl.TheEventManager.WasEventSuccessful( _target );
    }

    bool WasEventFailed()
    {
        // This is the exact inverse of the success check, so any event that WasEventSuccessful
        // does not report as successful counts as failed here.
        return !SurvivalControl.TheEventManager.WasEventSuccessful( _target );
    }

    bool WasEvent()
    {
        
        // Both the event name and _value are passed on; how _value is read is up to WasEventRun.
        return SurvivalControl.TheEventManager.WasEventRun(_target, _value );
    }

    bool WaterEquals()
    {
        // Exact match on the ration manager's water value; FoodEquals below does the same for
        // food.
        return SurvivalControl.TheRationManager.Water == _value;
    }

    bool FoodEquals()
    {
        return SurvivalControl.TheRationManager.Food == _value;
    }

    bool IsWaterAbove()
    {
        return SurvivalControl.TheRationManager.Water > _value;
    }

    bool IsWaterBelow()
    {
        return SurvivalControl.TheRationManager.Water < _value;
    }

    bool IsFoodAbove()
    {
        return SurvivalControl.TheRationManager.Food > _value;
    }

    bool IsFoodBelow()
    {
        return SurvivalControl.TheRationManager.Food < _value;
    }

    bool IsCharDead()
    {
        // The literal "ANY_CHAR_IN_SHELTER" switches to an any-of test over the character list;
        // any other target is looked up as one character name. The same pattern repeats in the
        // other per-character state checks below.
        if ( _target == "ANY_CHAR_IN_SHELTER" )
        {
            // Is ANY char dead?

            for ( int n = 0; n < SurvivalControl.TheCharacterManager.GetCharacters( false ).Count; n++ )
            {
                // The list is fetched again on every pass, both for the loop bound and for the
                // element, instead of being held in a local.
                Character theChar = SurvivalControl.TheCharacterManager.GetCharacters( false )[ n ];
                if ( theChar.Dead )
                {
                    return true;
                }
            }

        } else
        {
            // A name the manager does not find falls through to false rather than throwing.
            Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
            if ( theChar != null )
            {
                return theChar.Dead;
            }
        }
    
        return false;
    }

    bool IsCharGone()
    {
        // Same any-of or named-character pattern as IsCharDead, applied to the Gone state.
        if ( _target == "ANY_CHAR_IN_SHELTER" )
        {
            for ( int n = 0; n < SurvivalControl.TheCharacterManager.GetCharacters( false ).Count; n++ )
            {
                Character theChar = SurvivalControl.TheCharacterManager.GetCharacters( false )[ n ];
                if ( theChar.Gone )
                {
                    return true;
                }
            }

        } else
        {
            Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
            if ( theChar != null )
            {
                return theChar.Gone;
            }
        }

        return false;
    }

    bool IsThereAnyExpedition()
    {
        // An expedition counts as running exactly when the event manager has a current expedition
        // character.
        return SurvivalControl.TheEventManager.CurrentExpeditionChar != null;
    }

    bool IsCharSick()
    {
        // Any-of or named-character test on Sick; an unknown name gives false.
        if ( _target == "ANY_CHAR_IN_SHELTER" )
        {
            for ( int n = 0; n < SurvivalControl.TheCharacterManager.GetCharacters( false ).Count; n++ )
            {
                Character theChar = SurvivalControl.TheCharacterManager.GetCharacters( false )[ n ];
                if ( theChar.Sick )
                {
                    return true;
                }
            }

        } else
        {
            Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
            if ( theChar != null )
            {
                return theChar.Sick;
            }
        }

        return false;
    }

    bool IsCharTired()
    {
        // Any-of or named-character test on Tired.
        if ( _target == "ANY_CHAR_IN_SHELTER" )
        {
            for ( int n = 0; n < SurvivalControl.TheCharacterManager.GetCharacters( false ).Count; n++ )
            {
                Character theChar = SurvivalControl.TheCharacterManager.GetCharacters( false )[ n ];
                if ( theChar.Tired )
                {
                    return true;
                }
            }

        } else
        {
            Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
            if ( theChar != null )
            {
                return theChar.Tired;
            }
        }

        return false;
    }

    bool IsCharFatigued()
    {
        // Any-of or named-character test on Fatigued.
        if ( _target == "ANY_CHAR_IN_SHELTER" )
        {
            for ( int n = 0; n < SurvivalControl.TheCharacterManager.GetCharacters( false ).Count; n++ )
            {
                Character theChar = SurvivalControl.TheCharacterManager.GetCharacters( false )[ n ];
                if ( theChar.Fatigued )
                {
                    return true;
                }
            }

        } else
        {
            Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
            if ( theChar != null )
            {
                return theChar.Fatigued;
            }
        }

        return false;
    }

    bool IsCharSpecial()
    {
        // Any-of or named-character test on Special; the IS_SPECIAL_CHAR_AVAILABLE type uses a
        // different manager query.
        if ( _target == "ANY_CHAR_IN_SHELTER" )
        {
            for ( int n = 0; n < SurvivalControl.TheCharacterManager.GetCharacters( false ).Count; n++ )
            {
                Character theChar = SurvivalControl.TheCharacterManager.GetCharacters( false )[ n ];
                if ( theChar.Special )
                {
                    return true;
                }
            }

        }
        else
        {
            Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
            if ( theChar != null )
            {
                return theChar.Special;
            }
        }

        return false;
    }

    bool CharProgressAbove()
    {
        // There is no "ANY_CHAR_IN_SHELTER" branch here, so the target is always looked up as a
        // name. An unknown character fails both ABOVE and BELOW.
        Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
        if ( theChar != null )
        {
            return theChar.ProgressIndex > _value;
        }

        return false;
    }

    bool CharProgressBelow()
    {
        Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
        if ( theChar != null )
        {
            return theChar.ProgressIndex < _value;
        }

        return false;
    }

    bool HeadcountBelow()
    {
        // Strict comparison of the controller's headcount; with _value 3, a headcount of 3 fails
        // both HEADCOUNT_BELOW and HEADCOUNT_ABOVE.
        return SurvivalControl.Headcount < _value;
    }

    bool HeadcountAbove()
    {
        return SurvivalControl.Headcount > _value;
    }

    bool IsCharCrazy()
    {
        // Any-of or named-character test on Crazy.
        if ( _target == "ANY_CHAR_IN_SHELTER" )
        {
            for ( int n = 0; n < SurvivalControl.TheCharacterManager.GetCharacters( false ).Count; n++ )
            {
                Character theChar = SurvivalControl.TheCharacterManager.GetCharacters( false )[ n ];
                if ( theChar.Crazy )
                {
                    return true;
                }
            }

        } else
        {
            Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
            if ( theChar != null )
            {
                return theChar.Crazy;
            }
        }

        return false;
    }

    bool IsCharHurt()
    {
        // Any-of or named-character test on Hurt.
        if ( _target == "ANY_CHAR_IN_SHELTER" )
        {
            for ( int n = 0; n < SurvivalControl.TheCharacterManager.GetCharacters( false ).Count; n++ )
            {
                Character theChar = SurvivalControl.TheCharacterManager.GetCharacters( false )[ n ];
                if ( theChar.Hurt )
                {
                    return true;
                }
            }

        } else
        {
            Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
            if ( theChar != null )
            {
                return theChar.Hurt;
            }
        }

        return false;
    }

    bool WasCharRescued()
    {
        // Named character only; true when the character exists and its GotToBunker flag is set.
        Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
        return theChar != null && theChar.GotToBunker;
    }

    bool IsCharAvailable()
    {
        // With the sentinel, each listed character is passed to the manager's availability check
        // by name and the first success returns true. Otherwise the manager answers for the target
        // name directly, so unknown names are handled by the manager and not here.
        if ( _target == "ANY_CHAR_IN_SHELTER" )
        {
            for ( int n = 0; n < SurvivalControl.TheCharacterManager.GetCharacters( false ).Count; n++ )
            {
                Character theChar = SurvivalControl.TheCharacterManager.GetCharacters( false )[ n ];
                
                    if ( SurvivalControl.TheCharacterManager.IsCharAvailable( theChar.Name) )
                    {
                        return true;
                    }
                
            }

        } else
        {
            return SurvivalControl.TheCharacterManager.IsCharAvailable( _target );
        }

        return false;
    }

    bool IsSpecialCharAvailable()
    {
        // The target is passed straight to the manager, so its meaning is defined by
        // IsSpecialCharAvailable.
        return SurvivalControl.TheCharacterManager.IsSpecialCharAvailable( _target );
    }

    bool IsEventScheduled()
    {
        return SurvivalControl.TheEventManager.IsEventScheduled( _target );
    }

    bool AreControlCharsAvailable()
    {
        // Takes no target or value; the whole answer comes from the character manager.
        return SurvivalControl.TheCharacterManager.AreControlCharsAvailable();
    }

    bool DaysPassedAbove()
    {
        // Strict comparison on days survived: with _value 10, day 11 passes DAYS_PASSED_ABOVE and
        // day 9 passes DAYS_PASSED_BELOW, while day 10 passes neither.
        return SurvivalControl.Data.DaysSurvived > _value;
    }

    bool DaysPassedBelow()
    {
        return SurvivalControl.Data.DaysSurvived < _value;
    }

    bool TestFlag()
    {
        // The flag named by _target is read as a bool; what an unset flag returns is decided by
        // GetFlag.
        bool value = SurvivalControl.TheEventManager.GetFlag<bool>( _target );

        return value;
    }

    bool HasItemIncludingExplorers()
    {
        // The two item checks differ only in the second argument, true here and false below, which
        // is what INCLUDING and EXCLUDING explorers select.
        return SurvivalControl.Data.IsAvailable( _target, true );
    }

    bool HasItemExcludingExplorers()
    {
        return SurvivalControl.Data.IsAvailable( _target, false );
    }

    bool HasEventRequiredItems( SurvivalEvent parentEvent )
    {
        // _value is the number of the event's required items that must be in stock. Each item
        // whose available count meets its required amount lowers the counter, and reaching zero
        // returns true. With _value 2 and items needing 1 and 3 while 1 and 2 are held, only the
        // first qualifies, so the result is false. A _value of 0 or less still needs one
        // qualifying item, and an event with no items always gives false.
        int count = _value;

        for ( int n = 0; n < parentEvent.ItemCount; n++ )
        {
            string theItem = parentEvent.GetItem( n );

            // Stock is read from the session data singleton, not from SurvivalControl.Data as the
            // other item checks do.
            int amount = GameSessionData.Instance.GetAvailableItemCount( theItem );

            if ( amount >= parentEvent.GetItemCount(theItem) )
            {
                count--;

                if ( count <= 0 )
                {
                    return true;
                }
            }

        }

        return false;
    }

    bool IsItemDamaged()
    {
        return SurvivalControl.Data.IsDamaged( _target );
    }

    bool IsShown() //IsVisible
    {
        // The second argument is passed as null; IsHidden below is the exact inverse of this call.
        return SurvivalControl.IsShown( _target, null );
    }

    bool IsHidden() // IsInVisible
    {

        return !SurvivalControl.IsShown( _target, null );
    }

    bool IsCharThirsty()
    {
        // Any-of or named-character test using IsThirsty.
        if ( _target == "ANY_CHAR_IN_SHELTER" )
        {
            for ( int n = 0; n < SurvivalControl.TheCharacterManager.GetCharacters( false ).Count; n++ )
            {
                Character theChar = SurvivalControl.TheCharacterManager.GetCharacters( false )[ n ];
                if ( theChar.IsThirsty() )
                {
                    return true;
                }
            }

        } else
        {
            Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
            if ( theChar != null )
            {
                return theChar.IsThirsty();
            }
        }

        return false;
    }

    bool IsCharDehydrated()
    {
        // Any-of or named-character test using IsDehydrated.
        if ( _target == "ANY_CHAR_IN_SHELTER" )
        {
            for ( int n = 0; n < SurvivalControl.TheCharacterManager.GetCharacters( false ).Count; n++ )
            {
                Character theChar = SurvivalControl.TheCharacterManager.GetCharacters( false )[ n ];
                if ( theChar.IsDehydrated() )
                {
                    return true;
                }
            }

        } else
        {
            Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
            if ( theChar != null )
            {
                return theChar.IsDehydrated();
            }
        }

        return false;
    }

    bool IsCharStarving()
    {
        // Any-of or named-character test using IsStarving.
        if ( _target == "ANY_CHAR_IN_SHELTER" )
        {
            for ( int n = 0; n < SurvivalControl.TheCharacterManager.GetCharacters( false ).Count; n++ )
            {
                Character theChar = SurvivalControl.TheCharacterManager.GetCharacters( false )[ n ];
                if ( theChar.IsStarving() )
                {
                    return true;
                }
            }

        } else
        {
            Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
            if ( theChar != null )
            {
                return theChar.IsStarving();
            }
        }

        return false;
    }

    bool IsCharHungry()
    {
        // Any-of or named-character test using IsHungry.
        if ( _target == "ANY_CHAR_IN_SHELTER" )
        {
            for ( int n = 0; n < SurvivalControl.TheCharacterManager.GetCharacters( false ).Count; n++ )
            {
                Character theChar = SurvivalControl.TheCharacterManager.GetCharacters( false )[ n ];
                if ( theChar.IsHungry() )
                {
                    return true;
                }
            }

        } else
        {
            Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
            if ( theChar != null )
            {
                return theChar.IsHungry();
            }
        }

        return false;
    }

    bool IsCharOnExpedition()
    {
        // Named character only: the sentinel string would be looked up as a name, and an unknown
        // character gives false.
        Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
        if ( theChar != null )
        {
            return theChar.AwayOnExpedition;
        }

        return false;
    }

    bool WasCharOnPrevExpedition()
    {
        // Here the sentinel does not scan the list. It is true when a previous expedition
        // character exists and the character manager reports that character as available by name.
        if ( _target == "ANY_CHAR_IN_SHELTER" )
        {
            Character theChar = SurvivalControl.TheEventManager.PrevExpeditionChar;
            if ( theChar == null )
            {
                return false;
            }

            return SurvivalControl.TheCharacterManager.IsCharAvailable(theChar.Name);
               
        } else
        {
            Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
            // For a named target, both the named character and the previous expedition character
            // must exist, and they are matched by Name, not by reference.
            if ( theChar != null && SurvivalControl.TheEventManager.PrevExpeditionChar != null)
            {
                return SurvivalControl.TheEventManager.PrevExpeditionChar.Name == theChar.Name;
            }
        }

        return false;
    }

    bool WasCharOnExpedition()
    {
        if ( _target == "ANY_CHAR_IN_SHELTER" )
        {
            for ( int n = 0; n < SurvivalControl.TheCharacterManager.GetCharacters( false ).Count; n++ )
            {
                Character theChar = SurvivalControl.TheCharacterManager.GetCharacters( false )[ n ];
                // Counts as having been on an expedition if the character's ExpeditionCount is
                // above zero, which covers any earlier expedition and not just the last one.
                if ( theChar.ExpeditionCount > 0 )
                {
                    return true;
                }
            }

        } else
        {
            Character theChar = SurvivalControl.TheCharacterManager.GetCharacter( _target, false );
            if ( theChar != null )
            {
                return theChar.ExpeditionCount > 0;
            }
        }

        return false;
    }

    bool WasGoalAchieved()
    {
        // Reads the event manager's goal state as it stands; WasGoalFailed below reads a separate
        // flag, so the two are not inverses of each other.
        return SurvivalControl.TheEventManager.GoalAchieved;
    }

    bool WasGoalFailed()
    {
        return SurvivalControl.TheEventManager.GoalFailed;
    }

    bool IsDifficulty( EGameDifficulty difficulty)
    {
        // Difficulty comes from the session data singleton rather than the controller; the three
        // IS_DIFFICULTY cases differ only in the value they pass here.
        return difficulty == GameSessionData.Instance.Difficulty;
    }

    //-----------------------------------------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------------------------------
    #endregion

    public bool ExclusiveCondition
    {
        get { return _exclusionCondition; }
    }

    public string Target
    {
        // Settable from code, unlike the other configured values, which are read-only outside
        // CopyFrom and the inspector.
        set { _target = value; }
        get { return _target; }
    }

    public bool Negate
    {
        get { return _negate; }
    }

    public int Value
    {
        get { return _value; }
    }

    public int Chance
    {
        get { return _chance; }
    }

}
