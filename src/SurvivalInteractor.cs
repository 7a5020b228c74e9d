/*
 * Turns clicks and taps on a dfControl into tooltip text for the survival screen. A press either
 * activates at once or, for character interactors, waits to tell a single tap from a double tap,
 * which choose primary or secondary interactions. Activate tries this interactor and then each
 * alternative until one is available. Interact fills two reused string builders from the bound
 * item's tooltip, custom text and the results of its SurvivalInteraction entries, then hands both
 * texts to SurvivalControl.ShowTooltip.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class SurvivalInteractor : MonoBehaviour
{
	[Serializable]
	private class BindedItems
	{
		public List<dfControl> _bindedItems;
	}

	[SerializeField]
	private string _customText = string.Empty;

	[SerializeField]
	private dfControl[] _bindedItems;

	/// <summary>
	/// Indexed in step with _bindedItems: entry i lists the children checked for bound item i.
	/// </summary>
	[SerializeField]
	private SurvivalInteractor.BindedItems[] _bindedItemsChilder;

	[SerializeField]
	private bool _bindedItemsChildrenTest;

	[SerializeField]
	private bool _alwaysAvailable;

	[SerializeField]
	private bool _characterInteration;

	[SerializeField]
	private SurvivalInteraction[] _interactions;

	[SerializeField]
	private SurvivalInteractor[] _alternativeInteractors;

	[SerializeField]
	private bool _active = true;

	[SerializeField]
	private bool _followBindedItem;

	private dfControl _selfControl;

	private StringBuilder _textBuilder1 = new StringBuilder();

	private StringBuilder _textBuilder2 = new StringBuilder();

	[SerializeField]
	private SurvivalControl _survivalControl;

	private SurvivalControl SurvivalControl
	{
		get
		{
			if (!this._survivalControl || !this._survivalControl.gameObject)
			{
				this._survivalControl = GlobalTools.GetController<SurvivalControl>();
			}
			return this._survivalControl;
		}
	}

	private void Start()
	{
		this._selfControl = base.GetComponent<dfControl>();
	}

	private void Update()
	{
		if (this._followBindedItem && this._bindedItems.Length > 0)
		{
			// _selfControl is assigned in Start, and the position of the first bound item is
			// copied every frame.
			this._selfControl.transform.position = this._bindedItems[0].transform.position;
		}
	}

	private Vector2 GetMousePos()
	{
		// With touches present the most recent touch is used; otherwise the mouse position is
		// returned.
		return (Input.touchCount <= 0) ? new Vector2(Input.mousePosition.x, Input.mousePosition.y) : Input.touches[Input.touchCount - 1].position;
	}

	private bool _mouseUp = true;

	/// <summary>
	/// Measured in milliseconds, matching TotalMilliseconds in DoubleClick.
	/// </summary>
	private float _doubleTapTime = 400f;

	Coroutine doubleClickRoutine;

	private void OnMouseDown()
	{
		// Multiple touches cause problems
		if (Input.touchCount > 1)
			return;

		if (this._characterInteration)
		{
			// A first press starts the wait and clears _mouseUp; a second press within the window
			// sets it back, which the coroutine reads as a double tap.
			if (_mouseUp)
			{
				if (doubleClickRoutine != null)
					StopCoroutine(doubleClickRoutine);
				
				this._mouseUp = false;
				doubleClickRoutine = StartCoroutine(DoubleClick(DateTime.Now));
			}
			else
			{
				this._mouseUp = true;
			}
		}
		else
		{
			this.Activate(true, GetMousePos());
		}
	}
	
	private IEnumerator DoubleClick(DateTime tapTime)
	{
		// Fix the position
		Vector2 pos = GetMousePos();
		
		while ((DateTime.Now - tapTime).TotalMilliseconds < _doubleTapTime)
		{
			if (this._mouseUp)
			{
				// A double tap activates secondary interactions.
				this.Activate(false, pos);
				yield break;
			}
			
			yield return null;
		}
		
		// No second tap within 400 ms means a single tap: primary interactions run, and the flag
		// is reset for the next press.
		this.Activate(true, pos);
		this._mouseUp = true;
	}

	private void OnMouseEnter()
	{
		this.SurvivalControl.ReportInteractorFocus(this);
	}

	public void Refresh()
	{
		bool visible = false;
		// An interactor with no bound items stays active; otherwise it stays active while at least
		// one bound item is visible.
		if (this._bindedItems == null || this._bindedItems.Length == 0)
		{
			visible = true;
		}
		else
		{
			for (int i = 0; i < this._bindedItems.Length; i++)
			{
				visible |= this._bindedItems[i].IsVisible;
			}
		}
		base.gameObject.SetActive(visible);
	}

	public void Activate(bool primaryInteraction, Vector2 position)
	{
		// Alternatives are tried only when this interactor is not available, and nothing runs at
		// all during a multi-touch.
		if (Input.touchCount <= 1 && !this.Interact(primaryInteraction, position) && this._alternativeInteractors != null)
		{
			for (int i = 0; i < this._alternativeInteractors.Length; i++)
			{
				if (this._alternativeInteractors[i].Interact(primaryInteraction, position))
				{
					break;
				}
			}
		}
	}

	public bool IsAvailable(ref dfControl item)
	{
		// _alwaysAvailable is checked before _active, so it also wins over an inactive interactor.
		if (this._alwaysAvailable)
		{
			return true;
		}
		if (!this._active)
		{
			return false;
		}
		if (this._bindedItems != null && this._bindedItems.Length > 0)
		{
			for (int i = 0; i < this._bindedItems.Length; i++)
			{
				if (this._bindedItems[i].IsVisible)
				{
					item = this._bindedItems[i];
					// With the children test, a visible bound item counts only if one of its
					// listed children is visible; otherwise the search goes on to the next bound
					// item.
					if (this._bindedItemsChildrenTest)
					{
						foreach (dfControl child in this._bindedItemsChilder[i]._bindedItems)
						{
							if (child && child.IsVisible)
							{
								// A visible child with a tooltip replaces the bound item as the
								// tooltip source; one without a tooltip still makes the interactor
								// available.
								if (!string.IsNullOrEmpty(child.Tooltip))
								{
									item = child;
								}
								return true;
							}
						}
					}
					else
					{
						return true;
					}
				}
			}
			return false;
		}
		return true;
	}

	public bool Interact(bool primaryInteraction, Vector2 position)
	{
		dfControl item = null;
		if (this.IsAvailable(ref item))
		{
			// Builders are cleared and reused for each interaction so that no text is carried over
			// from the last one.
			if (this._textBuilder1.Length > 0)
			{
				this._textBuilder1.Remove(0, this._textBuilder1.Length);
			}
			if (this._textBuilder2.Length > 0)
			{
				this._textBuilder2.Remove(0, this._textBuilder2.Length);
			}
			if (item != null && !string.IsNullOrEmpty(item.Tooltip))
			{
				this._textBuilder1.Append(Settings.Data.LocalizationManager.GetValue(item.Tooltip));
			}
			if (!string.IsNullOrEmpty(this._customText))
			{
				this._textBuilder1.Append(Settings.Data.LocalizationManager.GetValue(this._customText));
			}
			if (this._interactions != null)
			{
				for (int i = 0; i < this._interactions.Length; i++)
				{
					if (this._interactions[i].CanRun(primaryInteraction))
					{
						this._interactions[i].Run(this._textBuilder1, this._textBuilder2);
					}
                    else if (!string.IsNullOrEmpty(this._interactions[i].LastResult))
                    {
                        this._textBuilder2.Append(this._interactions[i].LastResult);
                    }
				}
			}
            if (Settings.Data.DoesCurrentLanguageWordwrap())
            {
                // ClearDelimiters returns builders that replace the fields and are used from then
                // on.
                this._textBuilder1 = WordWrapper.GetInstance().ClearDelimiters(this._textBuilder1);
                this._textBuilder2 = WordWrapper.GetInstance().ClearDelimiters(this._textBuilder2);
            }
			this.SurvivalControl.ShowTooltip(true, this._textBuilder1.ToString(), this._textBuilder2.ToString(), position);
			// Returns true whenever the interactor is available, even if no entry ran, so
			// alternatives are then skipped.
			return true;
		}
		return false;
	}
}
