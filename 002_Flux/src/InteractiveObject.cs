using UnityEngine;
using WellFired;

/// <summary>
/// Shows a prompt to players standing in range and drives a press, hold or tap interaction through
/// the Idle, Charging and Interacting states.
/// </summary>
public class InteractiveObject : MonoBehaviour
{
    /// <summary>
    /// Energy runs from 0 to MaxEnergy, and Progress divides by it to get 0 to 1.
    /// </summary>
    public const float MaxEnergy = 100.0f;									// Used for prompt progress bars

    public enum InteractionState                                            // State this object is in
    {
        Idle,
        Charging,
        Interacting
    }

    public enum InteractionType                                             // Type of interaction
    {
        Press,
        Hold,
        Tap,
    }

	public bool canInterrupt = true;										// Whether interactions can be interrupted by other actions (i.e. this should be false for things like dialog)
    public InteractionType interactionType = InteractionType.Press;			// Press, hold, etc.
    public InteractionAnimationType startInteractionAnimationType = InteractionAnimationType.None;			 // Animation triggered by starting the interaction
    public InteractionAnimationType triggeredInteractionAnimationType = InteractionAnimationType.None;       // Animation triggered by the actual interaction happening
    public InteractionAnimationType finishInteractionAnimationType = InteractionAnimationType.None;          // Animation triggered by completing the interaction
    public InteractionAnimationType chargingInteractionAnimationType = InteractionAnimationType.None;        // Charging animation (when set, the start animation is not triggered)
    public Vector3 offset = Vector3.zero;									// Offset from the object's transform in which we check for player presence
    public Vector3 forceMoveOffset = Vector3.zero;                          // Offset from the object's transform in which we warp player to if forced to move
    public Vector3 promptOffset = Vector3.zero;                             // Offset from the object's transform in which we spawn the interaction prompt
    public int forceDirection = 0;                                          // We should force player to look in a specific transform when starting the interaction (0 for no)
    public USSequencer sequence;                                            // What sequence we should play after start of interaction (has UI stuff, may have HUD cameras, etc.)
    public GameObject objectGlow;                                           // glow for the object that be on or off. if nothing set. no glow

    public int neededTaps = 5;												// How many taps for a complete reset (i.e. Back to ship power button)
    public float pickupMaxDistanceX = 1.0f;									// Max distance in which we allow the player to pick up
    public float pickupMaxDistanceZ = 0.5f;									// Max distance in which we allow the player to pick up
    public float holdTime = 1.0f;											// Length of hold time
    public float tapResetTime = 0.3f;										// How long we allow to pass before resetting back to idle when tap interacting

    protected GameObject interactingObject = null;							// What object is currently interacting
    protected HeroBrain interactingBrain = null;							// Brain of the interacting object
    protected float currentTime = 0.0f;										// Used to throttle update frequency
    protected float timeoutTime = 0.0f;										// How long this thing has been spinning its wheel waiting to find nearby players
    protected float currentEnergy = 0.0f;									// How much energy we've expended in our interaction
    protected float currentFadeTime = 0.0f;									// Used for fade-out time when tap interacting
    protected float punchScaleTime = 0.0f;									// Used to punch scale progress bars
    protected InteractionState currentState = InteractionState.Idle;		// What state this object is currently in
    protected string promptId = string.Empty;								// Prompt ID

    public event System.Action<GameObject> OnInteract;
    public event System.Action<GameObject> OnFinished;

