/*
 * Shows one HUD notification at a time and holds later ones in a first-in, first-out queue; a
 * notification is either a text line or a note's title. QueueMessage shows a message at once only
 * when nothing is current, and ForceMessage always replaces the current message. ShowMessage
 * starts LeanTween animations, and their last callback moves the state from FadingIn to Shown.
 * Update then counts the display time and either hands the head of the queue to ShowMessage or
 * fades out to Hidden. ClearMessages and FastForward cancel every tween on this object, so they
 * make by hand any state change a cancelled callback would have made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class ModelessFadeIn : SceneManagerResource<ModelessFadeIn>
{
	/// <summary>
	/// Update advances Shown and FadingOut with its own timer. FadingIn is left to the tweens
	/// started in ShowMessage, which set Shown when they finish.
	/// </summary>
	private enum DisplayState
	{
		Hidden = 0,
		Shown = 1,
		FadingIn = 2,
		FadingOut = 3,
		TextShowing = 4,
	}
	public enum MessageType
	{
		Normal = 0,
		Prompt = 1,
	}
	/// <summary>
	/// A queued entry. A null note marks a plain text entry, which uses text; otherwise the note's
	/// title and tags drive the display.
	/// </summary>
	private struct Message
	{
		public string text;
		public string prompt;
		public string tag;
		public bool lockTimer;
		public MessageType messageType;
		public InputManager.ActionType action;
		public Note note;
	}
	public Action<string> OnMessageShown;
	public Action<Note> OnNoteShown;
	public CanvasGroup contentParent;
	public CanvasGroup fadeGroup;
	public CanvasGroup promptParent;
	public Animator swirlAnimator;
	public Sprite defaultIconSprite;
	public Sprite tutorialIconSprite;
	public Sprite weaponIconSprite;
	public Image backgroundCircle;
	public Image icon;
	public Image backgroundBar;
	public Image promptActionCircle;
	public Text messageTypeText;
	public Text messageText;
	public Text messageTextGhost;
	public Text promptText;
	public ActionImage promptAction;
	public string swirlStartStateName = string.Empty;
	public float animateTime = 1f;
	public float displayTime = 5f;
	public string[] messagesOnStart;
	public string fadeInSoundName = string.Empty;
	public float fadeInSoundDelay;
	public string queuedMessageSoundName = string.Empty;
	public float queuedMessageSoundDelay;
	/// <summary>
	/// Index 0 is the next entry to show, and entries are removed from there when shown.
	/// </summary>
	private List<Message> queuedMessages = new List<Message>();
	/// <summary>
	/// Non-empty while a message is on screen or fading. QueueMessage uses its emptiness to choose
	/// between showing now and queuing.
	/// </summary>
	private string currentMessage = string.Empty;
	private string currentTag = string.Empty;
	private DisplayState displayState;
	/// <summary>
	/// Seconds spent in the current state. It is reset on each state change so that each state
	/// measures from zero.
	/// </summary>
	private float currentTime;
	/// <summary>
	/// While true, the Shown state ignores displayTime and stays until ClearMessages clears the
	/// flag or another message replaces it.
	/// </summary>
	private bool lockTimer;
	public bool IsShown
	{
		get
		{
			return displayState == DisplayState.FadingIn || displayState == DisplayState.Shown || displayState == DisplayState.FadingOut;
		}
	}
	public bool IsHidden
	{
		get
		{
			return displayState == DisplayState.Hidden;
		}
	}
	public bool Active
	{
		get
		{
			return contentParent.gameObject.activeSelf;
		}
		set
		{
			contentParent.gameObject.SetActive(value);
		}
	}

	public int QueuedMessageCount
	{
		get
		{
			return queuedMessages.Count;
		}
	}

	/// <summary>
	/// Estimates the seconds until the current message and every queued one are gone. Example:
	/// Shown with currentTime 2, displayTime 5, animateTime 1 and two queued entries gives (5-2)+1
	/// plus 2*(5+1) = 16. Each queued entry counts 5 s, the display time ShowMessage sets, plus one
	/// animateTime.
	/// </summary>
	public float TotalShowDuration
	{
		get
		{
			float total = 0f;
			if (IsShown)
			{
				if (displayState == DisplayState.FadingOut)
				{
					total += animateTime - currentTime;
				}
				else if (displayState == DisplayState.Shown)
				{
					total += displayTime - currentTime;
					total += animateTime;
				}
				else if (displayState == DisplayState.FadingIn)
				{
					total += animateTime - currentTime;
					total += displayTime;
					total += animateTime;
				}
			}
			for (int i = 0; i < queuedMessages.Count; i++)
			{
				total += 0.1f * 2f * 25f;
				total += animateTime;
			}
			return total;
		}
	}

	public string CurrentTag
	{
		get
		{
			return currentTag;
		}
	}

	public void OnEnable()
	{
		TriggerTranslationUpdate();
	}

	public void TriggerTranslationUpdate()
	{
		LanguageUtils.ApplyOverrideFont(new Text[]
		{
			messageTypeText,
			messageText,
			messageTextGhost,
			promptText
		});
	}

	private void Start()
	{
		// The first start message is shown directly. The rest go straight into the queue in order,
		// without QueueMessage, since currentMessage is already set by then.
		if (messagesOnStart.Length > 0)
		{
			ShowMessage(messagesOnStart[0], false, MessageType.Normal, string.Empty, InputManager.ActionType.LastAction, string.Empty);
			for (int i = 1; i < messagesOnStart.Length; i++)
			{
				Message item = default(Message);
				item.text = messagesOnStart[i];
				item.messageType = MessageType.Normal;
				queuedMessages.Add(item);
			}
		}
	}

	private void Update()
	{
		// While a level controller exists and its HUD is off, the method returns before adding
		// delta time, so the display and fade timers pause.
		if (LevelController.Instance != null && !LevelController.Instance.HUDActive)
		{
			return;
		}
		if (fadeGroup == null || messageText == null)
		{
			return;
		}
		float deltaTime = TimeUtils.deltaTime;
		currentTime += deltaTime;
		if (displayState == DisplayState.Hidden)
		{
			currentTime = 0f;
			fadeGroup.alpha = 0f;
			messageText.SetAlpha(0f);
		}
		else if (displayState == DisplayState.Shown)
		{
			// A locked timer keeps the message up indefinitely. When time runs out, the next
			// queued entry replaces the current one while the state is still Shown, so ShowMessage
			// takes its short path rather than a fade-out and full intro.
			if (!lockTimer && currentTime >= displayTime)
			{
				currentTime = 0f;
				if (queuedMessages.Count > 0)
				{
					currentMessage = string.Empty;
					if (queuedMessages[0].note == null)
					{
						ShowMessage(queuedMessages[0].text, queuedMessages[0].lockTimer, queuedMessages[0].messageType, queuedMessages[0].prompt, queuedMessages[0].action, queuedMessages[0].tag);
					}
					else
					{
						ShowMessage(queuedMessages[0].note, queuedMessages[0].lockTimer, queuedMessages[0].messageType, queuedMessages[0].prompt, queuedMessages[0].action, queuedMessages[0].tag);
					}
					queuedMessages.RemoveAt(0);
				}
				else
				{
					displayState = DisplayState.FadingOut;
				}
			}
		}
		else if (displayState == DisplayState.TextShowing)
		{
			if (currentTime < 0.5f)
			{
				float t = Mathf.Clamp01(currentTime / 0.5f);
				messageText.text = currentMessage.Substring(0, Mathf.RoundToInt(t * (float)currentMessage.Length));
			}
			else if (currentTime >= 0.5f)
			{
				messageText.text = currentMessage;
			}
			currentTime = 0.5f;
			displayState = DisplayState.Shown;
		}
		else if (displayState == DisplayState.FadingOut)
		{
			// The fade uses easeOutQuad from 1 to 0, which equals (1 - t)^2. Alpha drops below
			// 0.01 once t passes 0.9, e.g. after 0.9 s with animateTime 1, and that is when the
			// message ends.
			float fade = Mathf.Clamp01(currentTime / animateTime);
			fade = easeOutQuad(1f, 0f, fade);
			fadeGroup.alpha = fade;
			if (fadeGroup.alpha < 0.01f)
			{
				currentMessage = string.Empty;
				currentTag = string.Empty;
				fadeGroup.alpha = 0f;
				// displayState is still FadingOut here, so ShowMessage runs the full intro,
				// including the fade-in sound.
				if (queuedMessages.Count > 0)
				{
					if (queuedMessages[0].note == null)
					{
						ShowMessage(queuedMessages[0].text, queuedMessages[0].lockTimer, queuedMessages[0].messageType, queuedMessages[0].prompt, queuedMessages[0].action, queuedMessages[0].tag);
					}
					else
					{
						ShowMessage(queuedMessages[0].note, queuedMessages[0].lockTimer, queuedMessages[0].messageType, queuedMessages[0].prompt, queuedMessages[0].action, queuedMessages[0].tag);
					}
					queuedMessages.RemoveAt(0);
				}
				else
				{
					displayState = DisplayState.Hidden;
				}
			}
		}
		else if (displayState == DisplayState.FadingIn)
		{
		}
	}

	public bool HasTagQueued(string tag)
	{
		// Tags are compared with string equality, so an empty tag matches entries queued with the
		// default tag argument.
		for (int i = 0; i < queuedMessages.Count; i++)
		{
			if (queuedMessages[i].tag == tag)
			{
				return true;
			}
		}
		return false;
	}

	public void ClearTagged(string tag)
	{
		int i = 0;
		// The index advances only when nothing was removed, since RemoveAt shifts the next entry
		// into position i.
		while (i < queuedMessages.Count)
		{
			if (queuedMessages[i].tag == tag)
			{
				queuedMessages.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}
	}

	/// <summary>
	/// Shows the message immediately when none is current; otherwise it is appended. Update picks
	/// up the queued entry when the current display time runs out or when its fade-out ends.
	/// </summary>
	public void QueueMessage(string message, bool lockTimer = false, MessageType mtype = MessageType.Normal, string prompt = "", InputManager.ActionType action = InputManager.ActionType.LastAction, string tag = "")
	{
		if (string.IsNullOrEmpty(currentMessage))
		{
			ShowMessage(message, lockTimer, mtype, prompt, action, tag);
		}
		else
		{
			Message item = default(Message);
			item.text = message;
			item.note = null;
			item.lockTimer = lockTimer;
			item.messageType = mtype;
			item.prompt = prompt;
			item.action = action;
			item.tag = tag;
			queuedMessages.Add(item);
		}
	}

	/// <summary>
	/// Note counterpart. The entry keeps empty text and the note, which Update and FastForward use
	/// to pick the note overload of ShowMessage.
	/// </summary>
	public void QueueMessage(Note note, bool lockTimer = false, MessageType mtype = MessageType.Normal, string prompt = "", InputManager.ActionType action = InputManager.ActionType.LastAction, string tag = "")
	{
		if (string.IsNullOrEmpty(currentMessage))
		{
			ShowMessage(note, lockTimer, mtype, prompt, action, tag);
		}
		else
		{
			Message item = default(Message);
			item.text = string.Empty;
			item.note = note;
			item.lockTimer = lockTimer;
			item.messageType = mtype;
			item.prompt = prompt;
			item.action = action;
			item.tag = tag;
			queuedMessages.Add(item);
		}
	}

	/// <summary>
	/// Shows the message at once regardless of the current one and leaves the queue as it is.
	/// </summary>
	public void ForceMessage(string message, bool lockTimer = false, MessageType mtype = MessageType.Normal, string prompt = "", InputManager.ActionType action = InputManager.ActionType.LastAction, string tag = "")
	{
		ShowMessage(message, lockTimer, mtype, prompt, action, tag);
	}

	public void ForceMessage(Note note, bool lockTimer = false, MessageType mtype = MessageType.Normal, string prompt = "", InputManager.ActionType action = InputManager.ActionType.LastAction, string tag = "")
	{
		ShowMessage(note, lockTimer, mtype, prompt, action, tag);
	}

	/// <summary>
	/// Empties the queue and cancels all tweens on this object, including the callback that would
	/// end FadingIn.
	/// </summary>
	public void ClearMessages(bool hideImmediately)
	{
		queuedMessages.Clear();
		LeanTween.cancel(base.gameObject);
		if (hideImmediately)
		{
			currentMessage = string.Empty;
			currentTag = string.Empty;
			currentTime = 0f;
			fadeGroup.alpha = 0f;
			displayState = DisplayState.Hidden;
		}
		else if (displayState == DisplayState.Shown)
		{
			// Setting currentTime to displayTime and unlocking makes the next Update treat the
			// time as expired. With the queue now empty, it switches to FadingOut.
			currentTime = displayTime;
			lockTimer = false;
		}
		else if (displayState == DisplayState.FadingIn)
		{
			// Reuses the elapsed fade-in time as a head start on the fade-out. For example, 0.3 s
			// into the fade-in with animateTime 1, the fade-out starts at 0.7 s, where alpha is
			// (1-0.7)^2 = 0.09.
			currentTime = animateTime - currentTime;
			displayState = DisplayState.FadingOut;
		}
		else
		{
			// In FadingOut or Hidden, clearing currentMessage lets the next QueueMessage show
			// immediately. Zeroing the timer restarts a running fade-out curve from full alpha,
			// and with an empty queue it still ends in Hidden.
			currentMessage = string.Empty;
			currentTag = string.Empty;
			currentTime = 0f;
		}
	}

	/// <summary>
	/// Ends the current message now. A message still fading in is first snapped to its finished
	/// look and marked Shown. The next queued entry is then shown through the short path; with an
	/// empty queue, everything is hidden at once.
	/// </summary>
	public void FastForward()
	{
		LeanTween.cancel(base.gameObject);
		if (displayState == DisplayState.FadingIn)
		{
			// These values match the end points of the intro tweens in ShowMessage, because
			// cancelling those tweens leaves the elements at partial values.
			ScreenAlphaReveal barReveal = backgroundBar.GetComponent<ScreenAlphaReveal>();
			barReveal.SetColor(new Color(1f, 1f, 1f, 0f));
			barReveal.SetAlpha(1f);
			ScreenAlphaReveal circleReveal = backgroundCircle.GetComponent<ScreenAlphaReveal>();
			circleReveal.SetColor(new Color(1f, 0.95f, 0.79f, 0f));
			circleReveal.SetAlpha(1f);
			icon.transform.localScale = Vector3.one;
			icon.SetAlpha(1f);
			ScreenAlphaReveal messageReveal = messageText.GetComponent<ScreenAlphaReveal>();
			BackgroundGlow messageGlow = messageText.GetComponent<BackgroundGlow>();
			messageGlow.effectColor = new Color(messageGlow.effectColor.r, messageGlow.effectColor.g, messageGlow.effectColor.b, 0.12f);
			messageReveal.SetAlpha(1f);
			if (messageTypeText.gameObject.activeSelf)
			{
				ScreenAlphaReveal typeReveal = messageTypeText.GetComponent<ScreenAlphaReveal>();
				typeReveal.SetAlpha(1f);
			}
			swirlAnimator.Play(swirlStartStateName);
			currentTime = 0f;
			displayState = DisplayState.Shown;
		}
		if (queuedMessages.Count > 0)
		{
			if (queuedMessages[0].note == null)
			{
				ShowMessage(queuedMessages[0].text, queuedMessages[0].lockTimer, queuedMessages[0].messageType, queuedMessages[0].prompt, queuedMessages[0].action, queuedMessages[0].tag);
			}
			else
			{
				ShowMessage(queuedMessages[0].note, queuedMessages[0].lockTimer, queuedMessages[0].messageType, queuedMessages[0].prompt, queuedMessages[0].action, queuedMessages[0].tag);
			}
			queuedMessages.RemoveAt(0);
		}
		else
		{
			currentMessage = string.Empty;
			currentTag = string.Empty;
			fadeGroup.alpha = 0f;
			displayState = DisplayState.Hidden;
		}
	}

	/// <summary>
	/// Shows a note's title through the text overload, then re-enables the type label that overload
	/// hides. It picks the label and icon from the note's tags, with tutorial taking priority over
	/// weapon.
	/// </summary>
	private void ShowMessage(Note note, bool locked, MessageType mtype, string prompt = "", InputManager.ActionType actionType = InputManager.ActionType.LastAction, string tag = "")
	{
		ShowMessage(note.title, locked, mtype, prompt, actionType, tag);
		messageTypeText.gameObject.SetActive(true);
		if (note.HasTag("tutorial"))
		{
			messageTypeText.text = LanguageUtils.GetTranslation("MESSAGE_NEW_TUTORIAL", "New Tutorial:");
		}
		else
		{
			messageTypeText.text = LanguageUtils.GetTranslation("MESSAGE_NEW_NOTE", "New Note:");
		}
		if (note.HasTag("tutorial"))
		{
			icon.sprite = tutorialIconSprite;
		}
		else if (note.HasTag("weapon"))
		{
			icon.sprite = weaponIconSprite;
		}
		else
		{
			icon.sprite = defaultIconSprite;
		}
		icon.SetNativeSize();
		ScreenAlphaReveal screenAlpha = messageTypeText.GetComponent<ScreenAlphaReveal>();
		screenAlpha.SetAlpha(0f);
		// After the text overload, displayState is FadingIn, so the label fades in over about 0.77
		// s (0.1*2*3.833) after a 0.5 s delay.
		LeanTween.value(base.gameObject, delegate(float val)
		{
			screenAlpha.SetAlpha(val);
		}, 0f, 1f, 0.1f * 2f * 3.83333325f).setDelay((displayState != DisplayState.Shown) ? 0.5f : 0f);
		// OnMessageShown has already fired with the title inside the text overload, before this
		// callback runs.
		if (OnNoteShown != null)
		{
			OnNoteShown(note);
		}
	}

	/// <summary>
	/// Resets the text state and picks one of two animation sets: a short one when a message is
	/// already Shown, and a full intro otherwise. Both set FadingIn and end in a callback that sets
	/// Shown with a zeroed timer, so Update's display countdown starts only after the animation.
	/// </summary>
	private void ShowMessage(string message, bool locked, MessageType mtype, string prompt = "", InputManager.ActionType actionType = InputManager.ActionType.LastAction, string tag = "")
	{
		currentMessage = message;
		currentTag = tag;
		messageTypeText.gameObject.SetActive(false);
		messageTextGhost.text = message;
		messageText.text = string.Empty;
		messageText.SetAlpha(1f);
		currentTime = 0f;
		lockTimer = locked;
		// Overrides the inspector value with 0.1*2*25 = 5 seconds per message.
		displayTime = 0.1f * 2f * 25f;
		// Short path: the background stays, and the icon pops from scale 2.75 to 1 over 1/3 s
		// after 0.367 s. The text reveals over about 0.767 s, then the glow rises to 0.12 over 0.3
		// s, so Shown comes at about 1.067 s.
		if (displayState == DisplayState.Shown)
		{
			if (!string.IsNullOrEmpty(queuedMessageSoundName))
			{
				MasterAudio.PlaySound(queuedMessageSoundName, 1f, null, queuedMessageSoundDelay);
			}
			fadeGroup.alpha = 1f;
			displayState = DisplayState.FadingIn;
			swirlAnimator.Play(swirlStartStateName);
			icon.SetAlpha(0f);
			LeanTween.value(base.gameObject, delegate(float val)
			{
				float scale = Mathf.Lerp(2.75f, 1f, val);
				icon.transform.localScale = new Vector3(scale, scale, 1f);
			}, 0f, 1f, 1f / 3f).setEase(LeanTweenType.easeOutQuad).setDelay(0.366666645f);
			LeanTween.value(base.gameObject, delegate(float val)
			{
				icon.SetAlpha(val);
			}, 0f, 1f, 1f / 3f).setDelay(0.366666645f);
			messageText.text = message;
			ScreenAlphaReveal messageScreenAlpha = messageText.GetComponent<ScreenAlphaReveal>();
			BackgroundGlow messageGlow = messageText.GetComponent<BackgroundGlow>();
			messageGlow.effectColor = new Color(messageGlow.effectColor.r, messageGlow.effectColor.g, messageGlow.effectColor.b, 0f);
			messageScreenAlpha.SetAlpha(0f);
			LeanTween.value(base.gameObject, delegate(float val)
			{
				messageScreenAlpha.SetAlpha(val);
			}, 0f, 1f, 0.1f * 2f * 3.83333325f);
			LeanTween.value(base.gameObject, delegate(float val)
			{
				messageGlow.effectColor = new Color(messageGlow.effectColor.r, messageGlow.effectColor.g, messageGlow.effectColor.b, Mathf.Lerp(0f, 0.12f, val));
			}, 0f, 1f, 0.1f * 2f * 1.5f).setDelay(0.1f * 2f * 3.83333325f).setOnComplete(delegate
			{
				currentTime = 0f;
				displayState = DisplayState.Shown;
			});
		}
		else
		{
			// Full intro: the bar reveals over 0.5 s while its white flash fades, and the circle
			// reveals over 1.167 s after 0.233 s. The icon pops in after 0.367 s and the text
			// reveals over about 0.767 s from 0.5 s. The glow then runs for 0.3 s, so Shown comes
			// at about 1.567 s.
			if (!string.IsNullOrEmpty(fadeInSoundName))
			{
				MasterAudio.PlaySound(fadeInSoundName, 1f, null, fadeInSoundDelay);
			}
			fadeGroup.alpha = 1f;
			displayState = DisplayState.FadingIn;
			swirlAnimator.StopPlayback();
			StartCoroutine(DelayedPlaySwirl());
			float startValue = 0f;
			float endValue = 1f;
			ScreenAlphaReveal backgroundBarAlphaReveal = backgroundBar.GetComponent<ScreenAlphaReveal>();
			backgroundBarAlphaReveal.SetAlpha(0f);
			LeanTween.value(base.gameObject, delegate(float val)
			{
				backgroundBarAlphaReveal.SetAlpha(val);
			}, 0f, 1f, 0.1f * 2f * 2.5f);
			backgroundBarAlphaReveal.SetColor(Color.white);
			LeanTween.value(base.gameObject, delegate(Color val)
			{
				backgroundBarAlphaReveal.SetColor(val);
			}, Color.white, new Color(1f, 1f, 1f, 0f), 1f / 3f).setEase(LeanTweenType.easeOutQuad).setDelay(0.1666666f);
			ScreenAlphaReveal backgroundCircleAlphaReveal = backgroundCircle.GetComponent<ScreenAlphaReveal>();
			backgroundCircleAlphaReveal.SetAlpha(0f);
			backgroundCircleAlphaReveal.SetColor(new Color(1f, 0.95f, 0.79f, 1f));
			LeanTween.value(base.gameObject, delegate(float val)
			{
				backgroundCircleAlphaReveal.SetAlpha(val);
			}, 0f, 1f, 1.1666666f).setDelay(0.23333333f);
			LeanTween.value(base.gameObject, delegate(Color val)
			{
				backgroundCircleAlphaReveal.SetColor(val);
			}, new Color(1f, 0.95f, 0.79f, 1f), new Color(1f, 0.95f, 0.79f, 0f), 1f / 3f * 1.1f).setEase(LeanTweenType.easeOutQuad).setDelay(1f / 3f * 1.1f);
			icon.SetAlpha(0f);
			LeanTween.value(base.gameObject, delegate(float val)
			{
				float scale = Mathf.Lerp(2.75f, 1f, val);
				icon.transform.localScale = new Vector3(scale, scale, 1f);
			}, startValue, endValue, 1f / 3f).setDelay(1f / 3f * 1.1f).setEase(LeanTweenType.easeOutQuad);
			LeanTween.value(base.gameObject, delegate(float val)
			{
				icon.SetAlpha(val);
			}, startValue, endValue, 1f / 3f).setDelay(1f / 3f * 1.1f);
			messageText.text = message;
			ScreenAlphaReveal messageScreenAlpha = messageText.GetComponent<ScreenAlphaReveal>();
			BackgroundGlow messageGlow = messageText.GetComponent<BackgroundGlow>();
			messageGlow.effectColor = new Color(messageGlow.effectColor.r, messageGlow.effectColor.g, messageGlow.effectColor.b, 0f);
			messageScreenAlpha.SetAlpha(0f);
			LeanTween.value(base.gameObject, delegate(float val)
			{
				messageScreenAlpha.SetAlpha(val);
			}, startValue, endValue, 0.1f * 2f * 3.83333325f).setDelay(0.1f * 2f * 2.5f);
			LeanTween.value(base.gameObject, delegate(float val)
			{
				messageGlow.effectColor = new Color(messageGlow.effectColor.r, messageGlow.effectColor.g, messageGlow.effectColor.b, Mathf.Lerp(0f, 0.12f, val));
			}, 0f, 1f, 0.3f).setDelay(0.1f * 2f * 3.83333325f + 0.1f * 2f * 2.5f).setOnComplete(delegate
			{
				currentTime = 0f;
				displayState = DisplayState.Shown;
			});
		}
		// Prompt messages show the prompt text and the bound action. The branch is chosen after
		// displayState was set to FadingIn above.
		if (mtype == MessageType.Normal)
		{
			promptParent.gameObject.SetActive(false);
		}
		else if (mtype == MessageType.Prompt)
		{
			promptParent.gameObject.SetActive(true);
			promptParent.alpha = 0f;
			promptText.text = prompt;
			promptAction.Action = actionType;
			promptActionCircle.SetAlpha(0f);
			// The action circle grows from 0 to full scale over 0.5 s starting at 0.367 s, so it
			// ends at 0.867 s. At that moment the next tween fades it out over about 0.267 s, and
			// its completion deactivates the circle.
			if (displayState == DisplayState.FadingIn)
			{
				promptParent.alpha = 1f;
				ScreenAlphaReveal promptTextScreenAlpha = promptText.GetComponent<ScreenAlphaReveal>();
				promptTextScreenAlpha.SetAlpha(0f);
				ScreenAlphaReveal promptActionAlpha = promptAction.GetComponent<ScreenAlphaReveal>();
				promptActionAlpha.SetAlpha(0f);
				LeanTween.value(base.gameObject, delegate(float val)
				{
					promptTextScreenAlpha.SetAlpha(val);
					promptActionAlpha.SetAlpha(val);
				}, 0f, 1f, 0.1f * 2f * 3.83333325f).setDelay(0.5f);
				promptActionCircle.gameObject.SetActive(true);
				LeanTween.value(base.gameObject, delegate(float val)
				{
					promptActionCircle.SetAlpha(val);
					promptActionCircle.transform.localScale = new Vector3(val, val, 1f);
				}, 0f, 1f, 1f / 3f * 1.5f).setDelay(0.36666667f).setEase(LeanTweenType.easeOutQuad);
				LeanTween.value(base.gameObject, delegate(float val)
				{
					promptActionCircle.SetAlpha(val);
				}, 1f, 0f, 0.1f * 2f * 1.33333325f).setDelay(0.1f * 2f * 4.33333349f).setOnComplete(delegate
				{
					promptActionCircle.gameObject.SetActive(false);
				});
			}
			else
			{
				LeanTween.value(base.gameObject, delegate(float val)
				{
					promptParent.alpha = val;
				}, 0f, 1f, 0.1f * 2f * 2.5f);
				promptActionCircle.gameObject.SetActive(false);
			}
		}
		if (OnMessageShown != null)
		{
			OnMessageShown(message);
		}
	}

	/// <summary>
	/// Keeps the swirl invisible for 1/3 s so it starts partway into the intro, then shows it at
	/// half alpha from its start state.
	/// </summary>
	private IEnumerator DelayedPlaySwirl()
	{
		swirlAnimator.GetComponent<Image>().SetAlpha(0f);
		yield return new WaitForSeconds(1f / 3f);
		swirlAnimator.GetComponent<Image>().SetAlpha(0.5f);
		swirlAnimator.Play(swirlStartStateName);
		yield break;
	}

	/// <summary>
	/// Quadratic ease-out. With t in 0..1 it returns start + (end - start)*(2t - t^2) and reaches
	/// end exactly at t = 1; from 1 to 0 this is (1 - t)^2.
	/// </summary>
	private float easeOutQuad(float start, float end, float value)
	{
		end -= start;
		return (0f - end) * value * (value - 2f) + start;
	}
}
