/*
 * Creates, tracks, moves and removes on-screen prompt objects, each known to callers only by a
 * GUID string the create methods return. Every create method builds a Prompt record (object, id,
 * lifetime, follow target, offsets, pooled flag), takes its object from a prefab by Instantiate or
 * from the "Prompts" pool, and adds it to the shared list. The Set, Get, Has and Destroy methods
 * look records up by that id. Update advances each record's timer, moves followers and removes
 * expired or vanished entries. Static helpers turn an input action plus sensor into the sprite
 * name of the bound button, axis, key or mouse button, going through Rewired or the sensor's own
 * mappings, with a per-key cache of key sprite names.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using PathologicalGames;

public class PromptManager : SingletonResource<PromptManager> {
	/// <summary>
	/// Sprite name returned by GetButtonPromptId and GenerateGamepadButtonPromptId when no branch
	/// produces a more specific icon, e.g. a keyboard key with no entry in GenerateKeyPromptId.
	/// </summary>
	public static readonly string UnknownPromptName = "Keyboard_White_Question";

	/// <summary>
	/// Prefabs picked by the create methods according to the prompt kind; IsPooled compares the
	/// chosen prefab by reference against chargeUpPrompt, dangerPrompt, dangerNoShadowPrompt and
	/// captionPrompt to decide between pool Spawn and Instantiate.
	/// </summary>
	public GameObject textPromptPrefab;
	public GameObject imagePromptPrefab;
	public GameObject comboButtonPromptPrefab;
	public GameObject sequenceButtonPrompt;
	public GameObject headHoverPromptPrefab;
	public GameObject spawnPromptPrefab;
	public GameObject arrowPromptPrefab;
	public GameObject ballistaPrefab;
	public GameObject inspirationPrefab;
	public GameObject inspiredPrefab;
	public GameObject radialProgressPrefab;
	public GameObject noticePrompt;
	public GameObject dangerPrompt;
	public GameObject dangerNoShadowPrompt;
	public GameObject checkpointPrompt;
	public GameObject captionPrompt;
	public GameObject wolfPrompt;
	public GameObject chargeUpPrompt;

	/// <summary>
	/// Every prompt created and not yet destroyed or expired; all id lookups scan it linearly, and
	/// only DestroyPrompt and Update remove entries.
	/// </summary>
	private List<Prompt> prompts = new List<Prompt>();

	/// <summary>
	/// Static cache of key sprite names indexed by the integer value of a KeyCode, shared by all
	/// callers of GetButtonPromptId; a null slot means not yet computed, and keys
	/// GenerateKeyPromptId has no name for stay null and are recomputed on each call.
	/// </summary>
	private static string[] keyCodeCache = new string[512];
	
	
	public PromptManager() {
	}

	/// <summary>
	/// Plain text prompt; a negative lifetime means it lives until DestroyPrompt, and a null
	/// followObj leaves it where spawned. Text and colour go through a PromptController when the
	/// prefab has one, otherwise straight to tk2dTextMesh components.
	/// </summary>
	public string CreatePrompt(string label, Vector3 pos, Color color, float lifetime = -1.0f, Transform followObj = null) {
		Prompt prompt = new Prompt();
		prompt.obj = (GameObject)Instantiate(textPromptPrefab, pos, Quaternion.identity);
		prompt.id = System.Guid.NewGuid().ToString();
		// Lifetime is compared against time accumulated in Update, so lifetime 2 removes the
		// prompt on the first frame its timer reaches 2, and lifetime 0 removes it on the next
		// Update.
		prompt.timedDestroy = (lifetime >= 0.0f);
		prompt.lifetime = lifetime;
		prompt.followObj = followObj;
		
		// check for a new prompt controller
		PromptController promptController = prompt.obj.GetComponent<PromptController>();
		if (promptController != null) {
			promptController.SetText(label);
			promptController.SetColor(color);
		}
		else {
			// check for all text meshes (works for a prompt which is a set of disabled text meshes and single text meshes with color blending enabled)
			tk2dTextMesh[] textMeshes = prompt.obj.GetComponentsInChildren<tk2dTextMesh>();
			if (textMeshes == null) {
				Debug.LogError("Prompt object missing a tk2dTextMesh component");
			}
			else {
				// Every text mesh under the object gets the label, so prefabs built from several
				// meshes show the same text in each.
				for (int i=0; i<textMeshes.Length; i++) {
					textMeshes[i].text = label;
				}
			}
			
			// Colour is applied only to a tk2dTextMesh on the root object, not to the child meshes
			// that received the text above.
			tk2dTextMesh textMesh = prompt.obj.GetComponent<tk2dTextMesh>();
			if (textMesh == null) {
				Debug.LogError("Prompt object missing a tk2dTextMesh component");
			}
			else {
				textMesh.color = color;
			}
		}
		
		prompts.Add(prompt);
		
		return prompt.id;
	}

	/// <summary>
	/// Single-action overload; new bool[1] holds false, so the icon comes from the sensor's binding
	/// rather than a generic action sprite.
	/// </summary>
	public string CreatePrompt(InputManager.ActionType actionType, InputSensor sensor, Vector3 pos, float lifetime = -1.0f, Transform followObj = null) {
		return CreatePrompt(new InputManager.ActionType[] {actionType}, new bool[1], ActionPromptType.Single, sensor, pos, lifetime, followObj);
	}

	/// <summary>
	/// Same as the overload above but always uses sensor 0 from the InputManager singleton.
	/// </summary>
	public string CreatePrompt(InputManager.ActionType actionType, Vector3 pos, float lifetime = -1.0f, Transform followObj = null) {
		return CreatePrompt(new InputManager.ActionType[] {actionType}, new bool[1], ActionPromptType.Single, SingletonResource<InputManager>.Instance.GetSensor(0), pos, lifetime, followObj);
	}

	/// <summary>
	/// Single action shown with the radial progress prefab; fill it later with SetPromptProgress
	/// using the returned id.
	/// </summary>
	public string CreateProgressPrompt(InputManager.ActionType actionType, InputSensor sensor, Vector3 pos, float lifetime = -1.0f, Transform followObj = null) {
		return CreatePrompt(new InputManager.ActionType[] {actionType}, new bool[1], ActionPromptType.Progress, sensor, pos, lifetime, followObj);
	}
	
	/// <summary>
	/// forceActionPrompts runs parallel to actions: true shows the generic "Action_&lt;name&gt;"
	/// sprite, false the sprite for whatever is bound on the sensor. Combo and Sequence read
	/// entries 0 and 1, so both arrays need at least two entries; Progress walks every action and
	/// indexes forceActionPrompts with the same index, so it must be at least as long as actions.
	/// </summary>
	public string CreatePrompt(InputManager.ActionType[] actions, bool[] forceActionPrompts, ActionPromptType promptType, InputSensor sensor, Vector3 pos, float lifetime = -1.0f, Transform followObj = null) {
		GameObject prefab = null;
		if (promptType == ActionPromptType.Single) {
			prefab = imagePromptPrefab;
		}
		else if (promptType == ActionPromptType.Combo) {
			prefab = comboButtonPromptPrefab;
		}
		else if (promptType == ActionPromptType.Sequence) {
			prefab = sequenceButtonPrompt;
		}
		else if (promptType == ActionPromptType.Progress) {
			prefab = radialProgressPrefab;
		}
		else if (promptType == ActionPromptType.Wolf) {
			prefab = wolfPrompt;
		}
		
		// A prompt type with no case above, or an unassigned prefab, spawns nothing and tracks
		// nothing; callers get string.Empty instead of an id.
		if (prefab == null) {
			return string.Empty;
		}
		
		Prompt prompt = new Prompt();
		prompt.obj = (GameObject)Instantiate(prefab, pos, Quaternion.identity);
		prompt.id = System.Guid.NewGuid().ToString();
		prompt.timedDestroy = (lifetime >= 0.0f);
		prompt.lifetime = lifetime;
		prompt.followObj = followObj;
		
		// create prompt sprites
		if (promptType == ActionPromptType.Single) {
			// check for a new prompt controller
			PromptController promptController = prompt.obj.GetComponent<PromptController>();
			if (promptController != null) {
				// Generic sprite name is "Action_" plus the enum name, with Attack1 renamed, e.g.
				// Jump gives "Action_Jump" and Attack1 gives "Action_Attack".
				if (forceActionPrompts[0]) {
					// force a generic action prompt
					string genericPromptId = actions[0].ToString();
					if (actions[0] == InputManager.ActionType.Attack1) {
						genericPromptId = "Attack";
					}
					promptController.SetSprite(0, "Action_" + genericPromptId);
				}
				else {
					// display relevant button action prompt
					promptController.SetSprite(0, GetButtonPromptId(actions[0], sensor));
				}
			}
			else {
				// Fallback for prefabs without a PromptController: sets the first tk2dSprite found
				// in the hierarchy by sprite name, and ignores the force flag.
				tk2dSprite sprite = prompt.obj.GetComponentInChildren<tk2dSprite>();
				if (sprite == null) {
					Debug.LogError("Prompt object missing a tk2dSprite component");
				}
				else {
					sprite.spriteId = sprite.GetSpriteIdByName(GetButtonPromptId(actions[0], sensor));
				}
			}
		}
		else if (promptType == ActionPromptType.Sequence || promptType == ActionPromptType.Combo) {
			PromptController promptController = prompt.obj.GetComponent<PromptController>();
			if (promptController != null) {
				if (forceActionPrompts[0]) {
					string genericPromptId = actions[0].ToString();
					if (actions[0] == InputManager.ActionType.Attack1) {
						genericPromptId = "Attack";
					}
					promptController.SetSprite(0, "Action_"+genericPromptId);
				}
				else {
					promptController.SetSprite(0, GetButtonPromptId(actions[0], sensor));
				}
				
				// Second slot of a two-button prompt follows the same generic-or-bound rule as
				// slot 0.
				if (forceActionPrompts[1]) {
					string genericPromptId = actions[1].ToString();
					if (actions[1] == InputManager.ActionType.Attack1) {
						genericPromptId = "Attack";
					}
					promptController.SetSprite(1, "Action_"+genericPromptId);
				}
				else {
					promptController.SetSprite(1, GetButtonPromptId(actions[1], sensor));
				}
			}
		}
		else if (promptType == ActionPromptType.Progress) {
			PromptController promptController = prompt.obj.GetComponent<PromptController>();
			if (promptController != null) {
				// Each action goes to the sprite slot with the same index; without a
				// PromptController no sprites are set for this type.
				for (int i=0; i<actions.Length; i++) {
					if (forceActionPrompts[i]) {
						string genericPromptId = actions[i].ToString();
						if (actions[i] == InputManager.ActionType.Attack1) {
							genericPromptId = "Attack";
						}
						promptController.SetSprite(i, "Action_"+genericPromptId);
					}
					else {
						promptController.SetSprite(i, GetButtonPromptId(actions[i], sensor));
					}
				}
			}
		}
		else if (promptType == ActionPromptType.Wolf) {
			// Wolf prompts receive only the sensor; the actions and force flags are not used for
			// this type.
			WolfCallPromptController wolfPromptController = prompt.obj.GetComponent<WolfCallPromptController>();
			if (wolfPromptController != null) {
				wolfPromptController.SetSprite(sensor);
			}
		}
		
		prompts.Add(prompt);

		return prompt.id;
	}
	
	/// <summary>
	/// Resolves the head anchor from HeroBrain first, then EnemyBrain. The prompt spawns at anchor
	/// plus offset and is then re-placed there every Update, because offset is stored as the world
	/// follow offset.
	/// </summary>
	public string CreateHeadHoverPrompt(GameObject character, string message, Color color, Vector3 offset=default(Vector3), float lifetime = -1.0f) {
		Transform charTransform = null;
		HeroBrain heroBrain = character.GetComponent<HeroBrain>();
		if (heroBrain != null) {
			charTransform = heroBrain.headHoverRoot;
		}
		else {
			EnemyBrain enemyBrain = character.GetComponent<EnemyBrain>();
			if (enemyBrain != null) {
				charTransform = enemyBrain.headHoverRoot;
			}
		}
		// A character with neither brain, or with an unset root, gets no prompt; the error is
		// logged and string.Empty is returned.
		if (charTransform == null) {
			Debug.LogError("Could not find head hover root in \"" + character.name + "\"");
			return string.Empty;
		}
		
		Prompt prompt = new Prompt();
		prompt.obj = (GameObject)Instantiate(headHoverPromptPrefab, charTransform.position + offset, Quaternion.identity);
		prompt.id = System.Guid.NewGuid().ToString();
		prompt.timedDestroy = (lifetime >= 0.0f);
		prompt.lifetime = lifetime;
		prompt.followObj = charTransform;
		prompt.followWorldOffset = offset;
		
		// check for a new prompt controller
		PromptController promptController = prompt.obj.GetComponent<PromptController>();
		if (promptController != null) {
			promptController.SetText(message);
			promptController.SetColor(color);
		}
		else {
			// check of all text meshes
			tk2dTextMesh[] textMeshes = prompt.obj.GetComponentsInChildren<tk2dTextMesh>();
			// The tint in this fallback also covers every child tk2dSprite, so icons in the hover
			// prefab match the text colour.
			if (textMeshes == null || textMeshes.Length == 0) {
				Debug.LogError("Prompt object missing a tk2dTextMesh component");
			}
			else {
				for (int i=0; i<textMeshes.Length; i++) {
					textMeshes[i].text = message;
				}
			}
			
			tk2dTextMesh textMesh = prompt.obj.GetComponent<tk2dTextMesh>();
			if (textMesh != null) {
				textMesh.color = color;
			}
			
			tk2dSprite[] spriteMeshes = prompt.obj.GetComponentsInChildren<tk2dSprite>();
			for (int i=0; i<spriteMeshes.Length; i++) {
				spriteMeshes[i].color = color;
			}
		}
		
		prompts.Add(prompt);
		
		return prompt.id;
	}
	
	/// <summary>
	/// Same anchor lookup as the text overload, then hands off to the shared static-prompt builder.
	/// </summary>
	public string CreateHeadHoverPrompt(GameObject character, StaticPromptType promptType, Vector3 offset=default(Vector3), float lifetime = -1.0f) {
		Transform charTransform = null;
		HeroBrain heroBrain = character.GetComponent<HeroBrain>();
		if (heroBrain != null) {
			charTransform = heroBrain.headHoverRoot;
		}
		else {
			EnemyBrain enemyBrain = character.GetComponent<EnemyBrain>();
			if (enemyBrain != null) {
				charTransform = enemyBrain.headHoverRoot;
			}
		}
		if (charTransform == null) {
			Debug.LogError("Could not find head hover root in \"" + character.name + "\"");
			return string.Empty;
		}

		return _CreateHeadHoverPrompt(charTransform, promptType, offset, lifetime);
	}
	/// <summary>
	/// Skips the GameObject lookup and passes the brain's root as is, so no missing-anchor check
	/// happens here.
	/// </summary>
	public string CreateHeadHoverPrompt(EnemyBrain enemyBrain, StaticPromptType promptType, Vector3 offset=default(Vector3), float lifetime = -1.0f) {
		return _CreateHeadHoverPrompt(enemyBrain.headHoverRoot, promptType, offset, lifetime);
	}
	public string CreateHeadHoverPrompt(HeroBrain heroBrain, StaticPromptType promptType, Vector3 offset=default(Vector3), float lifetime = -1.0f) {
		return _CreateHeadHoverPrompt(heroBrain.headHoverRoot, promptType, offset, lifetime);
	}

	/// <summary>
	/// Shared builder for icon prompts that hover over a character; the prefab comes only from the
	/// prompt type, and the prompt tracks followObj plus offset every frame.
	/// </summary>
	private string _CreateHeadHoverPrompt(Transform followObj, StaticPromptType promptType, Vector3 offset=default(Vector3), float lifetime = -1.0f) {

		// static prompts exclusive to prompt manager
		Prompt prompt = new Prompt();
		prompt.isPooled = false;

		// prefab determined by static prompt type
		GameObject prompt_prefab = null;
		// Types without a case leave prompt_prefab null; ChargeUp picks chargeUpPrompt, which
		// IsPooled lists, so it is taken from the pool.
		switch(promptType) {
		case StaticPromptType.Arrow: 	prompt_prefab = arrowPromptPrefab; 	break;
		case StaticPromptType.Ballista: prompt_prefab = ballistaPrefab; 	break;
		case StaticPromptType.Inspiration: prompt_prefab = inspirationPrefab; break;
		case StaticPromptType.Spawn: 	prompt_prefab = spawnPromptPrefab; 	break;
		case StaticPromptType.Inspired: prompt_prefab = inspiredPrefab; 	break;
		case StaticPromptType.Checkpoint: prompt_prefab = checkpointPrompt; break;
		case StaticPromptType.Notice: prompt_prefab = noticePrompt; break;
		case StaticPromptType.ChargeUp: prompt_prefab = chargeUpPrompt; break;
		}
		
		// isPooled tells DestroyPrompt and Update whether to despawn the object into the "Prompts"
		// pool or Destroy it.
		if (IsPooled(prompt_prefab)){
			prompt.obj = PoolManager.Pools["Prompts"].Spawn(prompt_prefab, followObj.position+offset, Quaternion.identity).gameObject;
			prompt.isPooled = true;
		}
		else{
			prompt.obj = (GameObject)Instantiate(prompt_prefab, followObj.position+offset, Quaternion.identity);
		}


		prompt.id = System.Guid.NewGuid().ToString();
		prompt.timedDestroy = (lifetime >= 0.0f);
		prompt.lifetime = lifetime;
		prompt.followObj = followObj;
		prompt.followWorldOffset = offset;
		
		prompts.Add(prompt);
		
		return prompt.id;
	}

	/// <summary>
	/// Caption overloads taking a brain go straight to its head root with no null check; the
	/// GameObject overload below does the lookup and logs when no root exists.
	/// </summary>
	public string CreateCaptionPrompt(HeroBrain heroBrain, string text, Vector3 offset=default(Vector3), float lifetime = -1.0f, string phraseId="") {
		return CreateCaptionPrompt(heroBrain.headHoverRoot, text, offset, lifetime, phraseId);
	}
	public string CreateCaptionPrompt(EnemyBrain enemyBrain, string text, Vector3 offset=default(Vector3), float lifetime = -1.0f, string phraseId="") {
		return CreateCaptionPrompt(enemyBrain.headHoverRoot, text, offset, lifetime, phraseId);
	}
	public string CreateCaptionPrompt(GameObject character, string text, Vector3 offset=default(Vector3), float lifetime = -1.0f, string phraseId="") {
		Transform charTransform = null;
		HeroBrain heroBrain = character.GetComponent<HeroBrain>();
		if (heroBrain != null) {
			charTransform = heroBrain.headHoverRoot;
		}
		else {
			EnemyBrain enemyBrain = character.GetComponent<EnemyBrain>();
			if (enemyBrain != null) {
				charTransform = enemyBrain.headHoverRoot;
			}
		}
		if (charTransform == null) {
			Debug.LogError("Could not find head hover root in \"" + character.name + "\"");
			return string.Empty;
		}
		
		return CreateCaptionPrompt(charTransform, text, offset, lifetime, phraseId);
	}

	
	/// <summary>
	/// Captions always come from the "Prompts" pool and are marked pooled. The text and phraseId
	/// are passed to a SpeechCaptionPrompt when the object has one, and phraseId is also kept on
	/// the record.
	/// </summary>
	private string CreateCaptionPrompt(Transform followObj, string text, Vector3 offset=default(Vector3), float lifetime = -1.0f, string phraseId="") {
		Prompt prompt = new Prompt();
		prompt.obj = PoolManager.Pools["Prompts"].Spawn(captionPrompt, followObj.position+offset, Quaternion.identity).gameObject;
		prompt.id = System.Guid.NewGuid().ToString();
		prompt.timedDestroy = (lifetime >= 0.0f);
		prompt.lifetime = lifetime;
		prompt.followObj = followObj;
		prompt.followWorldOffset = offset;
		prompt.isPooled = true;
		prompt.phraseId = phraseId;

		SpeechCaptionPrompt promptController = prompt.obj.GetComponent<SpeechCaptionPrompt>();
		if (promptController != null) {
			promptController.SpeechText = text;
			promptController.phraseId = phraseId;
		}
		
		prompts.Add(prompt);
		
		return prompt.id;
	}

	/// <summary>
	/// Looks the dialog up by name first; an unknown name logs an error and returns string.Empty.
	/// </summary>
	public string CreateDialogCaptionPrompt(GameObject character, string dialogName, Vector3 offset=default(Vector3)) {
		DialogDefinition dialogDef = DialogSystem.Instance.FindDialog(dialogName);
		if (dialogDef == null) {
			Debug.LogError("Could not find dialog \"" + dialogName + "\"");
			return string.Empty;
		}
		return CreateDialogCaptionPrompt(character, dialogDef, offset);
	}
	public string CreateDialogCaptionPrompt(GameObject character, DialogDefinition dialogDef, Vector3 offset=default(Vector3)) {
		// Only dialogs with exactly one line can become a caption; any other count logs the count
		// and returns string.Empty.
		if (dialogDef.lines.Count == 1) {
			HeroBrain heroBrain = character.GetComponent<HeroBrain>();
			// A character without a HeroBrain picks the line for PlayerCharacter.None. The line's
			// autoSkipDelay becomes the caption lifetime, so a negative delay keeps the caption
			// until DestroyPrompt.
			DialogDefinition.DialogTargetLine targetLine = dialogDef.lines[0].GetTargetLine(heroBrain == null ? PlayerCharacter.None : heroBrain.playerCharacterType);
			return CreateCaptionPrompt(character, targetLine.text, offset, targetLine.autoSkipDelay, string.Empty);
		}
		else {
			Debug.LogError("Dialog captions can only use dialogs with 1 line; dialog " + dialogDef.name + " has " + dialogDef.lines.Count);
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Icon prompt at a fixed position with no follow target, so it stays put unless
	/// SetPromptPosition or SetPromptFollowObject is called with its id.
	/// </summary>
	public string CreateStaticPrompt(StaticPromptType promptType, Vector3 pos, float lifetime = -1.0f) {
		Prompt prompt = new Prompt();
		prompt.isPooled = false;

		// prefab determined by static prompt type
		GameObject prompt_prefab = null;
		// Same type-to-prefab table as the head-hover builder; only ChargeUp maps to a pooled
		// prefab here.
		switch(promptType) {
		case StaticPromptType.Arrow: 	prompt_prefab = arrowPromptPrefab; 	break;
		case StaticPromptType.Ballista: prompt_prefab = ballistaPrefab; 	break;
		case StaticPromptType.Inspiration: prompt_prefab = inspirationPrefab; break;
		case StaticPromptType.Spawn: 	prompt_prefab = spawnPromptPrefab; 	break;
		case StaticPromptType.Inspired: prompt_prefab = inspiredPrefab; 	break;
		case StaticPromptType.Checkpoint: prompt_prefab = checkpointPrompt; break;
		case StaticPromptType.Notice: prompt_prefab = noticePrompt; break;
		case StaticPromptType.ChargeUp: prompt_prefab = chargeUpPrompt; break;
		}

		if (IsPooled(prompt_prefab)){
			prompt.obj = PoolManager.Pools["Prompts"].Spawn(prompt_prefab, pos, Quaternion.identity).gameObject;
			prompt.isPooled = true;
		}
		else{
			prompt.obj = (GameObject)Instantiate(prompt_prefab, pos, Quaternion.identity);
		}

		
		prompt.id = System.Guid.NewGuid().ToString();
		prompt.timedDestroy = (lifetime >= 0.0f);
		prompt.lifetime = lifetime;
		
		prompts.Add(prompt);
		
		return prompt.id;
	}

	// off-screen prompts

	public string CreateDangerPrompt(Transform target, Transform player, float lifetime = -1.0f, bool hasShadow = true) {
		// Spawned at the target's current position with no follow target, so Update never moves
		// it; the target and player transforms are handed to its DangerPrompt component instead.
		Prompt prompt = new Prompt();
		prompt.isPooled = false;

		// hasShadow only chooses between the two danger prefabs; both are in IsPooled's list, so
		// either one comes from the pool.
		GameObject danger_prefab = (hasShadow ? this.dangerPrompt : dangerNoShadowPrompt);
		
		if (IsPooled(danger_prefab)){
			prompt.obj = PoolManager.Pools["Prompts"].Spawn(danger_prefab, target.position, Quaternion.identity).gameObject;
			prompt.isPooled = true;
		}
		else{
			prompt.obj = (GameObject)Instantiate(danger_prefab, target.position, Quaternion.identity);
		}
		
		prompt.id = System.Guid.NewGuid().ToString();
		prompt.timedDestroy = (lifetime >= 0.0f);
		prompt.lifetime = lifetime;
		prompt.followObj = null;
		prompt.followWorldOffset = Vector3.zero;
		
		DangerPrompt dangerPrompt = prompt.obj.GetComponent<DangerPrompt>();
		if (dangerPrompt != null) {
			dangerPrompt.targetObject = target;
			dangerPrompt.playerObject = player;
		}
		
		prompts.Add(prompt);
		
		return prompt.id;
	}

	/// <summary>
	/// Position variant: DangerPrompt gets a null target object and the fixed position instead.
	/// </summary>
	public string CreateDangerPrompt(Vector3 pos, Transform player, float lifetime = -1.0f, bool hasShadow = true) {
		Prompt prompt = new Prompt();
		prompt.isPooled = false;

		GameObject danger_prefab = (hasShadow ? this.dangerPrompt : dangerNoShadowPrompt);

		if (IsPooled(danger_prefab)){
			prompt.obj = PoolManager.Pools["Prompts"].Spawn(danger_prefab, pos, Quaternion.identity).gameObject;
			prompt.isPooled = true;
		}
		else{
			prompt.obj = (GameObject)Instantiate(danger_prefab, pos, Quaternion.identity);
		}
		
		prompt.id = System.Guid.NewGuid().ToString();
		prompt.timedDestroy = (lifetime >= 0.0f);
		prompt.lifetime = lifetime;
		prompt.followObj = null;
		prompt.followWorldOffset = Vector3.zero;
		
		DangerPrompt dangerPrompt = prompt.obj.GetComponent<DangerPrompt>();
		if (dangerPrompt != null) {
			dangerPrompt.targetObject = null;
			dangerPrompt.targetPosition = pos;
			dangerPrompt.playerObject = player;
		}
		
		prompts.Add(prompt);
		
		return prompt.id;
	}

	/// <summary>
	/// Replaces sprite slot 0 with the sprite for the given action and sensor, e.g. after a rebind.
	/// The loop does not stop at the first match, but GUID ids make a second match unexpected.
	/// </summary>
	public void SetPromptAction(string id, InputManager.ActionType actionType, InputSensor sensor) {
		for (int i=0; i<prompts.Count; i++) {
			if (prompts[i].id == id) {
				// check for a new prompt controller
				PromptController promptController = prompts[i].obj.GetComponent<PromptController>();
				if (promptController != null) {
					promptController.SetSprite(0, GetButtonPromptId(actionType, sensor));
				}
				else {
					tk2dSprite sprite = prompts[i].obj.GetComponentInChildren<tk2dSprite>();
					if (sprite != null) {
						sprite.spriteId = sprite.GetSpriteIdByName(GetButtonPromptId(actionType, sensor));
					}
				}
			}
		}
	}

	/// <summary>
	/// Moves the object directly; a prompt with a follow target is moved back onto it in the next
	/// Update.
	/// </summary>
	public void SetPromptPosition(string id, Vector3 pos) {
		for (int i=0; i<prompts.Count; i++) {
			if (prompts[i].id == id) {
				prompts[i].obj.transform.position = pos;
			}
		}
	}

	/// <summary>
	/// The local offset is rotated by the follow target's rotation each frame, while the world
	/// offset is added unrotated; see Update for a worked example. Passing a null followObj stops
	/// the following.
	/// </summary>
	public void SetPromptFollowObject(string id, Transform followObj, Vector3 localOffset, Vector3 worldOffset) {
		for (int i=0; i<prompts.Count; i++) {
			if (prompts[i].id == id) {
				prompts[i].followObj = followObj;
				prompts[i].followLocalOffset = localOffset;
				prompts[i].followWorldOffset = worldOffset;
				break;
			}
		}
	}
	
	/// <summary>
	/// Returns null for an unknown id, and also for a known prompt that follows nothing.
	/// </summary>
	public Transform GetPromptFollowObject(string id) {
		for (int i=0; i<prompts.Count; i++) {
			if (prompts[i].id == id) {
				return prompts[i].followObj;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns null when the id is unknown, e.g. after the prompt expired or was destroyed.
	/// </summary>
	public GameObject GetPromptObject(string id) {
		for (int i=0; i<prompts.Count; i++) {
			if (prompts[i].id == id) {
				return prompts[i].obj;
			}
		}
		return null;
	}
	
	/// <summary>
	/// A negative lifetime cancels the timed removal. The timer is not reset, so the lifetime
	/// counts from creation: setting 2 on a prompt that is 3 seconds old removes it in the next
	/// Update.
	/// </summary>
	public void SetPromptLifetime(string id, float lifetime=-1.0f) {
		for (int i=0; i<prompts.Count; i++) {
			if (prompts[i].id == id) {
				prompts[i].timedDestroy = (lifetime >= 0.0f);
				prompts[i].lifetime = lifetime;
				break;
			}
		}
	}

	/// <summary>
	/// Turns the first SineBob found in the prompt's hierarchy on or off; prompts without one are
	/// left unchanged.
	/// </summary>
	public void SetPromptBounce(string id, bool bounce) {
		for (int i=0; i<prompts.Count; i++) {
			if (prompts[i].id == id) {
				SineBob bob = prompts[i].obj.GetComponentInChildren<SineBob>();
				if (bob != null) {
					bob.enabled = bounce;
				}
				break;
			}
		}
	}

	/// <summary>
	/// Forwards the value to the PromptController's Progress; prompts without a controller ignore
	/// the call.
	/// </summary>
	public void SetPromptProgress(string id, float progress) {
		for (int i=0; i<prompts.Count; i++) {
			if (prompts[i].id == id) {
				PromptController promptController = prompts[i].obj.GetComponent<PromptController>();
				if (promptController != null) {
					promptController.Progress = progress;
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Unknown ids do nothing. Pooled objects are despawned only while active, non-pooled ones are
	/// destroyed, and the record is removed in both cases.
	/// </summary>
	public void DestroyPrompt(string id) {
		for (int i=0; i<prompts.Count; i++) {
			if (prompts[i].id == id) {
				if (prompts[i].isPooled) {
					if (prompts[i].obj.activeSelf) {
						PoolManager.Pools["Prompts"].Despawn(prompts[i].obj.transform);
					}
				}
				else {
					Destroy(prompts[i].obj);
				}
				prompts.RemoveAt(i);
				break;
			}
		}
	}
	
	/// <summary>
	/// Becomes false once the prompt has expired in Update or been passed to DestroyPrompt.
	/// </summary>
	public bool HasPrompt(string id) {
		for (int i=0; i<prompts.Count; i++) {
			if (prompts[i].id == id) {
				return true;
			}
		}
		return false;
	}
	

	// pooled prompt utilities

	private bool IsPooled(GameObject prefab){
		// Pooling is decided by the prefab reference alone, not by the prompt type, so adding a
		// pooled prompt kind means adding its prefab here and having that prefab in the "Prompts"
		// pool.
		if (prefab == chargeUpPrompt ||
			prefab == dangerPrompt ||
			prefab == dangerNoShadowPrompt ||
			prefab == captionPrompt 
			){
			return true;
		}

		return false;
	}

	/// <summary>
	/// Runs once per frame for all tracked prompts. The index only advances when an entry is kept,
	/// because RemoveAt shifts the remaining entries down onto the current index.
	/// </summary>
	private void Update() {
		int i = 0;
		while (i < prompts.Count) {
			// The timer grows before the expiry check, so lifetimes are measured in
			// TimeUtils.deltaTime including the frame being processed.
			prompts[i].currentTime += TimeUtils.deltaTime;
			
			if (prompts[i].followObj != null && prompts[i].obj != null) {
				// Example: follow target at (0,2,0) turned 90 degrees about Y, local offset
				// (1,0,0) and world offset (0,1,0): the rotation turns the local offset into
				// (0,0,-1), giving (0,3,-1).
				prompts[i].obj.transform.position = prompts[i].followObj.position + (prompts[i].followObj.rotation * prompts[i].followLocalOffset) + prompts[i].followWorldOffset;
			}
			
			// An object destroyed elsewhere only has its record dropped; nothing is despawned or
			// destroyed for it.
			if (prompts[i].obj == null) {
				prompts.RemoveAt(i);
			}
			else if (prompts[i].timedDestroy && prompts[i].currentTime >= prompts[i].lifetime) {
				if (prompts[i].isPooled) {
					PoolManager.Pools["Prompts"].Despawn(prompts[i].obj.transform);
				}
				else {
					Destroy(prompts[i].obj);	
				}
				prompts.RemoveAt(i);
			}
			else {
				i++;
			}
		}
	}
	
	
	/// <summary>
	/// Translated action name for text prompts, with the English text used when no translation is
	/// found. All four directions share "Move", and actions without a case show their raw enum name
	/// untranslated.
	/// </summary>
	public static string GetGenericActionLabel(InputManager.ActionType actionType) {
		string label = string.Empty;
		
		switch (actionType) {
		case InputManager.ActionType.Attack1:
			label = LanguageUtils.GetTranslation("COMMON_ACTION_ATTACK", "Attack");
			break;
		case InputManager.ActionType.Attack2:
			label = LanguageUtils.GetTranslation("COMMON_ACTION_STRONG_ATTACK", "Strong Attack");
			break;
		case InputManager.ActionType.Dash:
			label = LanguageUtils.GetTranslation("COMMON_ACTION_RUN", "Run");
			break;
		case InputManager.ActionType.Menu:
			label = LanguageUtils.GetTranslation("COMMON_ACTION_PAUSE", "Pause");
			break;
		case InputManager.ActionType.Special:
			label = LanguageUtils.GetTranslation("COMMON_ACTION_CALL_WOLVES", "Call Wolves");
			break;
		case InputManager.ActionType.Block:
			label = LanguageUtils.GetTranslation("COMMON_ACTION_BLOCK", "Block");
			break;
		case InputManager.ActionType.Jump:
			label = LanguageUtils.GetTranslation("COMMON_ACTION_JUMP", "Jump");
			break;
		case InputManager.ActionType.Rage:
			label = LanguageUtils.GetTranslation("COMMON_ACTION_RAGE", "Rage");
			break;
		case InputManager.ActionType.Interact:
			label = LanguageUtils.GetTranslation("COMMON_ACTION_INTERACT", "Interact");
			break;
		case InputManager.ActionType.Left:
		case InputManager.ActionType.Right:
		case InputManager.ActionType.Up:
		case InputManager.ActionType.Down:
			label = LanguageUtils.GetTranslation("COMMON_ACTION_MOVE", "Move");
			break;
		default:
			label = actionType.ToString();
			break;
		}
		
		return label;
	}
	
	/// <summary>
	/// The input type is InputManager.InputType.LastType unless forceInputType is set. Any type
	/// other than Keyboard goes to the gamepad branch when the sensor has a gamepad number of 0 or
	/// more, or when the type is Gamepad. That branch always returns a gamepad sprite, ending on
	/// "XboxOne_A" when nothing matches. Only otherwise are the keyboard and mouse bindings tried,
	/// and UnknownPromptName is the last resort.
	/// </summary>
	public static string GetButtonPromptId(InputManager.ActionType actionType, InputSensor sensor, bool forceInputType=false, InputManager.InputType inputType=InputManager.InputType.Gamepad) {
		InputManager.InputType actionInputType = InputManager.InputType.LastType;
		if (forceInputType) {
			actionInputType = inputType;
		}
		
		if (actionInputType != InputManager.InputType.Keyboard) {
			if (sensor.GamepadNum >= 0 || actionInputType == InputManager.InputType.Gamepad) {
				if (SingletonResource<InputManager>.Instance.IsUsingRewired) {
					RewiredInputSensor rewiredInputSensor = sensor as RewiredInputSensor;
					Rewired.Player player = rewiredInputSensor.RewiredPlayer;
					if (player.controllers.joystickCount > 0) {
						// Rewired path: the first joystick element mapped to the action decides
						// the icon, an axis by its element name, a button by its name with its
						// element index as a numeric fallback.
						Rewired.ActionElementMap actionElementMap = player.controllers.maps.GetFirstElementMapWithAction(Rewired.ControllerType.Joystick, rewiredInputSensor.GetRewiredActionName(actionType), true);
						if (actionElementMap != null) {
							if (actionElementMap.elementType == Rewired.ControllerElementType.Axis) {
								return GenerateGamepadAxisPromptId(actionElementMap.elementIdentifierName, sensor.GamepadType);
							}
							else {
								return GenerateGamepadButtonPromptId(actionElementMap.elementIdentifierName, sensor.GamepadType, actionElementMap.elementIndex);
							}
						}
					}
				}
				else {
					// Non-Rewired path: mappings is indexed by the action's enum value, and a
					// button mapping wins over an axis mapping.
					InputManager.ActionMapping actionMapping = sensor.mappings[(int)actionType];
					if (actionMapping != null) {
						if (actionMapping.button >= 0 || actionMapping.axis >= 0) {
							InputBinding binding = sensor.Binding == null ? SingletonResource<InputManager>.Instance.FallbackBinding : sensor.Binding;
							InputManager.GamepadType gamepadType = sensor.GamepadType;
							if (gamepadType == InputManager.GamepadType.Unknown) {
								// use xbox axis codes since controllers are generic on xbox
								gamepadType = InputManager.GamepadType.XboxOne;
							}
							
							if (actionMapping.button >= 0) {
								return GenerateGamepadButtonPromptId(binding, gamepadType, actionMapping.button);
							}
							else if (actionMapping.axis >= 0) {
								// The axis helper can return null when the binding has no label
								// and the axis index has no case; that null is returned to the
								// caller as is.
								return GenerateGamepadAxisPromptId(binding, gamepadType, actionMapping.axis, actionMapping.axisNegative);
							}
						}
					}
				}
				
				// must be a gamepad without a mapping...use Xbox icon as a fallback
				return "XboxOne_A";
			}
		}
		
		// Never reached with a Gamepad type, since that branch always returns; reached for
		// Keyboard, or when the sensor has no gamepad number.
		if (actionInputType != InputManager.InputType.Gamepad) {
			if (SingletonResource<InputManager>.Instance.IsUsingRewired) {
				RewiredInputSensor rewiredInputSensor = sensor as RewiredInputSensor;
				Rewired.Player player = rewiredInputSensor.RewiredPlayer;
				if (player.controllers.hasKeyboard) {
					Rewired.ActionElementMap actionElementMap = player.controllers.maps.GetFirstElementMapWithAction(Rewired.ControllerType.Keyboard, rewiredInputSensor.GetRewiredActionName(actionType), true);
					if (actionElementMap != null) {
						// The result is cached on first use; when GenerateKeyPromptId has no name
						// the slot stays null and the method goes on to the mouse mapping.
						if (keyCodeCache[(int)actionElementMap.keyCode] == null) {
							keyCodeCache[(int)actionElementMap.keyCode] = GenerateKeyPromptId(actionElementMap.keyCode);
						}
						if (keyCodeCache[(int)actionElementMap.keyCode] != null) {
							return keyCodeCache[(int)actionElementMap.keyCode];
						}
					}
				}
				
				if (player.controllers.hasMouse) {
					Rewired.ActionElementMap actionElementMap = player.controllers.maps.GetFirstElementMapWithAction(Rewired.ControllerType.Mouse, rewiredInputSensor.GetRewiredActionName(actionType), true);
					// Mouse elements are matched by Rewired's element name; any other mouse
					// element gets the simple mouse icon.
					if (actionElementMap != null) {
						// keyboard text icons
						if (actionElementMap.elementIdentifierName == "Left Mouse Button")					return "Keyboard_Black_Mouse_Left";
						if (actionElementMap.elementIdentifierName == "Right Mouse Button")					return "Keyboard_Black_Mouse_Right";
						if (actionElementMap.elementIdentifierName == "Mouse Button 3")						return "Keyboard_Black_Mouse_Middle";
						if (actionElementMap.elementIdentifierName == "Mouse Button 4")						return "Keyboard_Black_Mouse_4";
						if (actionElementMap.elementIdentifierName == "Mouse Button 5")						return "Keyboard_Black_Mouse_5";
						if (actionElementMap.elementIdentifierName == "Mouse Button 6")						return "Mouse_Button_6";
						if (actionElementMap.elementIdentifierName == "Mouse Button 7")						return "Mouse_Button_7";
						if (actionElementMap.elementIdentifierName == "Mouse Button 8")						return "Mouse_Button_8";
						if (actionElementMap.elementIdentifierName == "Mouse Button 9")						return "Mouse_Button_9";
						return "Keyboard_Black_Mouse_Simple";
					}
				}
			}
			else {
				InputManager.ActionMapping actionMapping = sensor.mappings[(int)actionType];
				if (actionMapping != null) {
					// A mapped key wins over a mouse button; a key with no sprite name goes
					// straight to UnknownPromptName without checking the mouse button.
					if (actionMapping.key != KeyCode.None) {
						if (keyCodeCache[(int)actionMapping.key] == null) {
							keyCodeCache[(int)actionMapping.key] = GenerateKeyPromptId(actionMapping.key);
						}
						if (keyCodeCache[(int)actionMapping.key] != null) {
							return keyCodeCache[(int)actionMapping.key];
						}
					}
					else if (actionMapping.mouseButton >= 0) {
						// keyboard text icons
						switch (actionMapping.mouseButton) {
						case 0: return "Keyboard_Black_Mouse_Left";
						case 1: return "Keyboard_Black_Mouse_Right";
						case 2: return "Keyboard_Black_Mouse_Middle";
						case 3: return "Keyboard_Black_Mouse_4";
						case 4: return "Keyboard_Black_Mouse_5";
						case 5: return "Mouse_Button_6";
						case 6: return "Mouse_Button_7";
						case 7: return "Mouse_Button_8";
						case 8: return "Mouse_Button_9";
						default: return "Keyboard_Black_Mouse_Simple";
						}
					}
				}
			}
		}
		
		return UnknownPromptName;
	}
	
	/// <summary>
	/// A label from the binding, when it has one, goes through the label table; otherwise the raw
	/// button index decides. Indices without a case return UnknownPromptName, e.g. Xbox button 6 or
	/// PS4 button 12.
	/// </summary>
	private static string GenerateGamepadButtonPromptId(InputBinding binding, InputManager.GamepadType gamepadType, int button) {
		if (binding != null) {
			// first check if there is a label from the Unity Input manager
			string label = binding.GetLabelForButton(button);
			if (!string.IsNullOrEmpty(label)) {
				return GenerateGamepadButtonPromptId(label, gamepadType);
			}
		}
		
		if (gamepadType == InputManager.GamepadType.PS4) {
			switch (button) {
			case 0: 		return "PS4_Square";
			case 1: 		return "PS4_Cross";
			case 2:			return "PS4_Circle";
			case 3:			return "PS4_Triangle";
			case 4:			return "PS4_L1";
			case 5:			return "PS4_R1";
			case 6:			return "PS4_L2";
			case 7:			return "PS4_R2";
			case 8:			return "PS4_Share";
			case 9:			return "PS4_Options";
			case 10:		return "PS4_Left_Stick";
			case 11:		return "PS4_Right_Stick";
			case 13:		return "PS4_Touch_Pad";
			}
		}
		else {
			switch (button) {
			case 0: 		return "XboxOne_A";
			case 1: 		return "XboxOne_B";
			case 2:			return "XboxOne_X";
			case 3:			return "XboxOne_Y";
			case 4:			return "XboxOne_LB";
			case 5:			return "XboxOne_RB";
			case 7:			return "XboxOne_Menu";
			}
		}
		
		return UnknownPromptName;
	}
	
	/// <summary>
	/// Maps a button label to a sprite for the gamepad family. PS4 and Xbox match exact names, with
	/// prefix matches for shoulders and D-pad; other pads accept "Button 0" to "Button 9". An
	/// unmatched label with promptIndex 0 to 9 becomes "Controller_Button_&lt;index&gt;", e.g.
	/// index 6 gives "Controller_Button_6". Only the Rewired path passes an index; the binding path
	/// keeps the default -1.
	/// </summary>
	private static string GenerateGamepadButtonPromptId(string label, InputManager.GamepadType gamepadType, int promptIndex = -1) {
		if (!string.IsNullOrEmpty(label)) {
			if (gamepadType == InputManager.GamepadType.PS4) {
				// PS4 dualshock
				if (label == "Square") 			return "PS4_Square";
				if (label == "Triangle") 		return "PS4_Triangle";
				if (label == "Circle") 			return "PS4_Circle";
				if (label == "Cross") 			return "PS4_Cross";
				if (label == "L1") 				return "PS4_L1";
				if (label == "L2") 				return "PS4_L2";
				if (label == "R1") 				return "PS4_R1";
				if (label == "R2") 				return "PS4_R2";
				if (label == "Options" ||
				    label == "PS")				return "PS4_Options";
				if (label == "Left Stick Button") 	return "PS4_Left_Stick";
				if (label == "Right Stick Button") 	return "PS4_Right_Stick";
			}
			else if (gamepadType == InputManager.GamepadType.Xbox360 || gamepadType == InputManager.GamepadType.XboxOne) {
				// xbox 360 or one controller
				if (label == "X") 				return "XboxOne_X";
				if (label == "Y") 				return "XboxOne_Y";
				if (label == "B") 				return "XboxOne_B";
				if (label == "A") 				return "XboxOne_A";
				if (label == "LB" ||
					label.StartsWith("Left Shoulder")) 	return "XboxOne_LB";
				if (label == "LT") 				return "XboxOne_LT";
				if (label == "RB" ||
					label.StartsWith("Right Shoulder")) 	return "XboxOne_RB";
				if (label == "RT") 				return "XboxOne_RT";
				if (label == "Start")			return "XboxOne_Menu";
				if (label.StartsWith("D-Pad Up") ||
					label.StartsWith("D-Pad Down") ||
					label.StartsWith("D-Pad Left") ||
				    label.StartsWith("D-Pad Right")) return "XboxOne_Dpad";
				if (label == "Left Stick Button")	return "XboxOne_Left_Stick";
				if (label == "Right Stick Button")	return "XboxOne_Right_Stick";
			}
			else {
				// generic controller icons (for controllers other than PS4 and Xbox)
				if (label == "Button 0") 			return "Controller_Button_0";
				if (label == "Button 1") 			return "Controller_Button_1";
				if (label == "Button 2") 			return "Controller_Button_2";
				if (label == "Button 3") 			return "Controller_Button_3";
				if (label == "Button 4") 			return "Controller_Button_4";
				if (label == "Button 5") 			return "Controller_Button_5";
				if (label == "Button 6") 			return "Controller_Button_6";
				if (label == "Button 7") 			return "Controller_Button_7";
				if (label == "Button 8") 			return "Controller_Button_8";
				if (label == "Button 9") 			return "Controller_Button_9";
			}
			if (promptIndex >= 0 && promptIndex <= 9) {
				return "Controller_Button_" + promptIndex;
			}
		}
		return UnknownPromptName;
	}
	
	/// <summary>
	/// A binding label for the axis and its direction takes precedence. Without one, axes 0 and 1
	/// map to the left stick and 2 and 3 to the right stick; the D-pad is 6 and 7 on PS4 but 5 and
	/// 6 otherwise. Any other axis returns null.
	/// </summary>
	private static string GenerateGamepadAxisPromptId(InputBinding binding, InputManager.GamepadType gamepadType, int axis, bool negative) {
		if (binding != null) {
			// first check if there is a label from the Unity Input manager
			string label = binding.GetLabelForAxis(axis, negative);
			if (!string.IsNullOrEmpty(label)) {
				return GenerateGamepadAxisPromptId(label, gamepadType);
			}
		}
		
		if (gamepadType == InputManager.GamepadType.PS4) {
			switch (axis) {
			case 0: case 1:	return "PS4_Left_Stick";
			case 2: case 3:	return "PS4_Right_Stick";
			case 6: case 7:	return "PS4_Dpad";
			}
		}
		else {
			switch (axis) {
			case 0: case 1:	return "XboxOne_Left_Stick";
			case 2: case 3:	return "XboxOne_Right_Stick";
			case 5: case 6:	return "XboxOne_Dpad";
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Bare direction labels map to the left stick, and trigger labels are matched by prefix. Any
	/// label not matched here, including an empty one, returns "PS4_Dpad" whatever the gamepad
	/// type.
	/// </summary>
	private static string GenerateGamepadAxisPromptId(string label, InputManager.GamepadType gamepadType) {
		if (!string.IsNullOrEmpty(label)) {
			if (gamepadType == InputManager.GamepadType.PS4) {
				// PS4 dualshock
				
				if (label == "Right" || label == "Left" || label == "Up" || label == "Down") return "PS4_Left_Stick";
				if (label == "DPad Right")	return "PS4_Dpad_Right";
				if (label == "DPad Left")	return "PS4_Dpad_Left";
				if (label == "DPad Up")		return "PS4_Dpad_Up";
				if (label == "DPad Down")	return "PS4_Dpad_Down";
				if (label.StartsWith("R2"))	return "PS4_R2";
				if (label.StartsWith("L2"))	return "PS4_L2";
			}
			else if (gamepadType == InputManager.GamepadType.Xbox360 || gamepadType == InputManager.GamepadType.XboxOne) {
				// xbox 360 or one controller
				
				if (label == "Right" || label == "Left" || label == "Up" || label == "Down") return "XboxOne_Left_Stick";
				if (label == "DPad Right")	return "XboxOne_Dpad_Right";
				if (label == "DPad Left")	return "XboxOne_Dpad_Left";
				if (label == "DPad Up")		return "XboxOne_Dpad_Up";
				if (label == "DPad Down")	return "XboxOne_Dpad_Down";
				if (label == "RT" || label.StartsWith("Right Trigger")) return "XboxOne_RT";
				if (label == "LT" || label.StartsWith("Left Trigger")) return "XboxOne_LT";
			}
		}
		
		return "PS4_Dpad";
	}
	
	/// <summary>
	/// Letters and the listed punctuation and editing keys use their enum name after
	/// "Keyboard_Black_", e.g. KeyCode.Space gives "Keyboard_Black_Space". Top-row and keypad
	/// digits share a sprite, as do left and right modifier keys.
	/// </summary>
	private static string GenerateKeyPromptId(KeyCode keyCode) {
		switch (keyCode) {
		// single character key codes, simple to copy directly
		case KeyCode.A:
		case KeyCode.B:
		case KeyCode.C:
		case KeyCode.D:
		case KeyCode.E:
		case KeyCode.F:
		case KeyCode.G:
		case KeyCode.H:
		case KeyCode.I:
		case KeyCode.J:
		case KeyCode.K:
		case KeyCode.L:
		case KeyCode.M:
		case KeyCode.N:
		case KeyCode.O:
		case KeyCode.P:
		case KeyCode.Q:
		case KeyCode.R:
		case KeyCode.S:
		case KeyCode.T:
		case KeyCode.U:
		case KeyCode.V:
		case KeyCode.W:
		case KeyCode.X:
		case KeyCode.Y:
		case KeyCode.Z:
		case KeyCode.Insert:
		case KeyCode.Home:
		case KeyCode.Quote:
		case KeyCode.Asterisk:
		case KeyCode.Plus:
		case KeyCode.Minus:
		case KeyCode.Slash:
		case KeyCode.Semicolon:
		case KeyCode.Question:
		case KeyCode.Backspace:
		case KeyCode.Tab:
		case KeyCode.Space:
			return "Keyboard_Black_" + keyCode;
		
		// special keys
		case KeyCode.Alpha0:
		case KeyCode.Keypad0:
			return "Keyboard_Black_0";
		case KeyCode.Alpha1:
		case KeyCode.Keypad1:
			return "Keyboard_Black_1";
		case KeyCode.Alpha2:
		case KeyCode.Keypad2:
			return "Keyboard_Black_2";
		case KeyCode.Alpha3:
		case KeyCode.Keypad3:
			return "Keyboard_Black_3";
		case KeyCode.Alpha4:
		case KeyCode.Keypad4:
			return "Keyboard_Black_4";
		case KeyCode.Alpha5:
		case KeyCode.Keypad5:
			return "Keyboard_Black_5";
		case KeyCode.Alpha6:
		case KeyCode.Keypad6:
			return "Keyboard_Black_6";
		case KeyCode.Alpha7:
		case KeyCode.Keypad7:
			return "Keyboard_Black_7";
		case KeyCode.Alpha8:
		case KeyCode.Keypad8:
			return "Keyboard_Black_8";
		case KeyCode.Alpha9:
		case KeyCode.Keypad9:
			return "Keyboard_Black_9";
		case KeyCode.LeftAlt:
		case KeyCode.RightAlt:
			return "Keyboard_Black_Alt";
		case KeyCode.LeftShift:
		case KeyCode.RightShift:
			return "Keyboard_Black_Shift";
		case KeyCode.LeftArrow:
			return "Keyboard_Black_Arrow_Left";
		case KeyCode.RightArrow:
			return "Keyboard_Black_Arrow_Right";
		case KeyCode.UpArrow:
			return "Keyboard_Black_Arrow_Up";
		case KeyCode.DownArrow:
			return "Keyboard_Black_Arrow_Down";
		case KeyCode.LeftBracket:
			return "Keyboard_Black_Bracket_Left";
		case KeyCode.RightBracket:
			return "Keyboard_Black_Bracket_Right";
		case KeyCode.LeftControl:
			return "Keyboard_Black_Ctrl";
		case KeyCode.RightControl:
			return "Keyboard_Black_Ctrl";
		case KeyCode.Delete:
			return "Keyboard_Black_Del";
		case KeyCode.Escape:
			return "Keyboard_Black_Esc";
		case KeyCode.BackQuote:
			return "Keyboard_Black_Tilde";
		case KeyCode.PageUp:
			return "Keyboard_Black_Page_Up";
		case KeyCode.PageDown:
			return "Keyboard_Black_Page_Down";

		}
		// Keys with no sprite give null, which GetButtonPromptId does not cache, so it moves on to
		// other mappings or returns UnknownPromptName.
		return null;
	}
	
}
