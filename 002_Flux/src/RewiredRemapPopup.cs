/*
 * Hosts Rewired's ControlMapper remapping screen as a popup. Show hands UI focus to the popup's
 * own EventSystem, points ControlMapper at the Rewired InputManager when the game uses Rewired,
 * and picks a language asset before opening. When ControlMapper reports its screen closed,
 * OnClosed listeners run, then Hide gives focus back and destroys the popup. While it is up,
 * Update plays a tick sound when the selected control changes.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Rewired.UI.ControlMapper;
using DarkTonic.MasterAudio;

public class RewiredRemapPopup : SceneManagerResource<RewiredRemapPopup>
{
	public event Action OnClosed;
	
	public EventSystem internalEventSystem;
	public ControlMapper controlMapper;
	
	public string forwardTickSoundName;
	public string backTickSoundName;
	
	public LanguageData defaultLanguageData;
	public LanguageData[] languageDatas;
	
	private EventSystem oldEventSystem;
	
	private GameObject lastSelectedObject = null;
	private float lastTickTime = 0f;
	
	// Use this for initialization
	void Awake()
	{
		controlMapper.ScreenClosedEvent += OnControlMapperClosed;
	}
	
	public override void OnDestroy()
	{
		controlMapper.ScreenClosedEvent -= OnControlMapperClosed;
	}
	
	// Update is called once per frame
	void Update()
	{
		// Every selection change is tracked, but the sound is limited to one per 0.1 s of real
		// time, so fast scrolling stays quiet between ticks while lastSelectedObject still
		// updates.
		if (internalEventSystem != null && lastSelectedObject != internalEventSystem.currentSelectedGameObject)
		{
			if (internalEventSystem.currentSelectedGameObject != null && (Time.realtimeSinceStartup - lastTickTime) >= 0.1f)
			{
				// A first selection, or any move higher or further right, plays the forward tick;
				// a move that is neither higher nor further right plays the back tick.
				bool forward = lastSelectedObject == null || internalEventSystem.currentSelectedGameObject.transform.position.y > lastSelectedObject.transform.position.y;
				bool right = lastSelectedObject == null || internalEventSystem.currentSelectedGameObject.transform.position.x > lastSelectedObject.transform.position.x;
				
				if (forward || right)
					MasterAudio.PlaySound(forwardTickSoundName);
				else
					MasterAudio.PlaySound(backTickSoundName);
				lastTickTime = Time.realtimeSinceStartup;
			}
			lastSelectedObject = internalEventSystem.currentSelectedGameObject;
		}
	}
	
	public void Show()
	{
		oldEventSystem = null;
		// The scene's active EventSystem is remembered so Hide can re-enable it; disabling it
		// keeps input from driving both UIs at once.
		if (EventSystem.current != null && EventSystem.current != internalEventSystem)
		{
			oldEventSystem = EventSystem.current;
		}
		
		if (oldEventSystem != null) oldEventSystem.enabled = false;
		
		// Enable EventSystem
		if (!internalEventSystem.gameObject.activeSelf)
			internalEventSystem.gameObject.SetActive(true);
		internalEventSystem.enabled = true;
		
		// Update input manager
		if (SingletonResource<InputManager>.Instance.IsUsingRewired)
		{
			Rewired.InputManager r_inputManager = SingletonResource<InputManager>.Instance.RewiredInputManager.GetComponent<Rewired.InputManager>();
			if (r_inputManager != null)
			{
				controlMapper.rewiredInputManager = r_inputManager;
			}
		}
		
		if (LanguageUtils.CurrentLanguage == SystemLanguage.English)
		{
			// Currently in English
			controlMapper.language = defaultLanguageData;
		}
		else
		{
			string code = LanguageUtils.GetCodeFromSystemLanguage(LanguageUtils.CurrentLanguage);
			
			if (string.IsNullOrEmpty(code))
			{
				Debug.LogError("RewiredRemapPopup.Show: failed to translate system language " + LanguageUtils.CurrentLanguage + " to language code");
			}
			else
			{
				for (int i = 0; i < languageDatas.Length; ++i)
				{
					// The lowercased asset name must contain an underscore plus the code, e.g.
					// code "de" matches an asset named "Language_DE"; the first match wins, and
					// with none the mapper keeps its current language.
					if (languageDatas[i].name.ToLower().Contains("_" + code))
					{
						controlMapper.language = languageDatas[i];
						break;
					}
				}
			}
		}
		
		// Show dialog
		if (!controlMapper.gameObject.activeSelf)
			controlMapper.gameObject.SetActive(true);
		controlMapper.Open();
	}
	
	public void Hide()
	{
		if (oldEventSystem != null && oldEventSystem != internalEventSystem)
		{
			internalEventSystem.enabled = false;
			oldEventSystem.enabled = true;
		}
		
		// Destroying the popup also runs OnDestroy, which drops the ScreenClosedEvent
		// subscription.
		Destroy(gameObject);
	}
	
	public bool IsOpen
	{
		get
		{
			return gameObject.activeSelf && controlMapper.isOpen;
		}
	}
	
	void OnControlMapperClosed()
	{
		// Listeners run before Hide tears the popup down.
		if (OnClosed != null)
			OnClosed();
		Hide();
	}
}
