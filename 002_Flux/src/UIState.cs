using UnityEngine;

public abstract class UIState : MonoBehaviour
{
	#region Public Vars
	public StateManager parent;

	/// <summary>
	/// if the state has a transition in, we will automaticly play that
	/// </summary>
	public UIStateTransition transitionIn;

	/// <summary>
	/// if the state has a transition out, we will automaticly play that
	/// </summary>
	public UIStateTransition transitionOut;
	#endregion

	#region Protected Vars
	[SerializeField]
	private string _id;
	#endregion

	#region Public Properties
	/// <summary>
	/// The id of the state, used for GotoState. if no id is set, the gameObject's name is used instead
	/// </summary>
	public string ID
	{
		get { return _id; }
	}

	/// <summary>
	/// True if the state is currently active
	/// </summary>
	public bool IsShowing { get; private set; }

	/// <summary>
	/// Set by TryInitialize so that Initialize runs only once.
	/// </summary>
	protected bool Initialized { get; private set; }
	#endregion

	#region Delegates

	public delegate void StateChangedDelegate();

	public event StateChangedDelegate OnStateActivated;
	public event StateChangedDelegate OnStateDisabled;

	#endregion

	public void TryInitialize ()
	{
		if ( ! Initialized )
		{
			Initialize();
			Initialized = true;
		}
	}

	#region Public Methods
	/// <summary>
	/// The state is being shown
	/// </summary>
	public virtual void Show ()
	{}

	/// <summary>
	/// To be called when the show transition has been completed
	/// </summary>
	public virtual void ShowComplete()
	{
		// The guard makes repeated calls raise OnStateActivated only once per show.
		if (!IsShowing)
		{
			IsShowing = true;
			if (OnStateActivated != null)
			{
				OnStateActivated();
			}
		}
	}


	/// <summary>
	/// The state is being hidden
	/// </summary>
	public virtual void Hide ()
	{}


	public virtual void HideComplete()
	{
		// The matching guard raises OnStateDisabled only once per hide.
		if ( IsShowing )
		{
			IsShowing = false;

			if ( OnStateDisabled != null )
			{
				OnStateDisabled();
			}
		}
	}


	/// <summary>
	/// Toggles this state either active or not
	/// </summary>
	public void Toggle ()
	{
		// Decides on the GameObject's active flag and this component's enabled flag, not on IsShowing.
		if ( gameObject.activeSelf && enabled )
		{
			Hide();
		}
		else
		{
			Show();
		}
	}

	/// <summary>
	/// Sets this state either active or not
	/// </summary>
	/// <param name="tf">if true, the state is shown, if false, the state is hidden</param>
	public void SetShowing ( bool tf )
	{
		if ( tf )
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	public virtual void OnPreTransition( bool isIn, UIState targetState )
	{}


	public virtual void Initialize ()
	{}

	public virtual bool CanShow()
	{
		return true;
	}

	public virtual void ShowTransition()
	{ }

	public virtual void OnShowTransitionComplete()
	{ }
	#endregion
}
