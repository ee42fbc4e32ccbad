/*
 * Base for components that play a state's enter and exit animations as coroutines StateManager
 * waits on.
 */
using System.Collections;
using UnityEngine;

public abstract class UIStateTransition : MonoBehaviour, IUIStateTransition
{
    public bool IsTransitioning { get; protected set; }

    public abstract IEnumerator TransitionIn(UIState lastState);
    public abstract IEnumerator TransitionOut(UIState nextState);
}
