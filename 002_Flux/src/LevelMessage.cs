/*
 * A splash message that shows text on a tk2dTextMesh, scales it by its longest line, and steers
 * the base class's animation sequence. Once the sequence reaches messageStartFrame, Update pauses
 * it and sets the enemy, player and world time scales to 0. They stay at 0 until messagePauseTime
 * has built up, or, when infinitePauseTime is set, until Unpause is called. Then the sequence
 * resumes and the scales go back to 1. Outside the pause, a messageSpeed other than 1 changes the
 * sequence frame rate between the message start and end frames.
 */
using UnityEngine;

public class LevelMessage : SplashMessage<LevelMessage> {
	public tk2dTextMesh messageText;
	public int characterCountMin;
	public int characterCountMax = 100;
	public float characterCountScaleFactor;
	public float characterCountScaleOffset = 1f;
	public float messagePauseTime;
	public bool infinitePauseTime;

	private float currentPauseTime;
	
	private string currentMessage = string.Empty;
	/// <summary>
	/// Setting Message updates the mesh and rescales at once; Start also writes the stored value to
	/// the mesh.
	/// </summary>
	public string Message 
	{
		get 
		{
			return currentMessage;
		}
		set 
		{
			currentMessage = value;
			messageText.text = value;
			UpdateTextScale();
		}
	}

	public void Unpause()
	{
		if (sequence.IsPaused) {
			infinitePauseTime = false;
			// Setting currentPauseTime to messagePauseTime makes the pause condition false, so
			// Update won't pause again on the message frame.
			currentPauseTime = messagePauseTime;
			sequence.Resume();
			TimeUtils.SetTimeScale(TimeScaleType.Enemy, 1);
			TimeUtils.SetTimeScale(TimeScaleType.Player, 1);
			TimeUtils.SetTimeScale(TimeScaleType.World, 1);
		}
	}

	protected override void Start()
	{
		messageText.text = currentMessage;
		base.Start();
		UpdateTextScale();
	}

	protected override void Update()
	{
		if (sequence != null && autoPlay && autoDestroy && sequence.IsFinished) {
			Destroy(gameObject);
		}
		
		if (sequence != null) {
			//Pause on message frame
			if (sequence.CurrentFrame >= messageStartFrame && ((messagePauseTime >= 0 && currentPauseTime < messagePauseTime) || infinitePauseTime)) {
				// The timer only builds up while the sequence is paused and the pause isn't
				// infinite.
				if (sequence.IsPaused && !infinitePauseTime) {
					currentPauseTime += TimeUtils.deltaTime;
					if (currentPauseTime >= messagePauseTime) {
						sequence.Resume();
						TimeUtils.SetTimeScale(TimeScaleType.Enemy, 1);
						TimeUtils.SetTimeScale(TimeScaleType.Player, 1);
						TimeUtils.SetTimeScale(TimeScaleType.World, 1);
					}
				}
				else if (!sequence.IsPaused) {
					sequence.Pause();
					TimeUtils.SetTimeScale(TimeScaleType.Enemy, 0);
					TimeUtils.SetTimeScale(TimeScaleType.Player, 0);
					TimeUtils.SetTimeScale(TimeScaleType.World, 0);
				}
			}
			//Scale sequence time to pass slower messages
			else if (messageSpeed != 1 && sequence.IsPlaying) {
				if (sequence.CurrentFrame >= messageStartFrame && !messageSpeedSet) {
					sequence.FrameRate = Mathf.RoundToInt(startingFramerate * messageSpeed);
					messageSpeedSet = true;
				}
				else if (sequence.CurrentFrame >= messageEndFrame && messageSpeedSet) {
					sequence.FrameRate = startingFramerate;
				}
			}
		}
	}
	
	protected void UpdateTextScale()
	{
		int minCharCount = int.MaxValue;
		int maxCharCount = 0;
		int charCount = 0;
		// Each newline closes a line, and the trailing line is counted after the loop.
		char[] chars = messageText.text.ToCharArray();
		for (int i=0; i<chars.Length; i++) {
			if (chars[i] == '\n') {
				minCharCount = Mathf.Min(minCharCount, charCount);
				maxCharCount = Mathf.Max(maxCharCount, charCount);
				charCount = 0;
			}
			else {
				charCount++;
			}
		}
		
		if (charCount > 0) {
			minCharCount = Mathf.Min(minCharCount, charCount);
			maxCharCount = Mathf.Max(maxCharCount, charCount);
		}

		// Scale grows linearly with the longest line, capped at characterCountMax. For example,
		// with min 0, max 100, a longest line of 50, factor 0.5 and offset 1, the scale is 1.25.
		// Lines at or below the minimum reset the scale to 1.
		if (maxCharCount > characterCountMin) {
			if (maxCharCount > characterCountMax) {
				maxCharCount = characterCountMax;
			}
			float percent = (float)(maxCharCount - characterCountMin)/(float)(characterCountMax - characterCountMin);
			float scale = characterCountScaleOffset + (percent * characterCountScaleFactor);
			messageText.transform.localScale = new Vector3(scale, scale, 1);
		}
		else {
			messageText.transform.localScale = Vector3.one;
		}
	}
}
