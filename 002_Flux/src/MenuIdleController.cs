using UnityEngine;

public class MenuIdleController : MonoBehaviour 
{
    public StateManager stateManager;
    public UIState targetState;

    public float TimeToTransition = 60.0f;
    float _currentTime = 0;

    public void OnEnable()
    {
        _currentTime = 0;

        MenuMusicManager mmm = SingletonResource<MenuMusicManager>.Instance;
    }


    public void OnDisable()
    {
        _currentTime = 0;
    }

    void Update()
    {
        // No button pressing while in transition
        if( stateManager.IsTransitioning == true)
            return;

        // If we have no input, start counting
        if (Input.anyKey != true)
        {
            _currentTime += Time.deltaTime;
        }
        // Otherwise reset counter
        else
        {
            _currentTime = 0;
        }

        
        // Go to idle state if we've past the time
        if (_currentTime >= TimeToTransition)
        {
            // Make sure no leftover gamepads are active
            SingletonResource<InputManager>.Instance.ClearGamepads();

            GotoIdleState();
        }
    }

    [ContextMenu("Test Idle State")]
    public void GotoIdleState()
    {
        if (stateManager != null && targetState != null)
        {
            stateManager.GotoState(targetState);
        }
    }

}
