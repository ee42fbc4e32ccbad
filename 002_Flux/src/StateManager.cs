using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Menu state machine that runs at most one transition at a time: the old state's out transition,
/// hide, then show, then the new state's in transition.
/// </summary>
public class StateManager : UIStateGameObject
{
	#region Delegates
	public delegate void TransitionTriggeredDelegate(UIState state, bool isIntro);
	public delegate void StateChangedDelegate(UIState lastState, UIState nextState);

	public event TransitionTriggeredDelegate OnTransitionStarted;
	public event TransitionTriggeredDelegate OnTransitionEnded;
	public event StateChangedDelegate OnStateChanged;
	#endregion

	#region Public Vars
	public List<UIState> states;
	public UIState defaultState;
	[HideInInspector]
	public UIState overrideState;

	/// <summary>
	/// If set to false, this will set the override state to the active state when hidden
	/// </summary>
	public bool revertToDefault;
	#endregion

	#region Public Properties
	public UIState ActiveState { get; protected set; }
	public UIState NextState { get; private set; }
	public bool IsTransitioning { get; private set; }
	#endregion

	#region Private Vars
	public bool LockState = false;
	#endregion

	public int StateIndex
	{
		get
		{
			return states.IndexOf(ActiveState);
		}
	}

	#region State Methods
	/// <summary>
	/// Runs one full switch. IsTransitioning stays true until the end, so GotoState and ClearState
	/// ignore calls made during any yield here.
	/// </summary>
	private IEnumerator TransitionToState(UIState state)
	{
		IsTransitioning = true;

		var lastState = ActiveState;

		NextState = state;

		//We hide and cleanup the previous state
		if (ActiveState != null)
		{
			//We play the out transition if available
			if (ActiveState is IUIStateTransition)
			{
				// A state that implements the transition itself takes precedence; its
				// transitionOut field is then ignored.
				ActiveState.OnPreTransition(false, NextState);

				if (OnTransitionStarted != null)
				{
					OnTransitionStarted(ActiveState, false);
				}

				yield return StartCoroutine(((IUIStateTransition)ActiveState).TransitionOut(state));


				if (OnTransitionEnded != null)
				{
					OnTransitionEnded(ActiveState, false);
				}
			}
			else if (ActiveState.transitionOut != null)
			{
				//We play the out transition if available
				if (OnTransitionStarted != null)
				{
					OnTransitionStarted(ActiveState, false);
				}

				yield return StartCoroutine(ActiveState.transitionOut.TransitionOut(state));


				if (OnTransitionEnded != null)
				{
					OnTransitionEnded(ActiveState, false);
				}
			}

			//Then we hide the state
			ActiveState.Hide();
			// Hide runs only after the out transition has finished, so the outgoing state stays
			// visible while it animates.
			ActiveState.HideComplete();
		}


		// NextState is only non-null during the out phase; during the in phase the new state is
		// already ActiveState.
		ActiveState = state;
		NextState = null;
		//We're done here if the new state is null
		if (ActiveState != null)
		{
			// Initialize runs once per state, on its first show, before Show.
			ActiveState.TryInitialize();
            ActiveState.Show();
            ActiveState.ShowComplete();

			//We play the in transition if available
			if (ActiveState is IUIStateTransition)
			{
				ActiveState.OnPreTransition(true, lastState);

                if (OnTransitionStarted != null)
				{
					OnTransitionStarted(ActiveState, true);
				}
                yield return StartCoroutine(((IUIStateTransition)ActiveState).TransitionIn(lastState));
                
                if (OnTransitionEnded != null)
				{
					OnTransitionEnded(ActiveState, true);
				}
			}
			else if (ActiveState.transitionIn != null)
			{
				//We play the in transition if available
				if (OnTransitionStarted != null)
				{
					OnTransitionStarted(ActiveState, true);
				}
                yield return StartCoroutine(ActiveState.transitionIn.TransitionIn(lastState));
                
                
                if (OnTransitionEnded != null)
				{
					OnTransitionEnded(ActiveState, true);
				}
			}
		}


		// Fires after the in transition finishes, also when the new state is null after
		// ClearState.
		if (OnStateChanged != null)
		{
			OnStateChanged(lastState, ActiveState);
		}

		IsTransitioning = false;

		yield break;
	}
	#endregion

