/*
 * Slides a message panel up from hiddenPosition to shownPosition, holds it for displayTime, and
 * slides it back. The panel can carry an image loaded from Resources by name. Afterwards it shows
 * the next queued message or hides. Update drives the Hidden, MovingUp, Shown and MovingDown
 * states using elapsed Time.realtimeSinceStartup, so Time.timeScale does not slow it. QueueMessage
 * shows a message at once only while currentMessage is empty; otherwise entries wait in first-in,
 * first-out order, and each is shown when the previous slide-down finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ModelessPopup : SceneManagerResource<ModelessPopup>
{
	private enum DisplayState
	{
		Hidden = 0,
		Shown = 1,
		MovingUp = 2,
		MovingDown = 3,
	}
	private struct Message
	{
		public string text;
		public string spriteName;
	}
	public Action<string> OnMessageShown;
	public Action<string> OnMessageComplete;
	public RectTransform contentParent;
	public Image image;
	public Text messageText;
	public Vector2 hiddenPosition = Vector2.zero;
	public Vector2 shownPosition = Vector2.zero;
	public float animateTime = 1f;
	public float displayTime = 5f;
	public string[] messagesOnStart;
	private List<Message> queuedMessages = new List<Message>();
	private string currentMessage = string.Empty;
	private DisplayState displayState;
	private float currentTime;
	/// <summary>
	/// Real time at the previous Update, used to compute the seconds elapsed this frame.
	/// </summary>
	private float lastTime;

	private void Start()
	{
		contentParent.anchoredPosition = hiddenPosition;
		if (messagesOnStart.Length > 0)
		{
			contentParent.anchoredPosition = hiddenPosition;
			ShowMessage(messagesOnStart[0], string.Empty);
			for (int i = 1; i < messagesOnStart.Length; i++)
			{
				Message item = default(Message);
				item.text = messagesOnStart[i];
				item.spriteName = string.Empty;
				queuedMessages.Add(item);
			}
		}
		lastTime = Time.realtimeSinceStartup;
	}

	public void OnEnable()
	{
		TriggerTranslationUpdate();
	}

	public void TriggerTranslationUpdate()
	{
		LanguageUtils.ApplyOverrideFont(new Text[]
		{
			messageText
		});
	}

	private void Update()
	{
		if (contentParent == null)
		{
			return;
		}
		float realtimeSinceStartup = Time.realtimeSinceStartup;
		realtimeSinceStartup -= lastTime;
		lastTime = Time.realtimeSinceStartup;
		currentTime += realtimeSinceStartup;
		// Keeps the panel active only while not Hidden, switching it only when the active state
		// differs.
		if (displayState == DisplayState.Hidden && contentParent.gameObject.activeSelf)
		{
			contentParent.gameObject.SetActive(false);
		}
		else if (displayState != 0 && !contentParent.gameObject.activeSelf)
		{
			contentParent.gameObject.SetActive(true);
		}
		if (displayState == DisplayState.Hidden)
		{
			currentTime = 0f;
		}
		else if (displayState == DisplayState.Shown)
		{
			// There is no lock here, so every message leaves after displayTime.
			if (currentTime >= displayTime)
			{
				currentTime = 0f;
				displayState = DisplayState.MovingDown;
			}
		}
		else if (displayState == DisplayState.MovingDown)
		{
			// Position follows easeOutQuad from 0 to 1, which is 2t - t^2. Halfway through
			// animateTime, the panel has covered 75% of the distance.
			float progress = Mathf.Clamp01(currentTime / animateTime);
			progress = easeOutQuad(0f, 1f, progress);
			contentParent.anchoredPosition = Vector2.Lerp(shownPosition, hiddenPosition, progress);
			// progress reaches exactly 1 only once currentTime is at least animateTime, because of
			// Clamp01.
			if (progress >= 1f)
			{
				currentMessage = string.Empty;
				contentParent.anchoredPosition = hiddenPosition;
				if (queuedMessages.Count > 0)
				{
					// The next entry restarts the slide-up from hiddenPosition without passing
					// through Hidden.
					ShowMessage(queuedMessages[0].text, queuedMessages[0].spriteName);
					queuedMessages.RemoveAt(0);
				}
				else
				{
					displayState = DisplayState.Hidden;
				}
			}
		}
		else if (displayState == DisplayState.MovingUp)
		{
			float progress = Mathf.Clamp01(currentTime / animateTime);
			progress = easeOutQuad(0f, 1f, progress);
			contentParent.anchoredPosition = Vector2.Lerp(hiddenPosition, shownPosition, progress);
			if (progress >= 1f)
			{
				currentTime = 0f;
				contentParent.anchoredPosition = shownPosition;
				displayState = DisplayState.Shown;
			}
		}
	}

	public void QueueMessage(string message, string imageSpriteName = "")
	{
		if (string.IsNullOrEmpty(currentMessage))
		{
			ShowMessage(message, imageSpriteName);
		}
		else
		{
			Message queuedMessage = default(Message);
			queuedMessage.text = message;
			queuedMessage.spriteName = imageSpriteName;
			queuedMessages.Add(queuedMessage);
		}
	}

	public void ClearMessages(bool hideImmediately)
	{
		queuedMessages.Clear();
		if (hideImmediately)
		{
			currentMessage = string.Empty;
			currentTime = 0f;
			contentParent.anchoredPosition = hiddenPosition;
			displayState = DisplayState.Hidden;
		}
		else if (displayState == DisplayState.Shown)
		{
			currentTime = displayTime;
		}
		else if (displayState == DisplayState.MovingUp)
		{
			// Mirrors the elapsed slide-up time: 0.3 s into a 1 s slide-up, the slide-down starts
			// at 0.7 s.
			currentTime = animateTime - currentTime;
			displayState = DisplayState.MovingDown;
		}
		else
		{
			// In MovingDown or Hidden, clearing currentMessage lets QueueMessage show a new
			// message immediately. A running slide-down restarts from shownPosition because the
			// timer is zeroed.
			currentMessage = string.Empty;
			currentTime = 0f;
		}
	}

	public int QueuedMessageCount
	{
		get
		{
			return queuedMessages.Count;
		}
	}

	public bool IsHidden
	{
		get
		{
			return displayState == DisplayState.Hidden;
		}
	}

	public float TotalShowDuration
	{
		get
		{
			float duration = 0f;
			if (!IsHidden)
			{
				if (displayState == DisplayState.MovingDown)
				{
					duration += animateTime - currentTime;
				}
				else if (displayState == DisplayState.Shown)
				{
					duration += displayTime - currentTime;
					duration += animateTime;
				}
				else if (displayState == DisplayState.MovingUp)
				{
					duration += animateTime - currentTime;
					duration += displayTime;
					duration += animateTime;
				}
			}
			// Each queued entry counts a full cycle. With animateTime 1 and displayTime 5, two
			// entries add 2*(1*2+5) = 14 s.
			duration += queuedMessages.Count * (animateTime * 2f + displayTime);
			return duration;
		}
	}

	private void ShowMessage(string message, string spriteName)
	{
		currentMessage = message;
		messageText.text = message;
		// The image is shown only when a sprite name is given, and the name is used as a Resources
		// path.
		image.gameObject.SetActive(!string.IsNullOrEmpty(spriteName));
		if (!string.IsNullOrEmpty(spriteName))
		{
			image.sprite = (Sprite)Resources.Load(spriteName);
		}
		contentParent.anchoredPosition = hiddenPosition;
		currentTime = 0f;
		displayState = DisplayState.MovingUp;
	}

	private float easeOutQuad(float start, float end, float value)
	{
		end -= start;
		return (0f - end) * value * (value - 2f) + start;
	}
}