    /// <summary>
    /// Only one object can interact at a time. While one is set, later callers get false until
    /// Finish clears it.
    /// </summary>
    public virtual bool StartInteract(HeroBrain brain)
    {
        if (interactingObject == null)
        {
            interactingObject = brain.gameObject;
            interactingBrain = brain;

            // When a charging animation is set, the start animation is skipped.
            if (startInteractionAnimationType != InteractionAnimationType.None &&
                chargingInteractionAnimationType == InteractionAnimationType.None)
            {
                brain.TriggerInteractionAnimation(this, startInteractionAnimationType);
            }

            // A tap interaction starts with one tap already counted, e.g. MaxEnergy / 5 = 20 with
            // the default neededTaps.
            currentEnergy = interactionType == InteractionType.Tap ? MaxEnergy / neededTaps : 0.0f;
            currentFadeTime = 0.0f;
            currentState = InteractionState.Charging;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only the object that started the interaction can trigger it.
    /// </summary>
    public virtual bool Interact(GameObject go)							// End of interaction, player has performed the action, etc. (i.e. Island teleport, turn around, speak, etc.)
    {
        if (interactingObject == go)
        {
            Debug.Log("TRIGGERED: " + name + " by \"" + go.name + "\"");
            if (!string.IsNullOrEmpty(promptId))
            {
                GameObject promptObject = SingletonResource<PromptManager>.Instance.GetPromptObject(promptId);
                if (promptObject != null)
                {
                    promptObject.SetActive(false);
                }
            }
            interactingBrain.NotifyInteraction(this);
            if (triggeredInteractionAnimationType != InteractionAnimationType.None)
            {
                interactingBrain.TriggerInteractionAnimation(this, triggeredInteractionAnimationType);
            }
            
            if (OnInteract != null) 
            {
            	OnInteract(go);
            }
            if (sequence != null)
            {
                // Every InteractiveTarget event in the sequence is pointed at the triggering
                // object before the sequence plays.
                PlayerTargetSequenceEvent[] events = sequence.GetComponentsInChildren<PlayerTargetSequenceEvent>();
                for (int i = 0; i < events.Length; i++)
                {
                    if (events[i].targetType == PlayerTargetSequenceEvent.TargetType.InteractiveTarget)
                    {
                        events[i].interactiveTarget = go;
                    }
                }
				// Stopping first makes the sequence restart from the beginning if it is still
				// running.
				sequence.Stop();
                sequence.Play();
            }
            // Update keeps this state until the sequence stops playing and then returns to Idle.
            currentState = InteractionState.Interacting;
            return true;
        }
	    return false;
    }

    /// <summary>
    /// Clears the interacting object so StartInteract accepts a new caller, and resets the prompt
    /// bar to empty.
    /// </summary>
    public virtual void Finish()
    {
        if (interactingObject != null)
        {
            if (finishInteractionAnimationType != InteractionAnimationType.None)
            {
                interactingBrain.TriggerInteractionAnimation(this, finishInteractionAnimationType);
            }
            if (OnFinished != null)
            {
                OnFinished(interactingObject);
            }
            currentEnergy = 0.0f;
            interactingObject = null;
            if (!string.IsNullOrEmpty(promptId))
            {
                SingletonResource<PromptManager>.Instance.SetPromptProgress(promptId, 0.0f);
            }
        }
    }

    public GameObject InteractingObject
    {
        get 
        { 
			return interactingObject; 
		}
    }
    
    public string PromptId
    {
        get
        {
            return promptId;
        }
    }
    
    public InteractionState CurrentState
    {
        get
        {
            return currentState;
        }
    }

    public float Progress
    {
        get
        {
            return currentEnergy / MaxEnergy;
        }
    }

    public virtual void Start()
    {
        AIBlackboard.Instance.AddInteractive(gameObject);
    }

    public virtual void OnDestroy()
    {
        AIBlackboard.Instance.RemoveInteractive(gameObject);
    }
    
    /// <summary>
    /// Checking Exists avoids going through Instance when no PromptManager is present, for example
    /// during teardown.
    /// </summary>
    public virtual void OnDisable()
    {
        if (!string.IsNullOrEmpty(promptId) && SingletonResource<PromptManager>.Exists)
        {
            SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
            promptId = string.Empty;
        }
    }

    /// <summary>
    /// The range check and prompt handling run at most every 0.1 s of scaled time. The charging
    /// logic below runs every frame.
    /// </summary>
    public virtual void Update()
    {
        currentTime += Time.deltaTime;
        punchScaleTime += Time.unscaledDeltaTime;
        if (currentTime >= 0.1f)
        {
            currentTime = 0.0f;
            Transform pickupTargetPlayer = null;
            HeroBrain pickupHeroBrain = null;
            bool inRange = false;
            // When several players are in range, the last one in the list owns the prompt.
            for (int i = 0; i < AIBlackboard.Instance.Players.Count; i++)
            {
                Transform player = AIBlackboard.Instance.Players[i].transform;
                // If player is standing in pickup box start pickup routine
                if (Mathf.Abs(player.position.x - (transform.position.x + offset.x)) <= pickupMaxDistanceX)
                {
                    if (Mathf.Abs(player.position.z - (transform.position.z + offset.z)) <= pickupMaxDistanceZ)
                    {
                        inRange = true;
                        pickupTargetPlayer = player;
                        HeroBrain heroBrain = player.GetComponent<HeroBrain>();
                        if (heroBrain != null)
                        {
                            // The 0.1 s block matches the check interval, so it is renewed for as
                            // long as the player stays in range.
                            heroBrain.SetPickupBlockTime(0.1f);                         // Flash pickup prompt everytime they walk in front of it as to not allow other pickups during this time
                            pickupHeroBrain = heroBrain;
                        }
                    }
                }
            }
            // If we're actively being interacted with, don't end till user releases, no need for location check
            if (interactionType == InteractionType.Press && interactingObject != null)
            {
                // A press interaction that is in progress hides the prompt whatever the player's
                // position.
                inRange = false;
            }
			else if (interactionType == InteractionType.Hold || interactionType == InteractionType.Tap) 
			{
				// A full bar hides the prompt until Attack1 is released, which empties the bar so
				// the prompt can show again.
				if (currentEnergy >= MaxEnergy)
				{
					inRange = false;

					// Reset to zero if we've finished interaction and button is no longer held
					if (pickupHeroBrain != null && !pickupHeroBrain.characterInput.Sensor.GetActionActive(InputManager.ActionType.Attack1))
					{
						currentEnergy = 0.0f;
					}
				}
			}

            if (inRange)
            {
                // A prompt is created only when there is no current prompt and an in-range hero
                // with a sensor. Otherwise the existing prompt is moved and shown.
                if (string.IsNullOrEmpty(promptId) && pickupHeroBrain != null && pickupHeroBrain.characterInput.Sensor != null)     
                {
                    Vector3 screenPos = transform.position + promptOffset;
                    ShowPrompt(screenPos, pickupHeroBrain.characterInput.Sensor, pickupTargetPlayer);
                }
                else
                {
                    Vector3 screenPos = transform.position + promptOffset;
                    SingletonResource<PromptManager>.Instance.SetPromptPosition(promptId, screenPos);
                    GameObject promptObject = SingletonResource<PromptManager>.Instance.GetPromptObject(promptId);
                    if (promptObject != null)
                    {
                        promptObject.SetActive(true);
                    }
                }
				if (objectGlow != null)
				{
					objectGlow.SetActive(true);
				}
                // If tap interactable punch scale prompt
                if (interactionType == InteractionType.Tap)
                {
                    // The punch runs on unscaled time, so it keeps pulsing every 0.5 s while game
                    // time is slowed or paused.
                    if (punchScaleTime >= 0.5f)
                    {
                        punchScaleTime = 0.0f;
                        GameObject promptObject = SingletonResource<PromptManager>.Instance.GetPromptObject(promptId);
                        iTween.PunchScale(promptObject, Vector3.one * 0.25f, 0.2f);
                    }
                }
            }
            else if (!inRange)
            {
                if (!string.IsNullOrEmpty(promptId))
                {
                    SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
                    promptId = string.Empty;
                }
				if (objectGlow != null)
				{
					objectGlow.SetActive(false);
				}
            }
        }

        if (interactingObject != null)
        {
            if (currentState == InteractionState.Charging)
            {
                if (interactionType == InteractionType.Press)
                {
                    if (interactingBrain.characterInput.Sensor.GetActionActive(InputManager.ActionType.Attack1))
                    {
                        Interact(interactingObject);
                    }
                }
                else if (interactionType == InteractionType.Hold)
                {
                    if (interactingBrain.characterInput.Sensor.GetActionActive(InputManager.ActionType.Attack1))
                    {
                        // The fill is frame-rate independent. With holdTime 1.0 the bar fills in
                        // one second, and with 2.0 it fills in two.
                        currentEnergy += TimeUtils.GetDeltaTime(TimeScaleType.Global) * MaxEnergy / holdTime;
                    }
                    else
                    {
                        // Releasing the button part-way empties the bar and cancels the
                        // interaction.
                        currentEnergy = 0;
                        interactingBrain.NotifyCancelInteraction(this);
                        currentState = InteractionState.Idle;
                    }
                    if (currentEnergy >= MaxEnergy)
                    {
                        Interact(interactingObject);
                    }
                    else
                    {
                        // The prompt bar shows energy as a 0 to 1 fraction.
                        SingletonResource<PromptManager>.Instance.SetPromptProgress(promptId, currentEnergy / MaxEnergy);
                    }
                }
                else if (interactionType == InteractionType.Tap)
                {
                    // Only the frame the press starts counts, so holding the button adds just one
                    // tap.
                    if (interactingBrain.characterInput.Sensor.GetActionThisFrame(InputManager.ActionType.Attack1))
                    {
                        // Each tap adds MaxEnergy / neededTaps, e.g. 20 per tap for 5 taps.
                        currentEnergy += MaxEnergy / neededTaps;
                        currentFadeTime = 0.0f;
                    }
                    if (currentEnergy >= MaxEnergy)
                    {
                        Interact(interactingObject);
                    }
                    else if (currentEnergy > 0.0f)
                    {
                        currentFadeTime += TimeUtils.GetDeltaTime(TimeScaleType.Global);
                        // If no tap arrives within tapResetTime, the progress is lost and the
                        // interaction is cancelled.
                        if (currentFadeTime >= tapResetTime)
                        {
                            currentEnergy = 0.0f;
                            interactingBrain.NotifyCancelInteraction(this);
                            currentState = InteractionState.Idle;                       
                        }
                    }
                }
            }
            else if (currentState == InteractionState.Interacting)
            {
                // Unlock the interaction once the sequence is over
                if (sequence == null || sequence.IsPlaying == false)
                {
                    currentState = InteractionState.Idle;
                }
            }
        }

    }

    protected virtual void ShowPrompt(Vector3 pos, InputSensor sensor, Transform player)
    {
        if (interactionType == InteractionType.Press)
        {
            promptId = SingletonResource<PromptManager>.Instance.CreatePrompt(InputManager.ActionType.Attack1, sensor, pos, -1.0f, null);

        }
        else if (interactionType == InteractionType.Hold)
        {
            // A hold uses a progress-bar prompt for Attack1 that starts empty.
            promptId = SingletonResource<PromptManager>.Instance.CreatePrompt(new InputManager.ActionType[] { InputManager.ActionType.Attack1 }, new bool[1], ActionPromptType.Progress, sensor, pos, -1.0f, null);
            SingletonResource<PromptManager>.Instance.SetPromptProgress(promptId, 0.0f);
        }
        else if (interactionType == InteractionType.Tap)
        {
            promptId = SingletonResource<PromptManager>.Instance.CreatePrompt(InputManager.ActionType.Attack1, sensor, pos, -1.0f, null);
            GameObject promptObject = SingletonResource<PromptManager>.Instance.GetPromptObject(promptId);
            // The SineBob is removed from tap prompts, which pulse through the punch scale in
            // Update instead.
            Component sineBob = promptObject.GetComponentInChildren<SineBob>();
            if (sineBob != null)
            {
                Destroy(sineBob);
            }
        }
    }
    
    private void OnDrawGizmosSelected() 
 	{
 	    Gizmos.color = Color.white;
 		// This shows the player check area, the force-move point and the prompt position in the
 		// editor.
 		Gizmos.DrawWireCube(transform.position + offset, new Vector3(pickupMaxDistanceX, 1.0f, pickupMaxDistanceZ));
        Gizmos.DrawWireSphere(transform.position + forceMoveOffset, 0.5f);
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position + promptOffset, 0.4f);
 	} 
}
