using System.Collections;

/// <summary>
/// A UI state that animates its own way in and out; StateManager runs these coroutines when it
/// switches states.
/// </summary>
public interface IUIStateTransition
{
	IEnumerator TransitionIn(UIState lastState);

	IEnumerator TransitionOut(UIState nextState);
}
