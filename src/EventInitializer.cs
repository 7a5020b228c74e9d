/*
 * Sets up a SurvivalEvent from a serialized initializer type and string parameters, and only the
 * trade-barter type acts. Barter draws pairs of item templates from the parameters and saves each
 * pair in event flags keyed by event name and pair index. For each pair it adds a success effect
 * that gives the offered item, or water, when the required item is used. When a saved game is
 * loading, it rebuilds the pairs from those flags instead of drawing new ones, and then merges the
 * collected text into the event descriptions.
 */
using System;
using System.Text;
using System.Collections.Generic;

[System.Serializable]
public class EventInitializer
{
	[UnityEngine.SerializeField]
	EEventInitializer _initializerType;
	[UnityEngine.SerializeField]
	string [] _parameters;

	public EEventInitializer InitializerType => _initializerType;

	/// <summary>
	/// The controller is looked up once and cached; the onDestroy handler clears the cache so the
	/// next access finds a live controller again.
	/// </summary>
	static SurvivalControl SurvivalControl
	{
		get
		{
			if ( !_survivalControl )
			{
				_survivalControl = GlobalTools.GetController<SurvivalControl>();
				if ( _survivalControl )
					_survivalControl.onDestroy += delegate {  _survivalControl = null; };
			}
			return _survivalControl;
		}
	}
	static SurvivalControl _survivalControl = null;

	public void Run( SurvivalEvent e )
	{
		switch ( _initializerType )
		{
			case EEventInitializer.TRADE_BARTER:
				RunTradeBarter( e );
				break;
		}
	}

	EventEffect AddEffect( SurvivalEvent e, bool success )
	{
		return e.AddEffect( success ? e.SuccessEffects : e.FailEffects );
	}

	/// <summary>
	/// With no descriptions, or with append set, input becomes a new entry; otherwise it is added
	/// to the localized text of the first entry (affectAll false) or of every entry.
	/// </summary>
	void GenerateDescription( SurvivalEvent e, string input, bool affectAll = true, bool append = false )
	{
		if ( e.Descriptions.Count == 0 || append )
			e.Descriptions.Add( input );
		else
			for ( int i = 0; i < e.Descriptions.Count; i++ )
			{
				string new_description = Settings.Data.LocalizationManager.GetValue( e.Descriptions[i] ) + input;
				e.Descriptions[i] = new_description;
				if ( !affectAll )
					break;
			}
	}

	/// <summary>
	/// Parameters: [0] number of pairings, [1] localization key of a format string, [2] and beyond
	/// item template names; fewer than three returns false.
	/// </summary>
	bool RunTradeBarter( SurvivalEvent e )
	{
		if ( _parameters.Length < 3 )
			return false;


		var connects = int.Parse( _parameters[0] );
		var description = Settings.Data.LocalizationManager.GetValue( _parameters[1] );
		var item_manager = SurvivalControl.TheItemManager;
		var event_manager = SurvivalControl.TheEventManager;
		var data = SurvivalControl.Data;
		var sb = new StringBuilder();

		// Loading replays the saved pairs so the trade matches the saved game; an index with a
		// missing flag is skipped.
		if ( GameSessionData.Instance.ToLoad )
		{
			for ( int i = 0; i < connects; i++ )
			{
				string offered = event_manager.GetFlag< string >( e.Name + "BarterOffered" + i );
				string connected = event_manager.GetFlag< string >( e.Name + "BarterRequired" + i );

				if ( !string.IsNullOrEmpty( offered ) && !string.IsNullOrEmpty( connected ) )
				{
					var item_offered = item_manager.GetItemTemplate( offered );
					var item_connected = item_manager.GetItemTemplate( connected );
					AddBarterEffect( e, item_offered, item_connected, sb, description );
				}
			}
		}
		else
		{
			var items = new List< Item >( _parameters.Length - 1 );
			for ( int i = 2; i < _parameters.Length; i++ )
			{
				var item = item_manager.GetItemTemplate( _parameters[i] );
				if ( item != null )
					items.Add( item );
			}


			bool shortage = false;
			for ( int i = 0; i < connects && items.Count > 0; i++ )
			{
				int index = UnityEngine.Random.Range( 0, items.Count );
				int saved_index = index;
				// Steps past candidates for which IsAvailable is true, wrapping around; with items
				// [a,b,c] all available, the search returns to its start, water is offered and
				// connects becomes i, so this pairing is the last.
				while ( data.IsAvailable( items[index].SurvivalName, true ) )
				{
					index += 1;
					if ( index >= items.Count )
						index = 0;
					if ( index == saved_index )
					{
						connects = i;
						shortage = true;
						index = -1;
						break;
					}
				}
				Item offered = null;
				if ( shortage )
				{
					offered = item_manager.GetItemTemplate( "water" );
					index = -1;//so we won't remove it
				}
				else
					offered = items[index];
				
				if ( index >= 0 )
					items.RemoveAt( index );

				// Each pairing removes up to two items; when the candidates run out, the trade
				// stops with fewer pairings.
				if ( items.Count == 0 )
					break;
				int connected_index = UnityEngine.Random.Range( 0, items.Count );
				var connected = items[connected_index];
				items.RemoveAt( connected_index );

				// These flags are what the loading branch reads back.
				event_manager.SetFlag< string >( e.Name + "BarterOffered" + i, offered.SurvivalName );
				event_manager.SetFlag< string >( e.Name + "BarterRequired" + i, connected.SurvivalName );
	
				AddBarterEffect( e, offered, connected, sb, description );
			}
		}

		if ( sb.Length > 0 )
			GenerateDescription( e, sb.ToString(), true, false );

		return true;
	}

	/// <summary>
	/// Water offered becomes ADD_WATER with value 1, any other item ADD_ITEM; the format gets {0}
	/// offered icon and {1} required icon.
	/// </summary>
	void AddBarterEffect( SurvivalEvent e, Item offered, Item required, StringBuilder sb, string description )
	{
		e.AddItem( required );
		var effect = e.AddEffect( e.SuccessEffects );
		if ( offered.SurvivalName == "water" )
		{
			effect.Action = EEventEffectAction.ADD_WATER;
			effect.Value = 1;
		}
		else
		{
			effect.Action = EEventEffectAction.ADD_ITEM;
			effect.Target = offered.SurvivalName;
		}
		var condition = effect.AddCondition();
		condition.ConditionType = EEventCondition.WAS_ITEM_USED;
		condition.Target = required.SurvivalName;

		sb.AppendFormat( description, offered.IconName, required.IconName );
	}
}