	#region Public Methods
	public T GetState<T>() where T : UIState
	{
		try
		{
			// SingleOrDefault throws when two states match, so duplicates are logged and give null
			// rather than the first match. The match is on exact type, so subclasses of T are not
			// found.
			return states.SingleOrDefault(state => state.GetType() == typeof(T)) as T;
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return null;
		}
	}

	public T GetState<T>(string id) where T : UIState
	{
		try
		{
			return states.SingleOrDefault(state => state.GetType() == typeof(T) && state.ID == id) as T;
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return null;
		}
	}

	public T GetState<T>(int index) where T : UIState
	{
		return GetState(index) as T;
	}

	public UIState GetState(string id)
	{
		try
		{

			// The ID lookup is tried before the GameObject name, so a state with an empty ID can
			// still be reached by name.
			var state = states.SingleOrDefault(s => s.ID == id);
			if (state == null)
			{
				state = states.SingleOrDefault(s => s.gameObject.name == id);
			}
			return state;
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return null;
		}
	}

	public UIState GetState(int index)
	{
		// An index out of range gives null, which GotoState then rejects because null is not in
		// the list.
		return states.ElementAtOrDefault(index);
	}

	public void GotoState(int index)
	{
		if (IsTransitioning)
		{
			return;
		}

		GotoState(GetState(index));
	}

	public void GotoState(string id)
	{
		if (IsTransitioning)
		{
			return;
		}
		GotoState(GetState(id));
	}

	/// <summary>
	/// Calls are dropped silently when the manager is locked, already transitioning, already in
	/// this state, or when the target is refused by CanShow. No transition starts while this object
	/// is inactive.
	/// </summary>
	public void GotoState(UIState state)
	{
		if (LockState)
		{
			return;
		}

		//We protect from transition overlaps here
		if (IsTransitioning)
		{
			return;
		}

		//We make sure the state is valid
		if (!states.Contains(state))
		{
			return;
		}

		//If the state is already active, we're done here
		if (ActiveState == state)
		{
			return;
		}

		//The state doesn't tell us we can show it, better safe than sorry
		if (state != null && !state.CanShow())
		{
			return;
		}

		//We start the transition
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(TransitionToState(state));
		}
	}

	/// <summary>
	/// Clears the state, basically, tries to show no state in particular
	/// </summary>
	public void ClearState()
	{
		if (IsTransitioning)
		{
			Debug.LogWarning("Attempting to clear the state but we are transitioning");
			return;
		}

		if (ActiveState == null)
		{
			return;
		}
		// This checks enabled, while GotoState checks activeInHierarchy.
		if (enabled)
		{
			StartCoroutine(TransitionToState(null));
		}
	}

	public override void Show()
	{
		base.Show();

		// Every state except the one about to be shown is hidden first, so only the target stays
		// visible. The override applies to one Show only and is then cleared.
		foreach (var state in states.Where(s => s != null && s != (overrideState ? overrideState : defaultState)))
		{
			state.Hide();
		}

		GotoState(overrideState ? overrideState : defaultState);
		overrideState = null;
	}

	public override void Hide()
	{
		foreach (var state in states)
		{
			if (state == null)
			{
				Debug.LogWarning("Null state in StateManager: " + name );
				continue;
			}
			state.Hide();
		}


		// With revertToDefault false, the next Show reopens the state that was active at hide
		// time.
		if (!revertToDefault && ActiveState != null)
		{
			overrideState = ActiveState;
		}

		// ActiveState is cleared without a transition or HideComplete.
		ActiveState = null;

		base.Hide();
	}
	#endregion
}
